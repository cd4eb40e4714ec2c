/*
 * Builds the JSON for one translation project's language view: one row per target language, plus a
 * parent summary of the whole project. The project is loaded from the id, its child assets are
 * grouped by TargetLanguage, and each group becomes a row whose status is the lowest status among
 * its assets. A second pass over the same groups works out the project-level status, the import
 * and publish flags and the error text. It can also write status changes back through
 * ConnectorHelper: cancelling assets of a cancelled project, and raising the stored project
 * status. Loading the project and its assets happens before the try block, so failures there are
 * not caught by the logging handler.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Shell.Services.Rest;
using EPiServer.ServiceLocation;
using FenbeRio.EPiServer.Constants;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Garveno.Translate
{
    /// <summary>
    /// Define a RESTStore called projecttranslationlanguageliststore
    /// </summary>
    [RestStore("projecttranslationlanguageliststore")]
    public class ProjectTranslationLanguageListStore : RestControllerBase
    {
        /// <summary>
        /// Resolved once per controller instance from the service locator and shared by Get and the
        /// row helper.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        // GET api/<controller>
        public JsonResult Get(string id)
        {
            var contentReference = new ContentReference(id);
            var translationProject = _contentRepository.Get<TranslationProject>(contentReference);
            var model = new ProjectTranslationLanguageListModel();
            model.data = new List<ProjectTranslationLanguageModel>();
            // The first Workspace under the root supplies the language mapping and the external
            // link; it can be null, which the project-level checks guard against.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).ToList();
            try
            {
                // GroupBy yields one entry per distinct TargetLanguage, so the dictionary keys
                // never collide; for example, assets in fr, fr and de give two entries, fr with
                // two assets and de with one.
                var columns = assets
                      .ToList()
                      .GroupBy(c => c.TargetLanguage)
                      .ToDictionary(c => c.Key, c => c.AsEnumerable());

                foreach (var asset in columns)
                {
                    // The edit URL is filled only when a language has exactly one asset. Error
                    // texts are de-duplicated and newline-joined, with double quotes turned into
                    // spaces and single quotes removed; a null message becomes the fixed
                    // undefined-error text.
                    var data = new ProjectTranslationLanguageModel
                    {
                        Assets = ProjectLanguage.Assets,
                        SourceLanguages = translationProject.SourceLanguage,
                        TargetLanguages = asset.Value.FirstOrDefault()?.TargetLanguage ?? asset.Value.FirstOrDefault()?.EPiServerTargetLanguage,
                        ProjectId = id,
                        IsError = asset.Value.Any(a => a.IsError),
                        ServiceErrorMessage = string.Join("\n", asset.Value.Where(a => a.IsError).Select(a => (a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!")).Distinct().ToList()),
                        AssetUrl = asset.Value.Count() == 1 ? PageEditing.GetEditUrl(asset.Value.FirstOrDefault().ContentLink) : String.Empty

                    };

                    // Fills DeliveryAvailable, Status, CanImport and CanPublish on the row, and
                    // may mark the group's assets Cancelled.
                    UpdateProjectLanguageAssetByAsset(data, workspace, translationProject, asset);
                    // Row actions follow the lowest asset status in the language, so one lagging
                    // asset holds back the whole language.
                    data.AllowActions = ConnectorHelper.GetAllowAssetActions(asset.Value.Min(x => x.AssetStatus));
                    model.data.Add(data);
                }

                // Falls back to the constant URL when there is no workspace or its link is empty.
                string freewayLink = string.IsNullOrEmpty(workspace?.FreewayLink) ? FenbeRio.EPiServer.Constants.Workspace.FreewayURL : workspace.FreewayLink;
                var today = DateTime.Now.Date;
                var canImport = false;
                var canPublish = false;
                var hasSameStatusAtLanguageLevel = true;
                AssetEnum projectStatus;

                if (assets.Any())
                {

                    // The project status is the minimum over all assets, the same rule used per
                    // language.
                    projectStatus = assets.Min(x => x.AssetStatus);
                    var statusList = new List<int>();

                    foreach (var asset in columns)
                    {
                        // canImport turns true once any asset is ReadyForImport in a language not
                        // already in the project's import-language list; with no workspace it
                        // stays false.
                        if (asset.Value.Any(x => workspace != null && (x.AssetStatus == AssetEnum.ReadyForImport && !translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage))) && !canImport)
                        {
                            canImport = true;
                        }
                        // The same rule for publishing: an Imported asset whose language is not
                        // yet in the publish-language list.
                        if (asset.Value.Any(x => workspace != null && (x.AssetStatus == AssetEnum.Imported && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage))) && !canPublish)
                        {
                            canPublish = true;
                        }
                        statusList.AddRange(asset.Value.Select(asset1 => (int)asset1.AssetStatus));
                    }

                    // True only when every asset in every language shares one status; for example,
                    // statuses 3, 3 and 5 give false. With no assets it keeps its initial true.
                    hasSameStatusAtLanguageLevel = statusList.Distinct().Count() == 1;

                }
                else
                {
                    // With no assets, the status is Cancelled for a cancelled project and the
                    // enum's default value otherwise.
                    projectStatus = translationProject.Status == (int)AssetEnum.Cancelled ? AssetEnum.Cancelled : default(AssetEnum);
                }

                if (translationProject.IsSending)
                {
                    // While the project is sending, its stored status overrides the value computed
                    // from the assets.
                    projectStatus = (AssetEnum)translationProject.Status;
                }

                // The stored status is only ever raised, never lowered: a stored 2 against a
                // computed 4 triggers the update, while a stored 4 against a computed 2 does not.
                if (translationProject.Status < (int)projectStatus)
                {
                    ConnectorHelper.UpdateTranslationProjectStatusByAssetMinStatus(_contentRepository, translationProject, projectStatus);
                }

                var projectTranslationStatus = ConnectorHelper.GetTranslationProjectStatus(translationProject.Status, projectStatus);
                var allowActions = ConnectorHelper.GetAllowParentActions(projectStatus, canImport, canPublish);

                // The cancelled check compares description text, and in that case the actions are
                // rebuilt as for a Cancelled status.
                if (projectTranslationStatus == AssetEnum.Cancelled.GetEnumDescription())
                {
                    allowActions = ConnectorHelper.GetAllowParentActions(AssetEnum.Cancelled, canImport, canPublish);
                }

                // This is the project-wide error list, built with the same cleaning as the
                // per-language rows.
                var errors = assets
                    .Where(a => a.IsError)
                    .Select(a => (a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!")).Distinct().ToList();

                // PercentageCompleted is forced to 100 once any import or publish flag or request
                // is set. ErrorMessage shows the single error when there is exactly one and the
                // generic text otherwise, including when there are no errors. OverDue needs a set
                // deadline before today, no delivery and a status other than Published.
                model.parent = new TranslationProjectModel
                {
                    ProjectName = translationProject.Name,
                    ProjectStatus = (int)projectStatus,
                    Id = translationProject.Pages.ToString(),
                    FreewayID = translationProject.FreewayID ?? string.Empty,
                    Creator = translationProject.CreatedBy,
                    Created = new TypeDateTime { Timestamp = translationProject.Created.ToUnixTimestamp(), Display = translationProject.Created.ToString(("dd/MM/yyyy")) },
                    Deadline = new TypeDateTime { Timestamp = translationProject.EndDate.ToUnixTimestamp(), Display = translationProject.EndDate == DateTime.MinValue ? string.Empty : translationProject.EndDate.ToString("dd/MM/yyyy") },
                    PercentageCompleted = translationProject.CanImport || translationProject.CanPublish || translationProject.DoImport != null || translationProject.DoPublish != null ? 100 : translationProject.PercentageCompleted,
                    Error = assets.Any(a => a.IsError),
                    ErrorMessage = errors.Count <= 1 ? errors.FirstOrDefault() : "Various errors: please check the assets for more details.",
                    Archive = translationProject.Archive,
                    FreewayLink = freewayLink,
                    ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspace, translationProject.ContentGuid, LanguageSelector.MasterLanguage().LanguageBranch),
                    Status = projectTranslationStatus,
                    AllowActions = allowActions,
                    HasSameStatusAtLanguageLevel = hasSameStatusAtLanguageLevel,
                    IsSending = translationProject.IsSending,
                    TranslationServiceStatus = translationProject.TranslationServiceStatus,
                    Assets = translationProject.AssetCount,
                    Languages = translationProject.Languages,
                    DeliveryAvailable = translationProject.DeliveryAvailable,
                    CanImport = canImport,
                    CanPublish = canPublish,
                    OverDue = (translationProject.EndDate != DateTime.MinValue && (translationProject.EndDate < today && !translationProject.DeliveryAvailable && (projectTranslationStatus != AssetEnum.Published.GetEnumDescription()))),
                    CanArchive = translationProject.Status != (int)default(AssetEnum),
                    AssetLogs = TranslationProjectListStore.GetAssetErrorLog(translationProject, _contentRepository)
                };
            }
            catch (Exception ex)
            {
                // The response still goes out with whatever was built before the failure, so
                // parent can be null and the rows partial.
                LogHelper.GetLogger().LogError("projecttranslationlanguageliststore", ex);
            }

            // AllowGet is needed for MVC to return JSON to a GET request, and the raised length
            // limit keeps large projects from hitting the serializer's size cap.
            return new JsonResult
            {
                Data = model,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
        }

        /// <summary>
        /// Finishes one language row from its asset group. It can change asset state as a side
        /// effect, so it must run before the row's actions are read from the group's statuses.
        /// </summary>
        private void UpdateProjectLanguageAssetByAsset(ProjectTranslationLanguageModel model, Workspace workspace, TranslationProject translationProject, KeyValuePair<string, IEnumerable<TranslationProjectAsset>> asset)
        {
            model.DeliveryAvailable = ProjectHelper.HasDeliveryAvailable(asset.Value);
            // Draft is the result for an empty group.
            var status = AssetEnum.Draft;
            if (asset.Value != null && asset.Value.Any())
            {
                // If the project is cancelled but some asset in this language is not yet, every
                // asset in the group is set to Cancelled and the row reports Cancelled.
                if (translationProject.Status == (int)AssetEnum.Cancelled && asset.Value.Min(x => x.AssetStatus) != AssetEnum.Cancelled)
                {
                    foreach (var a in asset.Value)
                    {
                        ConnectorHelper.UpdateAssetStatus(translationProject, a.AssetID, AssetEnum.Cancelled, false);
                    }

                    status = AssetEnum.Cancelled;
                }

                else
                {
                    status = asset.Value.Min(x => x.AssetStatus);
                }
            }

            if (translationProject.IsSending)
            {
                // Sending overrides the row status in the same way as the project-level status.
                status = (AssetEnum)translationProject.Status;
            }

            model.Status = ConnectorHelper.GetTranslationProjectStatus((int)status, status);
            //Set if each language is available to be published or imported
            model.CanImport = workspace != null && ProjectHelper.CanImport(translationProject, asset.Value) && !translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(model.TargetLanguages);
            // Both flags also require that the row's language is not already in the project's
            // import or publish list, read through the workspace language mapping.
            model.CanPublish = workspace != null && ProjectHelper.CanPublish(translationProject, asset.Value) && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(model.TargetLanguages);

        }

        // POST api/<controller>
        public RestResult Post(string entity)
        {
            return  null;
        }

        // PUT api/<controller>/5
        public RestResult Put(string entity)
        {
            return null;
        }

        // DELETE api/<controller>/5
        public RestResult Delete(ContentReference id)
        {
            return null;
        }
    }
}
