/*
 * Lists the first Workspace's translation projects as JSON rows for a grid, showing either
 * archived or live projects. For each project, Get reads its asset children to work out the lowest
 * asset status, whether any language can be imported or published, whether all languages share a
 * status, and the error messages. From these it builds a TranslationProjectModel. GetAssetErrorLog
 * joins the latest non-success log of each asset into one text field. An exception in the loop is
 * logged and swallowed, so the response holds the rows added before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.EPiServer.Constants;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using System.Web.Mvc;
using EPiServer.DataAbstraction;
using EPiServer.Globalization;
using EPiServer.Personalization.VisitorGroups;

namespace Garveno.Translate
{
    [RestStore("translationprojectliststore11")]
    public class TranslationProjectListStore : RestControllerBase
    {
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
        private readonly Log4NetLogger _logger = new Log4NetLogger("garveno");
        /// <summary>
        /// Display format for the Created and Deadline dates; the timestamps carry the exact
        /// values.
        /// </summary>
        private const string _formatDate = "dd/MM/yyyy";

        public JsonResult Get(string id)
        {
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            // With no workspace, an empty list is returned without the raised MaxJsonLength.
            if (workspace == null)
            {
                return new JsonResult()
                {
                    Data = new TranslationProjectListModel { data = new List<TranslationProjectModel>() },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }

            // Only the exact string "true" selects archived projects; any other id, including
            // null, lists live ones.
            var isArchive = id == "true";
            var data = new TranslationProjectListModel();
            data.data = new List<TranslationProjectModel>();
            // Local midnight today, used below so a deadline earlier today does not count as
            // overdue.
            var dateToday = DateTime.Now.Date;

            try
            {
                var projects = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);
                // The workspace's own link is used, falling back to the shared constant when it is
                // empty.
                var FreeWayUrl = string.IsNullOrEmpty(workspace.FreewayLink) ? FenbeRio.EPiServer.Constants.Workspace.FreewayURL : workspace.FreewayLink;

                foreach (var project in projects)
                {
                    if (project.Archive != isArchive)
                        continue;

                    // Materialized once because the list is enumerated several times below.
                    var assets = _contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink)?.ToList();

                    var status = default(AssetEnum);
                    var canImport = false;
                    var canPublish = false;
                    var hasSameStatus = true;
                    if (assets != null && assets.Any())
                    {
                        // get min status
                        status = assets.Min(x => x.AssetStatus);

                        // Check all languages is same status live?
                        var gs = assets.GroupBy(c => c.TargetLanguage).ToDictionary(c => c.Key, c => c.AsEnumerable());
                        var minStatus = new List<int>();
                        foreach (var item in gs)
                        {
                            // canImport turns on when any asset is ReadyForImport and its target
                            // language is not in the project's import list; the flag is never set
                            // back to false.
                            if (item.Value.Any(x => x.AssetStatus == AssetEnum.ReadyForImport && !project.GetImportLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)) && !canImport)
                            {
                                canImport = true;
                            }

                            // Unlike canImport, this needs every asset in a language group to be
                            // Imported with its language not in the publish list.
                            if (item.Value.All(x => x.AssetStatus == AssetEnum.Imported && !project.GetPublishLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)) && !canPublish)
                            {
                                canPublish = true;
                            }

                            minStatus.Add((int)item.Value.Min(x => x.AssetStatus));
                        }

                        // If one language's lowest status is InTranslation and another's is
                        // ReadyForImport, there are two distinct values and hasSameStatus becomes
                        // false.
                        hasSameStatus = minStatus.Distinct().Count() == 1;
                    }
                    else
                    {
                        // Without assets, the project's own status is cast to the asset status
                        // enum.
                        status = (AssetEnum)(project.Status == ProjectStatus.NoFile ? ProjectStatus.NoFile : project.Status);
                    }

                    var projectStatus = ConnectorHelper.GetTranslationProjectStatus(project.Status, status);

                    var allowActions = ConnectorHelper.GetAllowParentActions(status, canImport, canPublish);


                    // A cancelled project gets the actions for Cancelled, not those derived from
                    // its lowest asset status.
                    if (projectStatus == AssetEnum.Cancelled.GetEnumDescription())
                    {
                        allowActions = ConnectorHelper.GetAllowParentActions(AssetEnum.Cancelled, canImport, canPublish);
                    }

                    // Double quotes become spaces and single quotes are removed; an error with no
                    // message counts as "Undefined Error!!!" and duplicates are dropped.
                    var ErrorMessageList = assets?.Where(a => a.IsError).Select(a => a.ServiceErrorMessage?.Replace('"', ' ')?.Replace("'", "") ?? "Undefined Error!!!").Distinct().ToList();
                    if (project.Error)
                    {
                        ErrorMessageList.Add(project.ErrorMessage ?? "Something wrong. Try to check job log.");
                    }

                    var numberOfTargetLanguages = string.IsNullOrEmpty(project.TargetLanguages) ? 0 : project.TargetLanguages.Split(',').Length;
                    // Expected asset count is content items times target languages: 4 items with
                    // "de,fr,it" gives 12.
                    var assetCount = (project.Content?.Items.Count ?? 0) * numberOfTargetLanguages;

                    // Error is set when any asset errors, or when the project errors while its
                    // status is below ReadyForGarveno, because && binds tighter than ||.
                    // PercentageCompleted is forced to 100 once import or publish is possible or
                    // has been requested. A single message is shown as is, while two or more
                    // collapse to one generic text. OverDue needs a set deadline before today, no
                    // delivery and a status other than Published.
                    var translationData = new TranslationProjectModel
                    {
                        Id = project.ContentLink.ID.ToString(),
                        GlobalTrackingId = project.GlobalTrackingId,
                        ProjectName = project.Name,
                        Status = projectStatus,
                        FreewayID = project.FreewayID ?? string.Empty,
                        Languages = project.TargetLanguages?.Split(',').Length ?? 0,
                        Assets = assetCount,
                        Creator = project.CreatedBy,
                        Created = new TypeDateTime { Timestamp = project.Created.ToUnixTimestamp(), Display = project.Created.ToString(_formatDate) },
                        Deadline = new TypeDateTime { Timestamp = project.EndDate.ToUnixTimestamp(), Display = project.EndDate == DateTime.MinValue ? string.Empty : project.EndDate.ToString(_formatDate) },
                        DeliveryAvailable = project.DeliveryAvailable,
                        AssetLogs = GetAssetErrorLog(project, _contentRepository),
                        PercentageCompleted = (project.CanImport || project.CanPublish || project.DoImport != null || project.DoPublish != null) ? 100 : project.PercentageCompleted,
                        Error = assets.Any(a => a.IsError) || project.Error && project.Status < ProjectStatus.ReadyForGarveno,
                        ErrorMessage = ErrorMessageList.Count <= 1 ? ErrorMessageList.FirstOrDefault() : "Various errors: please check the assets for more details.",
                        Archive = project.Archive,
                        FreewayLink = FreeWayUrl,
                        ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspace, project.ContentGuid, LanguageSelector.MasterLanguage().LanguageBranch),
                        AllowActions = allowActions,
                        HasSameStatusAtLanguageLevel = hasSameStatus,
                        CanImport = canImport,
                        CanPublish = canPublish,
                        OverDue = (project.EndDate != DateTime.MinValue && project.EndDate < dateToday && !project.DeliveryAvailable && projectStatus != AssetEnum.Published.GetEnumDescription())
                    };

                    data.data.Add(translationData);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the client gets a normal response with the rows
                // gathered so far.
                _logger.LogErrorLion("translationprojectasseterrorlogsliststore", ex);
            }

            return new JsonResult()
            {
                Data = data,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = Int32.MaxValue
            };
        }

        /// <summary>
        /// Reads the project's assets again and, for each asset, takes its latest log. Log text
        /// longer than 250 characters is cut, stripped of single quotes and ended with "...". Empty
        /// logs and those holding the import or publish success markers are skipped. Logs A and B
        /// give "\nA\n" + separator + "\nB".
        /// </summary>
        public static string GetAssetErrorLog(TranslationProject project, IContentLoader contentRepository)
        {
            var assets = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink);
            var assetLogs = string.Empty;
            foreach (var asset in assets)
            {
                var assetLog = CommonHelper.GetLatestAssetLog(asset.Log);
                assetLog = assetLog?.Length > 250 ? assetLog.Substring(0, 250).Replace("'", "") + "..." : assetLog ?? "";
                if (!string.IsNullOrEmpty(assetLog) && !assetLog.Contains(Common.ImportedSuccess) && !assetLog.Contains(Common.PublishedSuccess))
                {
                    if (!string.IsNullOrEmpty(assetLogs))
                    {
                        assetLogs += "\n" + Common.SeparateChars;
                    }
                    assetLogs += "\n" + assetLog;
                }
            }
            return assetLogs;
        }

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
