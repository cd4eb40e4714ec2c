/*
 * Serves one page of a sorted table listing the content items behind a translation project's
 * assets for a single target language. Get loads the project from id and walks its
 * TranslationProjectAsset children whose TargetLanguage or EPiServerTargetLanguage equals
 * language. Each asset expands into its ItemRef plus the links in SuccessSendContents, and every
 * reference that loads becomes one row. A row holds the item's type, name, absolute link and a
 * slash-joined ancestor path from FindLocation. Get and FindLocation share a per-request
 * dictionary of loaded content, so each ancestor is fetched at most once. All rows are built in
 * memory, then sorted, skipped and taken for the requested page.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using EPiServer;
using EPiServer.ServiceLocation;
using System;
using System.Linq;

namespace Garveno.Translate
{
    [RestStore("projectassetliststore")]
    [CamelFilter]
    public class ProjectAssetListStore : RestControllerBase
    {
        /// <summary>
        /// Resolved from the service locator when the store is created; Get resolves a second
        /// repository instance, and that instance is the one passed to ContentReferenceHelper and
        /// FindLocation.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
        private static readonly ILogger<ProjectAssetListStore> _logger;

        /// <summary>
        /// id is the project's content reference as a string, language picks the assets, start and
        /// length page the rows, ordercolumn and orderby sort them, and draw is echoed back as an
        /// integer.
        /// </summary>
        public JsonResult Get(string id, string language, string draw, string start, string length, string ordercolumn, string orderby)
        {

            var responseModel = new ProjectAssetListModel();
            responseModel.data = new List<ProjectAssetModel>();
            var newData = new List<ProjectAssetModel>();
            var referenceId = new ContentReference(id);
            var translationProject = _contentRepository.Get<TranslationProject>(referenceId);
            // Takes the first Workspace directly under the root page; it can be null and is passed
            // as it is to the link helper for every row.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            // Keyed by content ID, this cache is filled with each row's own item and with every
            // ancestor FindLocation loads, so later rows sharing a parent reuse it.
            var dict = new Dictionary<int, IContent>();
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // An asset is kept when either of its two language fields equals the request, so a
            // request can use either form of the language name.
            var allAssets = localContentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink)
                .Where(c => (c.EPiServerTargetLanguage == language) || c.TargetLanguage == language);
            // With no matching assets the response goes back before paging, so recordsTotal,
            // recordsFiltered and draw keep the model's defaults rather than the values set at the
            // end.
            if (allAssets != null && !allAssets.Any())
            {
                return Json(responseModel);
            }

            int recordsTotal = 0;
            try
            {
                foreach (var asset in allAssets)
                {


                    // The asset's own item reference comes first, and only when it is not empty.
                    var assetPages = (ContentReference.IsNullOrEmpty(asset.ItemRef)
                        ? new List<ContentReference>()
                        : new List<ContentReference> { asset.ItemRef });
                    // The null-conditional chain yields null when SuccessSendContents is missing,
                    // and GetValueOrDefault turns that into false.
                    if ((asset.SuccessSendContents?.Items.Any()).GetValueOrDefault())
                    {

                        // Sent contents with an empty link, or with the same ID as ItemRef, are
                        // left out so the main item is not listed twice; repeats among the sent
                        // contents themselves stay in.
                        assetPages.AddRange(asset.SuccessSendContents.Items
                            .Where(a => !ContentReference.IsNullOrEmpty(a.ContentLink) && a.ContentLink.ID != asset.ItemRef?.ID)
                            .Select(a => a.ContentLink).ToList());
                    }
                    // recordsTotal counts only the references that TryGet loads, so it matches
                    // the rows actually listed and paged.
                    foreach (var contentRef in assetPages)
                    {
                        // A reference that does not load produces no row and is not counted.
                        if (_contentRepository.TryGet(contentRef, out IContent content))
                        {
                            // Status, AssetID and AssetUrl come from the asset, so every row
                            // expanded from one asset shares them; AssetUrl is the edit URL of the
                            // asset, not of the listed item.
                            var assetModel = new ProjectAssetModel()
                            {
                                Status = asset.AssetStatus,
                                AssetID = asset.AssetID,
                                AssetUrl = EPiServer.Editor.PageEditing.GetEditUrl(asset.ContentLink)
                            };


                            if (content != null)
                            {
                                assetModel.Id = content.ContentLink.ID.ToString();
                                assetModel.ProjectId = translationProject.ContentLink.ID.ToString();
                                // Pages are typed Page, blocks Block, and any other content falls
                                // through to GetaCategory; all three branches fill the same
                                // fields.
                                if (content is PageData pageData)
                                {
                                    assetModel.Type = ProjectLanguage.Page;
                                    assetModel.Name = pageData.Name;
                                    // The link is built for the asset's EPiServerTargetLanguage,
                                    // not for the language string the request sent.
                                    assetModel.Link = ContentReferenceHelper.GetAbsoluteContentLink(localContentRepository, workspace, pageData.ContentGuid, asset.EPiServerTargetLanguage);
                                    if (!dict.ContainsKey(pageData.ContentLink.ID))
                                    {
                                        dict.Add(pageData.ContentLink.ID, pageData);
                                    }

                                    if (!ContentReference.IsNullOrEmpty(pageData.ParentLink))
                                    {
                                        // Location describes the parent chain only, so the item's
                                        // own name never appears in it.
                                        assetModel.Location = FindLocation(localContentRepository, dict, pageData.ParentLink.ID);
                                    }

                                }
                                else if (content is BlockData)
                                {
                                    var blockData = content as IContent;
                                    assetModel.Type = ProjectLanguage.Block;
                                    assetModel.Name = blockData.Name;
                                    assetModel.Link = ContentReferenceHelper.GetAbsoluteContentLink(localContentRepository, workspace, blockData.ContentGuid, asset.EPiServerTargetLanguage);
                                    if (!dict.ContainsKey(blockData.ContentLink.ID))
                                    {
                                        dict.Add(blockData.ContentLink.ID, blockData);
                                    }

                                    if (!ContentReference.IsNullOrEmpty(blockData.ParentLink))
                                    {
                                        assetModel.Location = FindLocation(localContentRepository, dict, blockData.ParentLink.ID);
                                    }
                                }
                                else
                                {
                                    // Any content that is neither PageData nor BlockData lands
                                    // here.
                                    assetModel.Type = ProjectLanguage.GetaCategory;
                                    assetModel.Name = content.Name;
                                    assetModel.Link = ContentReferenceHelper.GetAbsoluteContentLink(localContentRepository, workspace, content.ContentGuid, asset.EPiServerTargetLanguage);
                                    if (!dict.ContainsKey(content.ContentLink.ID))
                                    {
                                        dict.Add(content.ContentLink.ID, content);
                                    }

                                    if (!ContentReference.IsNullOrEmpty(content.ParentLink))
                                    {
                                        assetModel.Location = FindLocation(localContentRepository, dict, content.ParentLink.ID);
                                    }

                                }
                            }

                            newData.Add(assetModel);
                            recordsTotal++;
                        }

                    }
                }

                // A missing start means 0 and a missing length means 10; a non-numeric value makes
                // Convert.ToInt32 throw, the catch below logs it, and data stays empty while
                // recordsTotal keeps the count.
                int iStart = string.IsNullOrEmpty(start) ? 0 : Convert.ToInt32(start);
                int iPageSize = string.IsNullOrEmpty(length) ? 10 : Convert.ToInt32(length);
                // Only an orderby of exactly "asc" sorts ascending; null or any other value sorts
                // descending.
                var sortColumns = new SortColumn() { ColumnName = ordercolumn, SortDescending = orderby != "asc" };
                // Skip takes iStart as a count of rows to pass over, so the default of 0 starts
                // at the first row when no start is sent; start=20, length=10 returns rows 21 to
                // 30.
                var results = newData.AsQueryable().OrderBy(sortColumns).Skip(iStart).Take(iPageSize);
                responseModel.data.AddRange(results);
            }
            catch (Exception e)
            {
                MicrosoftLogger.LogErrorLion(_logger, e, new[] { "projectassetliststore" });
            }

            responseModel.recordsTotal = recordsTotal;
            // No search filter is applied, so the filtered count equals the total.
            responseModel.recordsFiltered = responseModel.recordsTotal;
            responseModel.draw = string.IsNullOrEmpty(draw) ? 1 : Convert.ToInt32(draw);
            return Json(responseModel);
        }

        /// <summary>
        /// Builds a path for content id by recursing up through ParentLink and joining names with
        /// "/", topmost first. "Root" becomes empty and "Content Assets" becomes "For this page".
        /// For About under Start under a parentless Root, Root gives "", Start gives "/Start", and
        /// About gives "/Start/About". Every node loaded along the way is added to dict.
        /// </summary>
        public string FindLocation(IContentRepository contentRepository, Dictionary<int, IContent> dict, int id)
        {
            var location = string.Empty;
            IContent parent;
            if (!dict.ContainsKey(id))
            {
                var referenceId = new ContentReference(id);
                // Only IDs not yet in the cache reach the repository.
                parent = contentRepository.Get<IContent>(referenceId);
                if (parent != null)
                {
                    dict.Add(parent.ContentLink.ID, parent);
                }
            }
            else
            {
                parent = dict[id];
            }
            if (parent != null)
            {
                var parentName = parent.Name == "Root" ? string.Empty :
                    parent.Name == "Content Assets" ? "For this page" :
                    parent.Name;
                // Recursion ends at the first ancestor whose ParentLink is empty, so the depth
                // equals the number of ancestors.
                if (!ContentReference.IsNullOrEmpty(parent.ParentLink))
                {
                    location = FindLocation(contentRepository, dict, parent.ParentLink.ID) + "/" + parentName;
                }
                else
                {
                    location = parentName;
                }
            }
            return location;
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
