/*
 * Produces rows describing translation project assets and their error state, and serves them
 * through a GET that lists them as JSON and a POST that exports them as CSV. Both paths go through
 * GetData, which walks the first Workspace under the root page, its TranslationProject children
 * and their TranslationProjectAsset children. It applies the filter fields that are set and maps
 * each asset to a ProjectAssetErrorLogsModel. GET passes an empty filter and trims error text;
 * POST deserializes its filter from the entity JSON, keeps the full text and returns the CSV bytes
 * as Base64 in a ResultModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using AssetType = FenbeRio.EPiServer.Workspace.Models.Enum.AssetType;

namespace Garveno.Translate
{
    /// <summary>
    /// The data will be used in the Rest Store for translation asset error logs.
    /// </summary>
    [RestStore("translationprojectasseterrorlogsliststore")]
    [CamelFilter]
    public class TranslationProjectAssetErrorLogsListStore : RestControllerBase
    {

        private const string FormatDate = "dd/MM/yyyy HH:mm";
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        private static readonly Injected<ILogger<TranslationProjectAssetErrorLogsListStore>> _logger;

        public JsonResult Get(string start, string length, string orderColumn, string orderBy, string search)
        {
            ProjectAssetErrorLogsListModel assetModel = new ProjectAssetErrorLogsListModel
            {
                data = new List<ProjectAssetErrorLogsModel>()
            };

            try
            {
                // A new AssetFilterPrams has every filter field unset, so GetData applies no
                // filtering, and true trims ErrorDetails to 250 characters plus an ellipsis.
                var dataResult = GetData(true, new AssetFilterPrams());
                assetModel.recordsTotal = dataResult.Count();
                // Nothing is filtered on this path, so the filtered count is the same as the
                // total.
                assetModel.recordsFiltered = assetModel.recordsTotal;
                assetModel.data.AddRange(dataResult);
            }
            catch (Exception ex)
            {
                // On failure the response still carries the empty data list created above.
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "translationprojectasseterrorlogsliststore");
            }

            return Json(assetModel);
        }

        public RestResult Post(string entity)
        {
            var resultModel = new ResultModel { Result = "Post" };
            // Deserialization runs before the try block, so an exception from it is not caught
            // here or turned into an error result.
            AssetFilterPrams assetFilterPrams = GetFilterPrams(entity);

            try
            {
                // False keeps the full error text in the exported rows.
                var dataResult = GetData(false, assetFilterPrams)?.ToArray();
                byte[] zipArchive = GenerateFileStream(dataResult)?.ToArray();
                if (zipArchive != null)
                {
                    // The CSV bytes are sent back Base64-encoded in Result, in place of the
                    // default "Post".
                    string requestFileInBase64 = Convert.ToBase64String(zipArchive);
                    resultModel.Result = requestFileInBase64;
                }
                resultModel.Error = false;
                resultModel.ErrorMessage = "Success";
            }
            catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "translationprojectasseterrorlogsliststore");
                resultModel.Error = true;
                // The exception message goes to the client in ErrorMessage.
                resultModel.ErrorMessage = ex.Message;
            }

            return Rest(resultModel);
        }

        public RestResult Put(string entity)
        {
            return null;
        }

        public RestResult Delete(ContentReference id)
        {
            return null;
        }

        [HttpGet]
        public RestResult GetProjects()
        {
            return null;
        }

        /// <summary>
        /// Returns a new list, empty when there is no workspace, of one row per asset that passes
        /// the filters. With isTrimErrorLogsContent set, ErrorDetails is cut to its first 250
        /// characters plus "...".
        /// </summary>
        private List<ProjectAssetErrorLogsModel> GetData(bool isTrimErrorLogsContent, AssetFilterPrams assetFilterPrams)
        {
            List<ProjectAssetErrorLogsModel> result = new List<ProjectAssetErrorLogsModel>();
            // Shared by all assets in this call: each resolved content item is added once under
            // its content ID before FindLocation receives the dictionary and the item's parent ID.
            Dictionary<int, IContent> contentWithLocations = new Dictionary<int, IContent>();
            Workspace workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return result;
            }

            IEnumerable<TranslationProject> translationProjects = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);

            if (!string.IsNullOrEmpty(assetFilterPrams.ProjectName))
            {
                // The filter goes through CommonHelper.GetTrimmedOrEmptyString and is lower-cased,
                // then matched as a substring of each lower-cased project name, so "abc" matches
                // "My ABC Project".
                string projectNameFilterLowered = CommonHelper.GetTrimmedOrEmptyString(assetFilterPrams.ProjectName).ToLower();
                translationProjects = translationProjects.Where(p => p.Name.ToLower().Contains(projectNameFilterLowered));
            }

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Type categoryDataType = null;

            try
            {
                // The category type is resolved by reflection from the loaded assemblies. If the
                // lookup fails or finds nothing, categoryDataType stays null, the error is only
                // logged, and the GetaCategory branch below never applies.
                var assemblyNameStr = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.GetName().Name == "Geta.Optimizely.Categories")?.GetName()?.FullName;
                categoryDataType = Type.GetType($"Geta.Optimizely.Categories.CategoryData, {assemblyNameStr}");
            }
            catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger.Service, ex);
            }


            // The asset filters are rebuilt for each project, and they run lazily when the inner
            // loop enumerates the assets.
            foreach (TranslationProject translationProject in translationProjects)
            {
                IEnumerable<TranslationProjectAsset> translationProjectRequests = _contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink);

                if (!string.IsNullOrEmpty(assetFilterPrams.FromCreatedDate))
                {
                    // Both date bounds are inclusive and are parsed with Convert.ToDateTime in the
                    // server's current culture. An unparsable string throws and ends the whole
                    // call. A date-only "to" value parses as midnight, so assets created later
                    // that same day are left out.
                    DateTime fromDate = Convert.ToDateTime(assetFilterPrams.FromCreatedDate);
                    translationProjectRequests = translationProjectRequests.Where(a => a.Created>= fromDate);
                }

                if (!string.IsNullOrEmpty(assetFilterPrams.ToCreatedDate))
                {
                    DateTime toDate = Convert.ToDateTime(assetFilterPrams.ToCreatedDate);
                    translationProjectRequests = translationProjectRequests.Where(a => a.Created <= toDate);
                }

                // HasError true keeps only assets with a non-empty Log; false and null both apply
                // no filter.
                if(assetFilterPrams.HasError != null)
                {
                    if (assetFilterPrams.HasError.Value)
                    {
                        translationProjectRequests = translationProjectRequests.Where(a => !string.IsNullOrEmpty(a.Log));
                    }
                }

                if (!string.IsNullOrEmpty(assetFilterPrams.Status))
                {
                    // Status is matched as a case-sensitive substring of each asset's status
                    // description, so a partial value keeps every status whose description
                    // contains it.
                    translationProjectRequests = translationProjectRequests.Where(s => s.AssetStatus.GetEnumDescription().Contains(assetFilterPrams.Status));
                }

                foreach (var request in translationProjectRequests)
                {
                    IContentData contentData;
                    // The content comes from ItemRef when it is set. Otherwise the asset itself is
                    // used, unless SuccessSendContents holds exactly one item with a link, in
                    // which case that item is loaded instead.
                    if (!ContentReference.IsNullOrEmpty(request.ItemRef))
                    {
                        contentData = _contentRepository.Get<IContentData>(request.ItemRef);
                    }
                    else
                    {
                        contentData = request;
                        if (request.SuccessSendContents != null && request.SuccessSendContents.Items.Count == 1 && !ContentReference.IsNullOrEmpty(request.SuccessSendContents.Items.FirstOrDefault().ContentLink))
                        {
                            contentData = _contentRepository.Get<IContentData>(request.SuccessSendContents.Items.FirstOrDefault().ContentLink);
                        }
                    }

                    var latestError = CommonHelper.GetLatestAssetLog(request.Log);
                    // With trimming on, text longer than 250 characters becomes its first 250 plus
                    // "...", so 300 characters give 253; a null log stays null because the lifted
                    // length comparison is false. Name starts as RequestId, and the cases below
                    // replace it only when it is null.
                    var projectErrorLogsLionModel = new ProjectAssetErrorLogsModel
                    {
                        ProjectId = translationProject.Pages.ToString(),
                        ProjectName = translationProject.Name,
                        AssetID = request.AssetID,
                        Name = request.RequestId,
                        ErrorDetails = isTrimErrorLogsContent ? latestError?.Length > 250 ? $"{latestError.Substring(0, 250)}..." : latestError : latestError,
                        CreateDate = request.Created,
                        Created = new TypeDateTime { Timestamp = request.Created.ToUnixTimestamp(), Display = request.Created.ToUniversalTime().ToString() },
                        Status = request.AssetStatus.GetEnumDescription(),
                        Link = _contentRepository.GetAbsoluteContentLink(workspace, request.ContentGuid, null),
                        ErrorType = GetErrorType(request),
                        Language = request.EPiServerTargetLanguage,
                        Delivery = string.IsNullOrEmpty(request.DownloadedXML) ? "No" : "Yes"
                    };

                    

                    // PageData and BlockData are tested before the general IContent case, so only
                    // other content reaches GroupContents or GetaCategory. Content that matches no
                    // case is still added, without Type or Location set here.
                    switch (contentData)
                    {
                        case PageData pageData:
                            projectErrorLogsLionModel.Type = ProjectLanguage.Page;
                            // The page's own name is used only when the asset has no RequestId.
                            projectErrorLogsLionModel.Name ??= (contentData as IContent)?.Name;

                            // The ContainsKey guard stops a duplicate-key exception when several
                            // assets resolve to the same content.
                            if (!contentWithLocations.ContainsKey(pageData.ContentLink.ID))
                            {
                                contentWithLocations.Add(pageData.ContentLink.ID, pageData);
                            }

                            if (!ContentReference.IsNullOrEmpty(pageData.ParentLink))
                            {
                                projectErrorLogsLionModel.Location = contentRepository.FindLocation(contentWithLocations, pageData.ParentLink.ID);
                            }

                            break;

                        case BlockData blockData:
                            var block = contentData as IContent;
                            projectErrorLogsLionModel.Type = ProjectLanguage.Block;
                            projectErrorLogsLionModel.Name ??= block.Name;

                            if (!contentWithLocations.ContainsKey(block.ContentLink.ID))
                            {
                                contentWithLocations.Add(block.ContentLink.ID, block);
                            }

                            if (!ContentReference.IsNullOrEmpty(block.ParentLink))
                            {
                                projectErrorLogsLionModel.Location = contentRepository.FindLocation(contentWithLocations, block.ParentLink.ID);
                            }

                            break;

                        case IContent groupContent:
                            projectErrorLogsLionModel.Type = ProjectLanguage.GroupContents;
                            projectErrorLogsLionModel.Name ??= request.RequestId;

                            // IsSubclassOf is false for an exact CategoryData instance, so only
                            // derived types are reclassified. For those, a still-null Name falls
                            // back to the category's own name.
                            if (categoryDataType != null && groupContent.GetType().IsSubclassOf(categoryDataType))
                            {
                                projectErrorLogsLionModel.Type = ProjectLanguage.GetaCategory;
                                projectErrorLogsLionModel.Name ??= request.RequestId ?? groupContent.Name;
                            }

                            if (!contentWithLocations.ContainsKey(groupContent.ContentLink.ID))
                            {
                                contentWithLocations.Add(groupContent.ContentLink.ID, groupContent);
                            }

                            if (!ContentReference.IsNullOrEmpty(groupContent.ParentLink))
                            {
                                projectErrorLogsLionModel.Location = contentRepository.FindLocation(contentWithLocations, groupContent.ParentLink.ID);
                            }

                            break;
                    }

                    // Every asset that passed the filters yields one row, whatever its content
                    // type.
                    result.Add(projectErrorLogsLionModel);
                }
            }

            return result;
        }

        private static bool IsSameDelivery(string delivery, TranslationProjectAsset asset)
        {
            if (string.IsNullOrEmpty(asset.DownloadedXML) && delivery == "No")
            {
                return true;
            }

            if (!string.IsNullOrEmpty(asset.DownloadedXML) && delivery == "Yes")
            {
                return true;
            }

            return false;
        }

        private static bool IsSameErrorType(string status, TranslationProjectAsset asset)
        {
            if (string.IsNullOrEmpty(status))
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.Pending && asset.IsError && status == "Sending Error")
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.InTranslation && asset.IsError && status == "Translation Error")
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.ReadyForImport && asset.IsError && status == "Importing Error")
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.Imported && asset.IsError && status == "Publishing Error")
            {
                return true;
            }

            if (!asset.IsError && status == "None")
            {
                return true;
            }

            if ( asset.IsError
               && status == "Other Error"
               && asset.AssetStatus != AssetEnum.Imported
               && asset.AssetStatus != AssetEnum.ReadyForImport
               && asset.AssetStatus != AssetEnum.InTranslation
               && asset.AssetStatus != AssetEnum.Pending)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The checks run in order. Any asset without an error is "None" whatever its status, and
        /// an erroring asset in a status other than the four listed is "Other Error".
        /// </summary>
        private static string GetErrorType(TranslationProjectAsset asset)
        {
            if (asset.AssetStatus == AssetEnum.Pending && asset.IsError)
            {
                return "Sending Error";
            }

            if (asset.AssetStatus == AssetEnum.InTranslation && asset.IsError)
            {
                return "Translation Error";
            }

            if (asset.AssetStatus == AssetEnum.ReadyForImport && asset.IsError)
            {
                return "Importing Error";
            }

            if (asset.AssetStatus == AssetEnum.Imported && asset.IsError)
            {
                return "Publishing Error";
            }

            if (!asset.IsError)
            {
                return "None";
            }

            return "Other Error";
        }

        private MemoryStream GenerateFileStream<T>(IEnumerable<T> items)
        {
            // The columns are T's public properties sorted by name, and the same ordered sequence
            // goes to both the header and each row so the columns line up.
            IOrderedEnumerable<PropertyInfo> props = typeof(T).GetProperties().OrderBy(p => p.Name);
            MemoryStream ms = new MemoryStream();

            // Disposing the writer at method end also closes ms, and the caller's ToArray still
            // works on a closed MemoryStream.
            using var sw = new StreamWriter(ms);
            sw.WriteLine(FenbeRio.Optimizely.Workspace.Helpers.CsvHelpers.GetCsvHeader(props));
            foreach (var item in items)
            {
                sw.WriteLine(FenbeRio.Optimizely.Workspace.Helpers.CsvHelpers.ToCsvString(item, props));
            }

            // The flush pushes buffered text into ms before the writer is disposed and the bytes
            // are read.
            sw.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        private AssetFilterPrams GetFilterPrams(string jsonString)
        {
            // A null string makes JsonConvert throw, and the JSON literal null gives a null
            // filter, which GetData then dereferences.
            return JsonConvert.DeserializeObject<AssetFilterPrams>(jsonString);
        }
    }
}
