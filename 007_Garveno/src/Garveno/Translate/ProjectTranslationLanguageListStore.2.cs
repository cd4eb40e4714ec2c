/*
 * Builds the JSON for one translation project's language view: a row for each target language that
 * groups the project's assets, and a parent row summing up the whole project. Get loads the
 * project from the id, takes the first Workspace under the root page and groups the project's
 * child assets by TargetLanguage. For each group it builds a row, then calls
 * UpdateProjectLanguageAssetByAsset to fill in the status, delivery and import/publish flags. It
 * then works out the project's lowest asset status, may write that status back through
 * ConnectorHelper, and fills the parent model. Post, Put and Delete produce no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using FenbeRio.EPiServer.Workspace.RestStores.Models;

namespace Garveno.Translate
{
    /// <summary>
    /// Exposes the class to the shell REST routing under this store name.
    /// </summary>
    [RestStore("projecttranslationlanguageliststore")]
    public class ProjectTranslationLanguageListStore : RestControllerBase
    {
        /// <summary>
        /// Resolved once per store instance from the service locator and shared by Get and the
        /// helper method.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        public JsonResult Get(string id)
        {
            // These loads run outside the try block, so a failure here reaches the caller instead
            // of being logged.
            var reference = new ContentReference(id);
            var translationProject = _contentRepository.Get<TranslationProject>(reference);
            var result = new ProjectTranslationLanguageListModel
            {
                data = new List<ProjectTranslationLanguageModel>()
            };
            // Can be null when no Workspace exists under the root page; every later use checks for
            // null or falls back.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var assetsNotFilleddown = _contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).ToList();
            try
            {
                // One dictionary entry per distinct TargetLanguage; the rows and the parent-level
                // import/publish checks both iterate this grouping.
                var assetsGrouppeddown = assetsNotFilleddown.ToList().GroupBy(c => c.TargetLanguage).ToDictionary(c => c.Key, c => c.AsEnumerable());

                foreach (var item in assetsGrouppeddown)
                {
                    // TargetLanguages falls back to EPiServerTargetLanguage only when the first
                    // asset has no TargetLanguage. Error messages are cleaned up: double quotes
                    // become spaces, single quotes are removed, and null becomes "Undefined
                    // Error!!!". They are then de-duplicated and joined with newlines.
                    var assetTranslationProject = new ProjectTranslationLanguageModel
                    {
                        Assets = FenbeRio.EPiServer.Constants.ProjectLanguage.Assets,
                        SourceLanguages = translationProject.SourceLanguage,
                        TargetLanguages = item.Value.FirstOrDefault()?.TargetLanguage ?? item.Value.FirstOrDefault()?.EPiServerTargetLanguage,
                        ProjectId = id,
                        IsError = item.Value.Any(a => a.IsError),
                        ServiceErrorMessage = string.Join("\n", item.Value.Where(a => a.IsError).Select(a => a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!").Distinct().ToList())
                    };
                    // A direct edit link only makes sense for a single asset; a group of two or
                    // more gets an empty URL.
                    assetTranslationProject.AssetUrl = item.Value.Count() == 1 ? PageEditing.GetEditUrl(item.Value.FirstOrDefault().ContentLink) : string.Empty;
                    // Sets Status, DeliveryAvailable, CanImport and CanPublish on the row, and may
                    // cancel the group's assets when the project is cancelled.
                    UpdateProjectLanguageAssetByAsset(assetTranslationProject, workspace, translationProject, item);
                    // Actions depend on the lowest AssetStatus in the group, so one lagging asset
                    // limits the whole language row.
                    assetTranslationProject.AllowActions = ConnectorHelper.GetAllowAssetActions(item.Value.Min(x => x.AssetStatus));

                    result.data.Add(assetTranslationProject);
                }
                // Uses the workspace's own link when set; otherwise, or with no workspace, it uses
                // the constant URL.
                var freeywayLink = string.IsNullOrEmpty(workspace?.FreewayLink) ? FenbeRio.EPiServer.Constants.Workspace.FreewayURL : workspace.FreewayLink;

                // Date only, so a deadline set for today does not count as overdue until tomorrow.
                var today = DateTime.Now.Date;
                // result from parent row
                var canParentImport = false;
                var canParentPublish = false;

                // Stays true when the project has no assets.
                var status_iterator = true;

                AssetEnum projectMinAssetStatus;

                if (assetsNotFilleddown.Any())
                {
                    // Lowest status across all assets; for example, with statuses Imported and
                    // ReadyForImport it is whichever the enum orders first.
                    projectMinAssetStatus = assetsNotFilleddown.Min(x => x.AssetStatus);
                    var status = new List<int>();
                    foreach (var item in assetsGrouppeddown)
                    {
                        // Any asset that is ReadyForImport and whose language is not yet in the
                        // project's import languages lets the parent offer import. This is false
                        // without a workspace.
                        if (item.Value.Any(x => workspace != null && x.AssetStatus == AssetEnum.ReadyForImport && !translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)))
                        {                        
                            if(!canParentImport)
                                canParentImport = true;
                        }
                        // Same rule for publishing: an Imported asset whose language is missing
                        // from the publish languages.
                        if (item.Value.Any(x => workspace != null && x.AssetStatus == AssetEnum.Imported && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)))
                        {
                            
                            if (!canParentPublish)
                                canParentPublish = true;
                        }
                        status.AddRange(item.Value.Select(asset => (int)asset.AssetStatus));
                    }
                    // True only when every asset has the same status; statuses [2, 2, 5] give two
                    // distinct values and so false.
                    status_iterator = status.Distinct().Count() == 1;
                }
                else
                {
                    // With no assets, the project is shown as Cancelled if it was cancelled, and
                    // as Draft otherwise.
                    projectMinAssetStatus = translationProject.Status == (int)AssetEnum.Cancelled ? AssetEnum.Cancelled : AssetEnum.Draft;
                }

                if (translationProject.IsSending)
                {
                    // While sending, the stored project status wins over anything worked out from
                    // the assets.
                    projectMinAssetStatus = (AssetEnum)translationProject.Status;
                }

                // The stored status is only raised here, never lowered; a project at 3 with a
                // minimum asset status of 5 is updated to 5.
                if (translationProject.Status < (int)projectMinAssetStatus)
                {
                    ConnectorHelper.UpdateTranslationProjectStatusByAssetMinStatus(_contentRepository, translationProject, projectMinAssetStatus);
                }

                // Turns the stored and computed statuses into the display text that the Cancelled
                // and Published comparisons below rely on.
                var translationProjectStatus = ConnectorHelper.GetTranslationProjectStatus(translationProject.Status, projectMinAssetStatus);

                var allowProjectActions = ConnectorHelper.GetAllowParentActions(projectMinAssetStatus, canParentImport, canParentPublish);
                if (translationProjectStatus == EnumExtension.GetEnumDescription(AssetEnum.Cancelled))
                {
                    // A project whose status text reads as Cancelled gets the Cancelled action
                    // set, whatever its assets' minimum status.
                    allowProjectActions = ConnectorHelper.GetAllowParentActions(AssetEnum.Cancelled, canParentImport, canParentPublish);
                }

                // Uses the same clean-up as the rows. Zero messages give an empty ErrorMessage,
                // one is shown as it is, and two or more give a generic message.
                var projectErrors = assetsNotFilleddown.Where(a => a.IsError).Select(a => a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!").Distinct().ToList();
                // PercentageCompleted is forced to 100 once import or publish is possible or has
                // been requested. OverDue needs a deadline that is set and in the past, no
                // delivery, and a status other than Published. A DateTime.MinValue deadline is
                // shown as empty.
                result.parent = new TranslationProjectModel
                {
                    ProjectName = translationProject.Name,
                    ProjectStatus = (int)projectMinAssetStatus,
                    Id = translationProject.Pages.ToString(),
                    FreewayID = translationProject.FreewayID ?? string.Empty,
                    Creator = translationProject.CreatedBy,
                    Created = new TypeDateTime
                    {
                        Timestamp = translationProject.Created.ToUnixTimestamp(),
                        Display = translationProject.Created.ToString("dd/MM/yyyy")
                    },
                    Deadline = new TypeDateTime
                    {
                        Timestamp = translationProject.EndDate.ToUnixTimestamp(),
                        Display = translationProject.EndDate == DateTime.MinValue ? string.Empty : translationProject.EndDate.ToString("dd/MM/yyyy")
                    },
                    PercentageCompleted = !translationProject.CanImport && !translationProject.CanPublish && translationProject.DoImport == null && translationProject.DoPublish == null ? translationProject.PercentageCompleted : 100,
                    Error = assetsNotFilleddown.Any(a => a.IsError),
                    ErrorMessage = projectErrors.Count == 0 ? string.Empty : projectErrors.Count == 1 ? projectErrors.FirstOrDefault() : "Various errors: please check the assets for more details.",
                    Archive = translationProject.Archive,
                    FreewayLink = freeywayLink,
                    ItemLink = _contentRepository.GetAbsoluteContentLink(workspace, translationProject.ContentGuid, LanguageSelector.MasterLanguage().LanguageBranch),
                    Status = translationProjectStatus,
                    AllowActions = allowProjectActions,
                    HasSameStatusAtLanguageLevel = status_iterator,
                    IsSending = translationProject.IsSending,
                    TranslationServiceStatus = translationProject.TranslationServiceStatus,
                    Assets = translationProject.AssetCount,
                    Languages = translationProject.Languages,
                    DeliveryAvailable = translationProject.DeliveryAvailable,
                    CanImport = canParentImport,
                    CanPublish = canParentPublish,
                    OverDue = translationProject.EndDate != DateTime.MinValue && translationProject.EndDate < today
                    && !translationProject.DeliveryAvailable && translationProjectStatus != EnumExtension.GetEnumDescription(AssetEnum.Published),
                    CanArchive = (translationProject.Status != (int)AssetEnum.Draft),
                    AssetLogs = TranslationProjectListStore.GetAssetErrorLog(translationProject, _contentRepository),
                };
            }
            catch (Exception ex)
            {
                // The partly built result is still returned; parent stays unset if the failure
                // came before it was assigned.
                LogHelper.GetLogger().LogError("projecttranslationlanguageliststore", ex);
            }
            // AllowGet lets the MVC JsonResult answer GET requests, and the raised MaxJsonLength
            // stops large asset lists from hitting the default serializer size limit.
            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
        }

        /// <summary>
        /// Fills one language row from its asset group. The row's TargetLanguages must already be
        /// set, because the import/publish checks compare against it.
        /// </summary>
        private void UpdateProjectLanguageAssetByAsset(FenbeRio.EPiServer.Workspace.RestStores.Models.ProjectTranslationLanguageModel model, Workspace workspace, TranslationProject translationProject, KeyValuePair<string, IEnumerable<TranslationProjectAsset>> asset)
        {
            model.DeliveryAvailable = ProjectHelper.HasDeliveryAvailable(asset.Value);
            // A null or empty group is shown as Draft unless the project is sending.
            var minAssetStatus = AssetEnum.Draft;
            if (asset.Value != null && asset.Value.Any())
            {
                if (translationProject.Status == (int)AssetEnum.Cancelled)
                {
                    // When the project is cancelled but some asset in the group is not, every
                    // asset in the group is set to Cancelled through ConnectorHelper, so a GET
                    // request can change stored data.
                    if (asset.Value.Min(x => x.AssetStatus) != AssetEnum.Cancelled)
                    {
                        foreach (var item in asset.Value)
                        {
                            ConnectorHelper.UpdateAssetStatus(translationProject, item.AssetID, AssetEnum.Cancelled, false);
                        }
                        minAssetStatus = AssetEnum.Cancelled;
                    }
                    else
                    {
                        minAssetStatus = asset.Value.Min(x => x.AssetStatus);
                    }
                }
                else
                {
                    minAssetStatus = asset.Value.Min(x => x.AssetStatus);
                }
            }

            if (translationProject.IsSending)
            {
                // Same sending override as the parent row, so rows and parent agree while sending.
                minAssetStatus = (AssetEnum)translationProject.Status;
            }
            // The group's minimum is passed as both arguments, so the row status comes from its
            // assets alone and not from the stored project status.
            model.Status = ConnectorHelper.GetTranslationProjectStatus((int)minAssetStatus, minAssetStatus);
            // Import is offered only with a workspace, when ProjectHelper allows it, and when this
            // language is not already in the project's import languages; publish follows the same
            // rule.
            model.CanImport = workspace != null && ProjectHelper.CanImport(translationProject, asset.Value) && !translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(model.TargetLanguages);
            model.CanPublish = workspace != null && ProjectHelper.CanPublish(translationProject, asset.Value) && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(model.TargetLanguages);
        }

        /// <summary>
        /// Only Get returns data; the write verbs return null.
        /// </summary>
        public RestResult Post(string entity)
        {
            return null;
        }

        public RestResult Put(string entity)
        {
            return null;
        }

        public RestResult Delete(ContentReference id)
        {
            return null;
        }
    }
}
