/*
 * Serves translation-project assets as error-log rows to a REST client. Get builds the full list
 * from a default filter, with log text cut short, and returns it as JSON with both record counts
 * set to the row count. Post reads filter settings from its JSON argument, builds the list with
 * full log text, writes it as CSV and returns the bytes Base64-encoded in ResultModel.Result.
 * GetData does the work for both: it walks the first Workspace under the root page, then its
 * TranslationProject children, then each project's TranslationProjectAsset children, and resolves
 * the content behind each asset to set its type and location.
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
using Newtonsoft.Json;
using System.Web.Mvc;
using System.IO;
using System.Reflection;

namespace Garveno.Translate
{
    [RestStore("translationprojectasseterrorlogsliststore")]
    public class TranslationProjectAssetErrorLogsListStore : RestControllerBase
    {
        private const string FormatDate = "dd/MM/yyyy HH:mm";
        /// <summary>
        /// Resolved once per store instance from the service locator; GetData reads through this
        /// field for projects, assets and content.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        public JsonResult Get(string start, string length, string orderColumn, string orderBy, string search)
        {
            // The data list exists from the start, so an empty result still serializes data as an
            // empty list.
            var recordData = new ProjectAssetErrorLogsListModel() { data = new List<ProjectAssetErrorLogsModel>() };
            try
            {
                // Passing true makes GetData cut each error text to 250 characters plus "...",
                // which keeps the grid payload small.
                var projectAssetErrorLogsItems = GetData(true, new AssetFilterPrams());
                recordData.recordsTotal = projectAssetErrorLogsItems.Count();
                // Both counts are the same because the whole list is returned in one response.
                recordData.recordsFiltered = recordData.recordsTotal;
                recordData.data.AddRange(projectAssetErrorLogsItems);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("translationprojectasseterrorlogsliststore", ex);
                // The exception is logged and rethrown, so the caller gets a failed request rather
                // than an empty grid.
                throw;
            }

            // AllowGet is required for MVC to return JSON to a GET request, and the raised
            // MaxJsonLength keeps a long list from hitting the serializer's default size limit.
            return new JsonResult()
            {
                Data = recordData,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
        }

        public RestResult Post(string entity)
        {
            var result = new ResultModel { Result = "Post" };
            // Deserialization runs outside the try block, so malformed filter JSON throws out of
            // Post instead of coming back as an error result.
            var assetFilterPrams = GetFilterPrams(entity);
            try
            {
                // Passing false keeps the full log text for the export; ToArray still works on the
                // MemoryStream after GenerateFileStream's using blocks have closed it.
                var fileBytes = GenerateFileStream(GetData(false, assetFilterPrams))?.ToArray();
                // When no bytes come back, Result keeps its initial value "Post".
                if (fileBytes != null)
                {
                    var fileToSave = Convert.ToBase64String(fileBytes);
                    result.Result = fileToSave;
                }

                result.Error = false;
                result.ErrorMessage = "Success";
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("translationprojectasseterrorlogsliststore", ex);
                // The client detects failure through Error and ErrorMessage; no exception leaves
                // this method.
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }

            return Rest(result);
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
        /// Builds one ProjectAssetErrorLogsModel per asset that passes the filters, in project
        /// order and then asset order within each project, and returns an empty list when there is
        /// no workspace.
        /// </summary>
        private List<ProjectAssetErrorLogsModel> GetData(bool isTrimErrorLogsContent, AssetFilterPrams assetFilterPrams)
        {
            var projectAssetErrorLogsItems = new List<ProjectAssetErrorLogsModel>();
            // Collects every resolved content item by ID across all projects in this call and is
            // handed to ConnectorHelper.FindLocation each time, so later assets see items added by
            // earlier ones.
            var contents = new Dictionary<int, IContent>();

            // get all projects
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return projectAssetErrorLogsItems;
            }

            var projects = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);

            if (!string.IsNullOrEmpty(assetFilterPrams.ProjectName))
            {
                // Lower-case substring match, so a filter of "spring" matches a project named
                // "Spring Launch".
                var projectNameFilterLowered = CommonHelper.GetTrimmedOrEmptyString(assetFilterPrams.ProjectName).ToLower();
                projects = projects.Where(p => p.Name.ToLower().Contains(projectNameFilterLowered));
            }

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Type categoryType = null;
            try
            {
                // Finds the loaded Geta.EpiCategories assembly by name; if it is absent or the
                // type lookup fails, categoryType stays null and no asset is classed as
                // GetaCategory.
                var assemblyName = AppDomain.CurrentDomain.GetAssemblies()?.FirstOrDefault(s => s.GetName().Name == "Geta.EpiCategories")?.GetName()?.FullName;
                categoryType = Type.GetType($"Geta.EpiCategories.CategoryData, {assemblyName}");
            }
            catch
            {
                // Ignore
            }

            foreach (var project in projects)
            {
                var assets = _contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink);

                if (!string.IsNullOrEmpty(assetFilterPrams.FromCreatedDate))
                {
                    // Convert.ToDateTime parses with the current culture and throws on text it
                    // cannot read; both bounds are inclusive.
                    var fromDate = Convert.ToDateTime(assetFilterPrams.FromCreatedDate);
                    assets = assets.Where(a => a.Created >= fromDate);
                }
                if (!string.IsNullOrEmpty(assetFilterPrams.ToCreatedDate))
                {
                    var toDate = Convert.ToDateTime(assetFilterPrams.ToCreatedDate);
                    assets = assets.Where(a => a.Created <= toDate);
                }

                // Only a true HasError narrows the list, to assets with non-empty log text; false
                // and null both leave it unfiltered.
                if (assetFilterPrams.HasError.HasValue)
                {
                    if (assetFilterPrams.HasError.Value)
                    {
                        assets = assets.Where(a => !string.IsNullOrEmpty(a.Log));
                    }
                }

                if (!string.IsNullOrEmpty(assetFilterPrams.Status))
                {
                    // Case-sensitive substring test against the status description, so a partial
                    // word also matches.
                    assets = assets.Where(s => s.AssetStatus.GetEnumDescription().Contains(assetFilterPrams.Status));
                }

                foreach (var asset in assets)
                {
                    // The asset itself is the fallback; the item behind ItemRef takes priority,
                    // then the single successfully sent content when there is exactly one.
                    var data = (IContentData)asset;
                    if (!ContentReference.IsNullOrEmpty(asset.ItemRef))
                    {
                        data = _contentRepository.Get<IContentData>(asset.ItemRef);
                    }
                    else if (asset.SuccessSendContents != null
                        && asset.SuccessSendContents.Items.Count == 1
                        && !ContentReference.IsNullOrEmpty(asset.SuccessSendContents.Items.FirstOrDefault().ContentLink))
                    {
                        data = _contentRepository.Get<IContentData>(asset.SuccessSendContents.Items.FirstOrDefault().ContentLink);
                    }

                    // With trimming on, a 300-character log becomes its first 250 characters plus
                    // "..."; a null log stays null.
                    var assetLog = CommonHelper.GetLatestAssetLog(asset.Log);
                    var assetModel = new ProjectAssetErrorLogsModel
                    {
                        ProjectId = project.Pages.ToString(),
                        ProjectName = project.Name,
                        AssetID = asset.AssetID,
                        Name = asset.RequestId,
                        ErrorDetails = isTrimErrorLogsContent ? (assetLog?.Length > 250 ? assetLog.Substring(0, 250) + "..." : assetLog) : assetLog,
                        CreateDate = asset.Created,
                        Created = new TypeDateTime { Timestamp = asset.Created.ToUnixTimestamp(), Display = asset.Created.ToUniversalTime().ToString() },
                        Status = asset.AssetStatus.GetEnumDescription(),
                        Link = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspace, asset.ContentGuid, asset.EPiServerTargetLanguage),
                        ErrorType = GetErrorType(asset),
                        Language = asset.EPiServerTargetLanguage,
                        Delivery = string.IsNullOrEmpty(asset.DownloadedXML) ? "No" : "Yes"
                    };

                    // Data that is neither PageData, BlockData nor IContent leaves Type and
                    // Location unset.
                    switch (data)
                    {
                        case PageData page:
                            assetModel.Type = ProjectLanguage.Page;
                            // RequestId stays as the name; the content name is used only when
                            // RequestId is null.
                            assetModel.Name = assetModel.Name ?? (data as IContent).Name;

                            if (!contents.ContainsKey(page.ContentLink.ID))
                            {
                                contents.Add(page.ContentLink.ID, page);
                            }

                            if (!ContentReference.IsNullOrEmpty(page.ParentLink))
                            {
                                assetModel.Location = ConnectorHelper.FindLocation(contentRepository, contents, page.ParentLink.ID);
                            }

                            break;
                        case BlockData blockData:
                            var block = data as IContent;
                            assetModel.Type = ProjectLanguage.Block;
                            assetModel.Name = assetModel.Name ?? block.Name;

                            if (!contents.ContainsKey(block.ContentLink.ID))
                            {
                                contents.Add(block.ContentLink.ID, block);
                            }

                            if (!ContentReference.IsNullOrEmpty(block.ParentLink))
                            {
                                assetModel.Location = ConnectorHelper.FindLocation(contentRepository, contents, block.ParentLink.ID);
                            }

                            break;
                        case IContent content:
                            assetModel.Type = ProjectLanguage.GroupContents;
                            assetModel.Name = assetModel.Name ?? asset.RequestId;

                            // Geta category content is caught here because it is not page or block
                            // data, and it overrides the GroupContents type.
                            if (categoryType != null &&
                                data.GetType().IsSubclassOf(categoryType))
                            {
                                assetModel.Type = ProjectLanguage.GetaCategory;
                                assetModel.Name = assetModel.Name ?? asset.RequestId ?? content.Name;
                            }

                            if (!contents.ContainsKey(content.ContentLink.ID))
                            {
                                contents.Add(content.ContentLink.ID, content);
                            }

                            if (!ContentReference.IsNullOrEmpty(content.ParentLink))
                            {
                                assetModel.Location = ConnectorHelper.FindLocation(contentRepository, contents, content.ParentLink.ID);
                            }
                            break;
                    }

                    projectAssetErrorLogsItems.Add(assetModel);
                }
            }

            return projectAssetErrorLogsItems;
        }

        /// <summary>
        /// "Yes" matches assets that have downloaded XML and "No" matches those without; any other
        /// value gives false.
        /// </summary>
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

        /// <summary>
        /// Returns true when status is empty or equals the label GetErrorType would give the asset;
        /// for example, an erroring ReadyForImport asset matches only "Importing Error", and any
        /// non-erroring asset matches only "None".
        /// </summary>
        private static bool IsSameErrorType(string status, TranslationProjectAsset asset)
        {
            if (string.IsNullOrEmpty(status))
            {
                return true;
            }
            // Sending Error
            if (asset.AssetStatus == AssetEnum.CatalogContentCopied
                && asset.IsError
                && status == "Sending Error")
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.InTranslation
                && asset.IsError
                && status == "Translation Error")
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.ReadyForImport
                && asset.IsError
                && status == "Importing Error")
            {
                return true;
            }

            if (asset.AssetStatus == AssetEnum.Imported
                && asset.IsError
                && status == "Publishing Error")
            {
                return true;
            }

            if (!asset.IsError
                && status == "None")
            {
                return true;
            }

            if (asset.IsError
                && status == "Other Error"
                && asset.AssetStatus != AssetEnum.Imported
                && asset.AssetStatus != AssetEnum.ReadyForImport
                && asset.AssetStatus != AssetEnum.InTranslation
                && asset.AssetStatus != AssetEnum.CatalogContentCopied)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a failing asset to a label from its stage (an erroring InTranslation asset gives
        /// "Translation Error"); a non-erroring asset gives "None" whatever its status, and an
        /// erroring one in any other status gives "Other Error".
        /// </summary>
        private static string GetErrorType(TranslationProjectAsset asset)
        {
            if (asset.AssetStatus == AssetEnum.CatalogContentCopied
                && asset.IsError)
            {
                return "Sending Error";
            }

            if (asset.AssetStatus == AssetEnum.InTranslation
                && asset.IsError)
            {
                return "Translation Error";
            }

            if (asset.AssetStatus == AssetEnum.ReadyForImport
                && asset.IsError)
            {
                return "Importing Error";
            }

            if (asset.AssetStatus == AssetEnum.Imported
                && asset.IsError)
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
            // Sorting by name gives one fixed column order, shared by the header and every row.
            var properties = typeof(T).GetProperties().OrderBy(p => p.Name);
            using (var memoryStream = new MemoryStream())
            {
                using (var sw = new StreamWriter(memoryStream))
                {
                    sw.WriteLine(properties.GetCsvHeader());
                    foreach (var item in items)
                    {
                        sw.WriteLine(item.ToCsvString(properties));
                    }

                    // Flushing pushes the writer's buffered text into memoryStream before the
                    // writer is disposed.
                    sw.Flush();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                }
                return memoryStream;
            }
        }

        private AssetFilterPrams GetFilterPrams(string jsonString)
        {
            return JsonConvert.DeserializeObject<AssetFilterPrams>(jsonString);
        }
    }
}
