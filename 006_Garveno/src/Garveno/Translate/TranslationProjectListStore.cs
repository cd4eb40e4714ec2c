/*
 * Builds the translation project list that the editing UI shows for the site's workspace and
 * returns it as JSON. Post finds the first Workspace under the root page and reads its
 * TranslationProject children, keeping only those whose Archive flag matches the request. For each
 * kept project it loads the asset children and derives a status, the allowed actions, per-language
 * import and publish flags, error text, counts and display dates, then adds one
 * TranslationProjectModel to the result. An exception anywhere in that loop is logged, and
 * whatever was built so far is still returned. The remaining private helpers turn posted form
 * fields such as order[0][column] and columns[i][search][value] into ORDER BY and WHERE text
 * fragments.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Garveno.Translate
{
    /// <summary>
    /// This class is responsible for get Translation projects list records
    /// </summary>
    [RestStore("translationprojectliststore")]
    [CamelFilter]
    public class TranslationProjectListStore : RestControllerBase
    {
        /// <summary>
        /// Resolved from the service locator when the store is created; Post uses it for the
        /// workspace, project and asset lookups and passes it on to GetAssetErrorLog and
        /// ContentReferenceHelper.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
        /// <summary>
        /// Day-first pattern with a two-digit day, a two-digit month and a four-digit year, used
        /// for both the Created and Deadline display strings.
        /// </summary>
        private const string _formatDate = "dd/MM/yyyy";
        /// <summary>
        /// Static Injected wrapper, so the logger is fetched from the container only when Post's
        /// catch block reads _logger.Service.
        /// </summary>
        private static readonly Injected<ILogger<TranslationProjectListStore>> _logger;
        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        public JsonResult Get(string id)
        {
            bool archive = id == "true";

            // The model is returned without its data list being filled; the project rows come only
            // from Post.
            TranslationProjectListModel innerResult = new TranslationProjectListModel();

            return Json(innerResult);
        }

        /// <summary>
        /// Gets the asset error log.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="contentRepository">The content repository.</param>
        /// <returns></returns>
        public static string GetAssetErrorLog(TranslationProject project, IContentLoader contentRepository)
        {
            // Reads every asset child of the project, keeps the latest log line of each asset that
            // did not report an import or publish success, and joins those lines into one string;
            // it returns an empty string when no asset qualifies.
            var children = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink);
            string assetLogError = string.Empty;
            foreach (var asset in children)
            {
                string log = asset.Log.GetLatestAssetLog();
                // Logs longer than 250 characters are cut to 250, stripped of apostrophes and
                // given "..." (at most 253 characters); shorter logs are kept as they are, and a
                // null log becomes "", which the next check then skips.
                log = log?.Length > 250 ? log.Substring(0, 250).Replace("'", "") + "..." : log ?? "";
                if (!string.IsNullOrEmpty(log))
                {
                    if (!log.Contains(Common.ImportedSuccess) && !log.Contains(Common.PublishedSuccess))
                    {
                        // The separator goes only between entries, so two failing assets A and B
                        // give "\nA\n" + Common.SeparateChars + "\nB".
                        if (!string.IsNullOrEmpty(assetLogError))
                        {
                            assetLogError += "\n" + Common.SeparateChars;
                        }

                        assetLogError += "\n" + log;
                    }
                }
            }

            return assetLogError;
        }

        /// <summary>
        /// Posts the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public JsonResult Post(string id)
        {
            // Only the first Workspace directly under the root page is used; with none, the
            // response is JSON null rather than an empty list.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return Json(null);
            }

            // Only the exact string "true" selects archived projects; any other id, null included,
            // lists the projects that are not archived.
            bool archive = id == "true";
            TranslationProjectListModel result = new TranslationProjectListModel();

            result.data = new List<TranslationProjectModel>();
            // Today's local date is read once so that every project's OverDue check compares
            // against the same day.
            DateTime date = DateTime.Now.Date;
            try
            {
                var translationProjects = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);
                // The workspace's own FreewayLink wins; the constant URL is used only when that
                // field is null or empty.
                string freewayLink = string.IsNullOrEmpty(workspace.FreewayLink) ? FenbeRio.Optimizely.Constants.Workspace.FreewayURL : workspace.FreewayLink;
                foreach (TranslationProject project in translationProjects)
                {
                    if (project.Archive == archive)
                    {
                        //Get Assets
                        List<TranslationProjectAsset> assets = _contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink).ToList();

                        AssetEnum assetStatus;
                        bool canImport = false;
                        bool canPublish = false;
                        // Stays true for a project without assets, because the per-language check
                        // below runs only when assets exist.
                        bool hasSameStatusAtLanguageLevel = true;

                        if (assets != null && assets.Any())
                        {
                            // The project-level asset status is the smallest AssetEnum value among
                            // all its assets.
                            assetStatus = assets.Min(x => x.AssetStatus);

                            // Assets are grouped by TargetLanguage so that the import and publish
                            // checks and the status comparison are made per language.
                            var assetsLanguages = assets.GroupBy(c => c.TargetLanguage).ToDictionary(c => c.Key, c => c.AsEnumerable());
                            List<int> hasSameStatusAtLanguageLevelList = new List<int>();
                            foreach (var assetsData in assetsLanguages)
                            {
                                // canImport turns true as soon as any language has an asset
                                // ReadyForImport whose language is not yet in the project's import
                                // languages, which are read from the workspace's
                                // LanguageMappingXML.
                                if (assetsData.Value.Any(x => x.AssetStatus == AssetEnum.ReadyForImport && !project.GetImportLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)))
                                {
                                    if (!canImport)
                                    {
                                        canImport = true;
                                    }
                                }

                                // canPublish needs every asset of a language to be Imported and
                                // that language to be missing from the publish languages; one such
                                // language is enough.
                                if (assetsData.Value.All(x => x.AssetStatus == AssetEnum.Imported && !project.GetPublishLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)))
                                {
                                    if (!canPublish)
                                    {
                                        canPublish = true;
                                    }
                                }

                                // Each language contributes the smallest status among its own
                                // assets.
                                hasSameStatusAtLanguageLevelList.Add((int)assetsData.Value.Min(x => x.AssetStatus));
                            }

                            // True only when every language has the same minimum, e.g. two
                            // languages with minimums 3 and 3 give true, while 3 and 5 give false.
                            hasSameStatusAtLanguageLevel = hasSameStatusAtLanguageLevelList.Distinct().Count() == 1;
                        }
                        else
                        {
                            // Without assets, the project's integer Status is cast straight onto
                            // AssetEnum and used as the asset status.
                            assetStatus = (AssetEnum)project.Status;
                        }

                        string projectStatus = ConnectorHelper.GetTranslationProjectStatus(project.Status, assetStatus);

                        List<TranslationActionEnum> actions = ConnectorHelper.GetAllowParentActions(assetStatus, canImport, canPublish);
                        // When the computed status text equals the Cancelled description, the
                        // actions are recomputed as for a cancelled project, replacing the ones
                        // from the real asset status.
                        if (projectStatus == AssetEnum.Cancelled.GetEnumDescription())
                        {
                            actions = ConnectorHelper.GetAllowParentActions(AssetEnum.Cancelled, canImport, canPublish);
                        }

                        // Messages from failed assets have double quotes turned into spaces and
                        // apostrophes removed; a null message becomes "Undefined Error!!!", and
                        // duplicates are dropped.
                        List<string> currentLogError = assets.Where(a => a.IsError).Select(a => a.ServiceErrorMessage?.Replace('\"', ' ')?.Replace("'", "") ?? "Undefined Error!!!").Distinct().ToList();
                        // A project-level error is appended after the asset messages, with a
                        // fallback text when its message is null.
                        if (project.Error)
                        {
                            currentLogError.Add(project.ErrorMessage ?? "Something wrong. Try to check job log.");
                        }

                        // Counts the comma-separated entries, e.g. "de,fr,es" gives 3; a null or
                        // empty value gives 0.
                        int languageCount = string.IsNullOrEmpty(project.TargetLanguages) ? 0 : project.TargetLanguages.Split(',').Length;
                        // Expected asset total is content items times languages, e.g. 4 items and
                        // 3 languages give 12; a null Content counts as 0 items.
                        int assetCount = (project.Content?.Items.Count ?? 0) * languageCount;//Calculated manually and should be the same with Freeway return.
                        // Deadline shows an empty string when EndDate is DateTime.MinValue.
                        // PercentageCompleted is forced to 100 once the project can import or
                        // publish or has a DoImport or DoPublish value. Error is set by any failed
                        // asset, or by a project error while Status is below 3. ErrorMessage holds
                        // the single message, null when there is none, or a generic text when
                        // there are several. OverDue needs a set EndDate before today, no delivery
                        // and a status other than Published.
                        var assetItem = new TranslationProjectModel
                        {
                            Id = project.ContentLink.ID.ToString(),
                            GlobalTrackingId = project.GlobalTrackingId,
                            ProjectName = project.Name,
                            Status = projectStatus,
                            FreewayID = project.FreewayID ?? string.Empty,
                            Languages = project.TargetLanguages?.Split(',').Length ?? 0,
                            Assets = assetCount,
                            Creator = project.CreatedBy,
                            Created = new TypeDateTime
                            {
                                Timestamp = project.Created.ToUnixTimestamp(),
                                Display = project.Created.ToString(_formatDate)
                            },
                            Deadline = new TypeDateTime
                            {
                                Timestamp = project.EndDate.ToUnixTimestamp(),
                                Display = project.EndDate == DateTime.MinValue
                                           ? string.Empty
                                           : project.EndDate.ToString(_formatDate)
                            },
                            DeliveryAvailable = project.DeliveryAvailable,
                            AssetLogs = GetAssetErrorLog(project, _contentRepository),
                            PercentageCompleted = !project.CanImport && !project.CanPublish && !project.DoImport.HasValue && !project.DoPublish.HasValue ? project.PercentageCompleted : 100,
                            Error = assets.Any(a => a.IsError) || (project.Error && project.Status < 3),
                            ErrorMessage = currentLogError.Count <= 1 ? currentLogError.FirstOrDefault() : "Various errors: please check the assets for more details.",
                            Archive = project.Archive,
                            FreewayLink = freewayLink,
                            ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspace, project.ContentGuid, LanguageSelector.MasterLanguage().LanguageBranch),
                            AllowActions = actions,
                            HasSameStatusAtLanguageLevel = hasSameStatusAtLanguageLevel,
                            CanImport = canImport,
                            CanPublish = canPublish,
                            OverDue = project.EndDate != DateTime.MinValue && project.EndDate < date && !project.DeliveryAvailable && projectStatus != AssetEnum.Published.GetEnumDescription()
                        };

                        result.data.Add(assetItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch sits outside the project loop, so the first exception ends the loop
                // and the projects already added are still returned.
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "translationprojectasseterrorlogsliststore");
            }

            return Json(result);
        }

        /// <summary>
        /// Gets the asset error log.
        /// </summary>
        /// <param name="assets">The assets.</param>
        /// <returns></returns>
        private static string GetAssetErrorLog(List<TranslationProjectAsset> assets)
        {
            // Same truncation, success filtering and joining as the public overload, but over an
            // asset list the caller has already loaded, so no repository call is made.
            string assetLogError = string.Empty;
            foreach (var asset in assets)
            {
                string log = asset.Log.GetLatestAssetLog();
                log = log?.Length > 250 ? log.Substring(0, 250).Replace("'", "") + "..." : log ?? "";
                if (!string.IsNullOrEmpty(log))
                {
                    if (!log.Contains(Common.ImportedSuccess) && !log.Contains(Common.PublishedSuccess))
                    {
                        if (!string.IsNullOrEmpty(assetLogError))
                        {
                            assetLogError += "\n" + Common.SeparateChars;
                        }

                        assetLogError += "\n" + log;
                    }
                }
            }

            return assetLogError;
        }

        /// <summary>
        /// Read embeded resource
        /// </summary>
        /// <param name="name">name of library</param>
        /// <returns>xml content as string</returns>
        private static string ReadResource(string name)
        {
            // Determine path
            var assembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with the given name.
            string resourcePath = assembly.GetManifestResourceNames().Single(s => s.EndsWith(name));
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                // The whole embedded resource is read and returned as one string.
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// create order by part.
        /// </summary>
        /// <returns>return order by part.</returns>
        private string GetOrderString()
        {
            // int.Parse throws when the column field is missing or empty, because the default
            // pair's value then renders as an empty string.
            int order = int.Parse(HttpContext.Request.Form.FirstOrDefault(p => p.Key == "order[0][column]").Value.ToString());
            string orderFlag = HttpContext.Request.Form.FirstOrDefault(p => p.Key == "order[0][dir]").Value.ToString();
            // Any direction other than a case-insensitive "desc" becomes "asc".
            orderFlag = string.Equals(orderFlag, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
            string orderString = string.Empty;
            // Maps the table column index to a sort field, e.g. column 4 with "DESC" gives "status
            // desc"; indices without a case, such as 0, 1 and 5, give an empty string.
            switch (order)
            {
                case 2:
                    orderString += "jobId " + orderFlag;
                    break;
                case 3:
                    orderString += "jobName " + orderFlag;
                    break;
                case 4:
                    orderString += "status " + orderFlag;
                    break;
                case 6:
                    orderString += "freewayId " + orderFlag;
                    break;
                case 7:
                    orderString += "languages " + orderFlag;
                    break;
                case 8:
                    orderString += "totalAssets " + orderFlag;
                    break;
                case 9:
                    orderString += "creator " + orderFlag;
                    break;
                case 10:
                    orderString += "created " + orderFlag;
                    break;
                case 11:
                    orderString += "dueDate " + orderFlag;
                    break;
                case 12:
                    orderString += "deliveryAvailable " + orderFlag;
                    break;
            }

            return orderString;
        }

        /// <summary>
        /// create filter part
        /// </summary>
        /// <returns>return filter part</returns>
        private string GetFilterString(bool isArchive)
        {
            string filterWhere = string.Empty;
            // Only columns 2 to 12 are read; every condition that is added ends in " AND", which
            // the end of the method relies on.
            for (int i = 2; i < 13; i++)
            {
                var value = HttpContext.Request.Form.FirstOrDefault(p => p.Key == $"columns[{i}][search][value]").Value.ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    // Apostrophes are doubled so the value can sit inside the single-quoted LIKE
                    // literals below.
                    string escapedValue = value.Replace("'", "''");
                    if (i == 2)
                    {
                        filterWhere += " jobId LIKE '%" + escapedValue + "%' AND";
                    }
                    if (i == 3)
                    {
                        filterWhere += " jobName LIKE '%" + escapedValue + "%' AND";
                    }
                    if (i == 4)
                    {
                        // The status search is matched case-insensitively against each AssetEnum
                        // description, and the numeric values of the matches go into an IN list;
                        // with no match, no status condition is added at all.
                        List<int> statusList = new List<int>();
                        foreach (var item in Enum.GetValues(typeof(AssetEnum)))
                        {
                            if (((AssetEnum)item).GetEnumDescription().Contains(value, StringComparison.OrdinalIgnoreCase))
                            {
                                statusList.Add((int)item);
                            }
                        }

                        if (statusList.Count > 0)
                        {
                            filterWhere += " status IN (" + string.Join(',', statusList) + ") AND";
                        }
                    }
                    if (i == 6)
                    {
                        filterWhere += " freewayID LIKE '%" + escapedValue + "%' AND";
                    }
                    // The language and asset count filters are added only when the text parses as
                    // an integer; otherwise they are left out.
                    if (i == 7 && int.TryParse(value, out int languages))
                    {
                        filterWhere += " languages = " + languages + " AND";
                    }
                    if (i == 8 && int.TryParse(value, out int totalAssets))
                    {
                        filterWhere += " totalAssets = " + totalAssets + " AND";
                    }
                    if (i == 9)
                    {
                        filterWhere += " creator LIKE '%" + escapedValue + "%' AND";
                    }
                    if (i == 10)
                    {
                        // The stored time is shifted to the database server's current offset and
                        // formatted with style 103 (dd/mm/yyyy), so a partial text such as a month
                        // and year also matches through LIKE.
                        filterWhere += " CONVERT(NCHAR(40), SWITCHOFFSET(CONVERT(datetimeoffset, created), DATENAME(TzOffSet, SYSDATETIMEOFFSET())), 103) LIKE '%" + escapedValue + "%' AND";
                    }
                    if (i == 11)
                    {
                        filterWhere += " CONVERT(NCHAR(40), SWITCHOFFSET(CONVERT(datetimeoffset, dueDate), DATENAME(TzOffSet, SYSDATETIMEOFFSET())), 103) LIKE '%" + escapedValue + "%' AND";
                    }
                    if (i == 12)
                    {
                        // Any value containing a 'y' in either case, such as "Yes", filters on 1;
                        // every other value filters on 0.
                        string curValue = value.Contains('y', StringComparison.OrdinalIgnoreCase) ? "1" : "0";
                        filterWhere += " DeliveryAvailable = " + curValue + " AND";
                    }
                }
            }

            // An archive condition is always appended; in the non-archived case a NULL isArchive
            // counts as not archived.
            if (isArchive)
            {
                filterWhere += " isArchive = 1 AND";
            }
            else
            {
                filterWhere += " (isArchive = 0 OR isArchive is NULL) AND";
            }

            if (!string.IsNullOrEmpty(filterWhere))
            {
                // Trimming the trailing D, N and A removes the last " AND", e.g. " isArchive = 1
                // AND" becomes " WHERE  isArchive = 1 ".
                return " WHERE " + filterWhere.TrimEnd('D').TrimEnd('N').TrimEnd('A');
            }
            return filterWhere;
        }

        /// <summary>
        /// Enable editing.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public RestResult Put(string entity)
        {
            // Returns null without reading or changing any content.
            return null;
        }

        /// <summary>
        /// Deletes the specified identifier.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <returns></returns>
        public RestResult Delete(ContentReference id)
        {
            // Returns null without reading or changing any content.
            return null;
        }
    }
}
