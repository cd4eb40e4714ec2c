/*
 * Builds one summary row per target language of a translation project, plus a header model for the
 * project. Get loads the project and its assets and groups them by TargetLanguage. Each group gets
 * a row, and UpdateProjectLanguageAssetByAsset fills its status and import and publish flags. Get
 * then derives a project-wide minimum asset status, import and publish availability and error
 * text. Those feed the parent model. Reading also writes: Get raises the stored project status
 * when it lags the assets, and a cancelled project pushes Cancelled onto each asset of any group
 * whose lowest status isn't already Cancelled.
 */
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Shell.Services.Rest;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.Workspace.Helpers;
using Garveno.Translate.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using EPiServer;
using EPiServer.ServiceLocation;
using System.Linq;

namespace Garveno.Translate
{
    [RestStore("projecttranslationlanguageliststore")]
    [CamelFilter]
    public class ProjectTranslationLanguageListStore : RestControllerBase
    {
        /// <summary>
        /// Serves both the reads and the status writes that ConnectorHelper makes during Get.
        /// </summary>
        private IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
        /// <summary>
        /// Injected resolves the logger on first use through its Service property.
        /// </summary>
        private static readonly Injected<ILogger<ProjectTranslationLanguageListStore>> _logger;

        public JsonResult Get(string id)
        {
            // The project, workspace and asset loads run before the try block, so an exception
            // there leaves Get instead of being logged.
            var referenceId = new ContentReference(id);
            var translationProject = _contentRepository.Get<TranslationProject>(referenceId);
            var result = new ProjectTranslationLanguageListModel();
            result.data = new List<ProjectTranslationLanguageModel>();
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var allAssets = _contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).ToList();
            try
            {


                // Each dictionary entry maps one TargetLanguage to its assets and drives both the
                // per-language rows and the project-wide loop below.
                var grouped = allAssets.GroupBy(c => c.TargetLanguage).ToDictionary(c => c.Key, c => c.AsEnumerable());

                foreach (var asset in grouped)
                {
                    // TargetLanguages falls back to the first asset's EPiServerTargetLanguage when
                    // TargetLanguage is null. Error messages lose double quotes, which become
                    // spaces, and single quotes, which are removed, and are then de-duplicated and
                    // joined with newlines. A missing message reads "Undefined Error!!!". AssetUrl
                    // is filled only when the language has exactly one asset.
                    var model = new ProjectTranslationLanguageModel()
                    {
                        Assets = ProjectLanguage.Assets,
                        SourceLanguages = translationProject.SourceLanguage,
                        TargetLanguages = (asset.Value.FirstOrDefault()?.TargetLanguage) ?? asset.Value.FirstOrDefault()?.EPiServerTargetLanguage,
                        ProjectId = id,
                        IsError = asset.Value.Any(a => a.IsError),
                        ServiceErrorMessage =
                             string.Join("\n", asset.Value.Where(a => a.IsError).Select(a => a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!").Distinct().ToList()),
                        AssetUrl = (asset.Value.Count() == 1) ? PageEditing.GetEditUrl(asset.Value.FirstOrDefault().ContentLink) : string.Empty
                    };
                    // Has to run after the initializer, because it reads model.TargetLanguages to
                    // check the import and publish language lists.
                    UpdateProjectLanguageAssetByAsset(model, workspace, translationProject, asset);
                    // Row actions follow the lowest AssetEnum value among the language's assets.
                    model.AllowActions = ConnectorHelper.GetAllowAssetActions(asset.Value.Min(x => (AssetEnum)x.AssetStatus));
                    result.data.Add(model);
                }

                // Falls back to the constant Freeway URL when there is no workspace or its link is
                // empty.
                var freewayLink = string.IsNullOrEmpty(workspace?.FreewayLink)
                        ? FenbeRio.Optimizely.Constants.Workspace.FreewayURL
                        : workspace.FreewayLink;
                // Today's local date, with no time part, is what OverDue compares the deadline
                // against.
                var currentDate = DateTime.Now.Date;
                var canImport = false;
                var canPublish = false;
                var hasSameStatusAtLanguageLevel = true;
                AssetEnum minAssetStatus;
                if (allAssets.Any())
                {
                    minAssetStatus = allAssets.Min(x => (AssetEnum)x.AssetStatus);
                    var assetsStatus = new List<int>();
                    foreach (var asset in grouped)
                    {

                        // canImport turns true when any asset is ReadyForImport and its
                        // TargetLanguage is not already among the project's import languages for
                        // the workspace mapping; a null workspace keeps it false.
                        if (asset.Value.Any(x => (workspace != null
                                                  && x.AssetStatus == AssetEnum.ReadyForImport
                                                  && !translationProject.GetImportLanguages(workspace.LanguageMappingXML)
                                                      .Contains(x.TargetLanguage)))
                            && !canImport)
                        {
                            canImport = true;
                        }

                        // Same test for publishing: an Imported asset whose language is not yet
                        // among the publish languages.
                        if (asset.Value.Any(x => (workspace != null
                                                  && x.AssetStatus == AssetEnum.Imported
                                                  && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML)
                                                      .Contains(x.TargetLanguage)))
                            && !canPublish)
                        {
                            canPublish = true;
                        }

                        assetsStatus.AddRange(asset.Value.Select(asset => (int)asset.AssetStatus));
                    }

                    // True only when every asset shares one status; with no assets it stays true.
                    hasSameStatusAtLanguageLevel = assetsStatus.Distinct().Count() == 1;
                }
                else
                {
                    // A project with no assets reads as Cancelled if its stored status is
                    // Cancelled, otherwise as Draft.
                    minAssetStatus = translationProject.Status == (int)AssetEnum.Cancelled ? AssetEnum.Cancelled : AssetEnum.Draft;
                }

                // While the project is sending, its stored status replaces the derived minimum.
                if (translationProject.IsSending)
                {
                    minAssetStatus = (AssetEnum)translationProject.Status;
                }

                // Only raises the stored status: stored 2 with a minimum of 4 triggers the update,
                // stored 4 with a minimum of 2 does not.
                if (translationProject.Status < (int)minAssetStatus)
                {
                    ConnectorHelper.UpdateTranslationProjectStatusByAssetMinStatus(_contentRepository, translationProject, minAssetStatus);
                }

                var status = ConnectorHelper.GetTranslationProjectStatus(translationProject.Status, minAssetStatus);
                var allowActions = ConnectorHelper.GetAllowParentActions(minAssetStatus, canImport, canPublish);
                // The status text decides cancellation here, so a Cancelled description forces the
                // cancelled action set whatever minAssetStatus is.
                if (status == AssetEnum.Cancelled.GetEnumDescription())
                {
                    allowActions = ConnectorHelper.GetAllowParentActions(AssetEnum.Cancelled, canImport, canPublish);
                }
                // Same message cleanup as the per-language rows, but across every asset of the
                // project.
                var errorsList =
                  allAssets.Where(a => a.IsError).Select(a => a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!").Distinct().ToList();
                // ErrorMessage is the one distinct message, a generic notice when there are
                // several, or null when there are none. PercentageCompleted is forced to 100 once
                // the project can import or publish or has an import or publish request. A
                // MinValue deadline shows an empty Display and never counts as overdue.
                result.parent = new TranslationProjectModel
                {
                    ProjectName = translationProject.Name,
                    ProjectStatus = (int)minAssetStatus,
                    Id = translationProject.Pages.ToString(),
                    FreewayID = translationProject.FreewayID ?? string.Empty,
                    Creator = translationProject.CreatedBy,
                    Created = new TypeDateTime()
                    {
                        Timestamp = translationProject.Created.ToUnixTimestamp(),
                        Display = translationProject.Created.ToString("dd/MM/yyyy")
                    },
                    Deadline = new TypeDateTime()
                    {
                        Timestamp = translationProject.EndDate.ToUnixTimestamp(),
                        Display = translationProject.EndDate == DateTime.MinValue
                            ? string.Empty
                            : translationProject.EndDate.ToString("dd/MM/yyyy")
                    },
                    PercentageCompleted = (translationProject.CanImport || translationProject.CanPublish || translationProject.DoImport != null || translationProject.DoPublish != null) ?
                        100 : translationProject.PercentageCompleted,
                    Error = allAssets.Any(a => a.IsError),
                    ErrorMessage = errorsList.Count > 1 ? "Various errors: please check the assets for more details." : errorsList.FirstOrDefault(),
                    Archive = translationProject.Archive,
                    FreewayLink = freewayLink,
                    ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspace, translationProject.ContentGuid, LanguageSelector.MasterLanguage().LanguageBranch),
                    Status = status,
                    AllowActions = allowActions,
                    HasSameStatusAtLanguageLevel = hasSameStatusAtLanguageLevel,
                    IsSending = translationProject.IsSending,
                    TranslationServiceStatus = translationProject.TranslationServiceStatus,
                    Assets = allAssets.Count,
                    Languages = grouped.Count,
                    DeliveryAvailable = translationProject.DeliveryAvailable,
                    CanImport = canImport,
                    CanPublish = canPublish,
                    OverDue = (translationProject.EndDate != DateTime.MinValue) && translationProject.EndDate < currentDate && !translationProject.DeliveryAvailable && status != AssetEnum.Published.GetEnumDescription(),
                    CanArchive = translationProject.Status != (int)AssetEnum.Draft,
                    AssetLogs = TranslationProjectListStore.GetAssetErrorLog(translationProject, _contentRepository)
                };

            }
            catch (Exception e)
            {
                // After an error, the response still carries the language rows built so far, and
                // parent is left unset if the failure came before it.
                MicrosoftLogger.LogErrorLion(_logger.Service, e, new[] { "projecttranslationlanguageliststore" });
            }

            return Json(result);
        }

        /// <summary>
        /// Sets DeliveryAvailable, Status, CanImport and CanPublish on one language row from that
        /// language's assets. The status starts as Draft and becomes the group's lowest AssetEnum
        /// value. Under a cancelled project, a group whose lowest status is not Cancelled first has
        /// every asset set to Cancelled. While the project is sending, the project's own status
        /// wins.
        /// </summary>
        private void UpdateProjectLanguageAssetByAsset(ProjectTranslationLanguageModel model, Workspace workspace
            , TranslationProject translationProject, KeyValuePair<string, IEnumerable<TranslationProjectAsset>> asset)
        {

            model.DeliveryAvailable = ProjectHelper.HasDeliveryAvailable(asset.Value);
            var minAssetStatus = AssetEnum.Draft;
            if (asset.Value != null && asset.Value.Any())
            {
                if (translationProject.Status == (int)AssetEnum.Cancelled)
                {
                    if (asset.Value.Min(x => (AssetEnum)x.AssetStatus) != AssetEnum.Cancelled)
                    {
                        foreach (var assetProject in asset.Value)
                        {
                            // Writes the Cancelled status for each asset in the group by its
                            // AssetID.
                            ConnectorHelper.UpdateAssetStatus(translationProject, assetProject.AssetID, AssetEnum.Cancelled, false);
                        }

                        minAssetStatus = AssetEnum.Cancelled;
                    }
                    else
                    {
                        minAssetStatus = asset.Value.Min(x => (AssetEnum)x.AssetStatus);
                    }
                }
                else
                {
                    minAssetStatus = asset.Value.Min(x => (AssetEnum)x.AssetStatus);
                }
            }

            if (translationProject.IsSending)
            {
                minAssetStatus = (AssetEnum)translationProject.Status;
            }

            // The derived minimum is passed as both the project status and the asset minimum.
            model.Status =  ConnectorHelper.GetTranslationProjectStatus((int)minAssetStatus, minAssetStatus);
            // A missing workspace leaves import and publish unavailable for the language.
            model.CanImport = workspace != null && ProjectHelper.CanImport(translationProject, asset.Value) && !translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(model.TargetLanguages);
            // Publishing is allowed only when the helper agrees and the row's language is not
            // already among the project's publish languages.
            model.CanPublish = workspace != null && ProjectHelper.CanPublish(translationProject, asset.Value) && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(model.TargetLanguages);
        }
        /// <summary>
        /// Post, Put and Delete change nothing and return null.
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
