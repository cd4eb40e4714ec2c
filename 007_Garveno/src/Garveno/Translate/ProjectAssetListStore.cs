/*
 * Serves a paged, sorted grid of the content items behind one translation project's assets for a
 * single language, and builds a slash-separated folder path for each item. Get loads the project
 * and keeps the assets whose target language matches. It expands each asset into its main item
 * plus the other contents it successfully sent, and turns every item that still resolves into a
 * row typed as page, block or other content. FindLocation walks parent links recursively and
 * shares a dictionary with Get, so each ancestor is loaded once per request. Paging arguments
 * arrive as strings and fall back to defaults when empty; the other verbs return null.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Helpers;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ProjectLanguage = FenbeRio.EPiServer.Constants.ProjectLanguage;

namespace Garveno.Translate
{
    [RestStore("projectassetliststore")]
    public class ProjectAssetListStore : RestControllerBase
    {
        /// <summary>
        /// Resolved from the service locator when the store is constructed and used for the
        /// project, asset and item lookups. Get also resolves a second repository for some link
        /// building and all location lookups.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        /// <summary>
        /// id is the project's content id and language the target language. draw, start and length
        /// are the grid's request counter, first row and page size, and ordercolumn with orderby
        /// pick the sort.
        /// </summary>
        public JsonResult Get(string id, string language, string draw, string start, string length, string ordercolumn, string orderby)
        {
            var projectList = new ProjectAssetListModel { data = new List<ProjectAssetModel>() };

            var localModelList = new List<ProjectAssetModel>() { };
            var contentReference = new ContentReference(id);
            var translationProject = _contentRepository.Get<TranslationProject>(contentReference);

            // First Workspace under the root page, or null if there is none. It is passed to the
            // link helper for building absolute item links.
            var mainPage = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            // Caches every loaded item and ancestor by content id for this request, so parents
            // shared by several rows are fetched only once in FindLocation.
            var parentContentDictionary = new Dictionary<int, IContent>();
            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink)
                                  .Where(c =>
                                                {
                                                    // An asset matches when either its EPiServer
                                                    // language or its own target language equals the
                                                    // requested language exactly.
                                                    return (c.EPiServerTargetLanguage == language || c.TargetLanguage == language);
                                                });
            if (assets != null
                && (!assets.Any()))
            {
                // With no matching assets, the empty list is returned before draw and the record
                // counts are set, so those keep their defaults.
                return new JsonResult() { Data = projectList, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }

            var count = 0;
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            try
            {
                foreach (var asset in assets)
                {
                    //Add Target Content to grid
                    var pageReferences = !ContentReference.IsNullOrEmpty(asset.ItemRef)
                        ? new List<ContentReference>()
                        {
                             asset.ItemRef
                        }
                        : new List<ContentReference>();

                    #region Get References
                    var referenceProjetAssets = new List<ContentReference>() { };
                    if (!(asset.SuccessSendContents == null)
                        && asset.SuccessSendContents.Items.Any())
                    {
                        // Adds every successfully sent content except empty links and the main
                        // item itself. Example: ItemRef 42 with sent items 42, 57 and an empty
                        // link gives references 42 then 57. Duplicates among the sent items are
                        // kept, so one content can produce two rows.
                        referenceProjetAssets = asset.SuccessSendContents.Items
                             .Where(a =>
                                    !ContentReference.IsNullOrEmpty(a.ContentLink)
                                    && a.ContentLink.ID != asset.ItemRef?.ID)
                                .Select(a => a.ContentLink)
                                .ToList();
                        pageReferences.AddRange(referenceProjetAssets);
                    }
                    #endregion

                    foreach (var pageReference in pageReferences)
                    {
                        // References that no longer resolve are skipped and not counted.
                        if (_contentRepository.TryGet<IContent>(pageReference, out IContent content))
                        {
                            // Status, asset id and edit URL come from the asset, not the item, so
                            // every row expanded from one asset shares them.
                            var projectAsset = new ProjectAssetModel()
                            {
                                Status = asset.AssetStatus,
                                AssetID = asset.AssetID,
                                AssetUrl = PageEditing.GetEditUrl(asset.ContentLink)
                            };
                            if (!(content == null))
                            {
                                projectAsset.Id = content.ContentLink.ID.ToString();
                                projectAsset.ProjectId = translationProject.ContentLink.ID.ToString();

                                if (content is PageData pageData)
                                {
                                    projectAsset.Type = ProjectLanguage.Page;
                                    projectAsset.Name = pageData.Name;
                                    // The link uses the asset's EPiServer language, not the
                                    // requested one, which may have matched through TargetLanguage
                                    // instead.
                                    projectAsset.Link = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, mainPage, pageData.ContentGuid, asset.EPiServerTargetLanguage);
                                    if (!parentContentDictionary.ContainsKey(pageData.ContentLink.ID))
                                    {
                                        parentContentDictionary.Add(pageData.ContentLink.ID, pageData);
                                    }
                                    if (!ContentReference.IsNullOrEmpty(pageData.ParentLink))
                                    {
                                        projectAsset.Location = FindLocation(contentRepository, parentContentDictionary, pageData.ParentLink.ID);
                                    }
                                }
                                else if (content is BlockData)
                                {
                                    var blockData = content as IContent;
                                    projectAsset.Type = ProjectLanguage.Block;
                                    projectAsset.Name = blockData?.Name ?? string.Empty;
                                    projectAsset.Link = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, mainPage, blockData.ContentGuid, asset.EPiServerTargetLanguage);

                                    if (!parentContentDictionary.ContainsKey(blockData.ContentLink.ID))
                                    {
                                        parentContentDictionary.Add(blockData.ContentLink.ID, blockData);
                                    }
                                    if (!ContentReference.IsNullOrEmpty(blockData.ParentLink))
                                    {
                                        projectAsset.Location = FindLocation(contentRepository, parentContentDictionary, blockData.ParentLink.ID);
                                    }
                                }
                                else
                                {
                                    // Anything that is neither page nor block gets the
                                    // GetaCategory type.
                                    projectAsset.Type = ProjectLanguage.GetaCategory;
                                    projectAsset.Name = content.Name;
                                    projectAsset.Link = ContentReferenceHelper.GetAbsoluteContentLink(contentRepository, mainPage, content.ContentGuid, asset.EPiServerTargetLanguage);
                                    if (!parentContentDictionary.ContainsKey(content.ContentLink.ID))
                                    {
                                        parentContentDictionary.Add(content.ContentLink.ID, content);
                                    }
                                    if (!ContentReference.IsNullOrEmpty(content.ParentLink))
                                    {
                                        projectAsset.Location = FindLocation(contentRepository, parentContentDictionary, content.ParentLink.ID);
                                    }
                                }
                            }
                            localModelList.Add(projectAsset);
                            // count tallies rows, not assets, and becomes recordsTotal. If an
                            // exception stops the loop, it holds the rows counted so far.
                            count++;
                        }
                    }
                }

                // Empty start and length fall back to 0 and 10. Non-numeric text throws
                // FormatException, which the catch below logs, leaving data empty while count is
                // still reported.
                var startRow = string.IsNullOrEmpty(start) ? 0 : Convert.ToInt32(start);
                var take = string.IsNullOrEmpty(length) ? 10 : Convert.ToInt32(length);

                // Sorting covers the whole list before paging and is descending unless orderby is
                // exactly asc, so a missing orderby sorts descending. Example: start 20 with
                // length 10 returns sorted rows 21 to 30.
                var datas = localModelList
                                    .AsQueryable()
                                    .OrderBy(new SortColumn() { ColumnName = ordercolumn, SortDescending = orderby != "asc" })
                                    .Skip(startRow)
                                    .Take(take);

                projectList.data.AddRange(datas);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("projectassetliststore", ex);
            }
            projectList.recordsTotal = count;
            // No search filter is applied, so the filtered count equals the total.
            projectList.recordsFiltered = projectList.recordsTotal;
            // draw is parsed outside the try, so a non-numeric value escapes as an exception; an
            // empty value defaults to 1.
            projectList.draw = string.IsNullOrEmpty(draw) ? 1 : Convert.ToInt32(draw);
            // MaxJsonLength is raised to int.MaxValue so large row lists are not rejected by the
            // serializer's default length limit.
            return new JsonResult() { Data = projectList, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        /// <summary>
        /// Find location of the given page
        /// </summary>
        /// <param name="contentRepository"></param>
        /// <param name="dict"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string FindLocation(IContentRepository contentRepository, Dictionary<int, IContent> dict, int id)
        {
            // Builds the path root-first by recursing to the parent before appending this item's
            // name. Example: News (9) under Start (5) under Root (1), where Root has no parent
            // link. FindLocation(9) is FindLocation(5) + "/News", which is "" + "/Start" +
            // "/News", giving "/Start/News". An id whose lookup returns null adds an empty
            // segment.
            var location = string.Empty;
            IContent parentContent = null;
            if (!dict.ContainsKey(id))
            {
                var contentReference = new ContentReference(id);
                parentContent = contentRepository.Get<IContent>(contentReference);
                if (parentContent != null)
                {
                    // Stored under the loaded item's own id, which is the key later ContainsKey
                    // checks use.
                    dict.Add(parentContent.ContentLink.ID, parentContent);
                }
            }
            else
            {
                parentContent = dict[id];
            }

            if (parentContent != null)
            {
                // Root contributes an empty name, so paths begin with a slash, and the Content
                // Assets folder is shown as For this page. Both names are compared exactly.
                var currentName = parentContent.Name == "Root" ? string.Empty : (parentContent.Name == "Content Assets" ? "For this page" : parentContent.Name);
                if (!ContentReference.IsNullOrEmpty(parentContent.ParentLink))
                {
                    location = FindLocation(contentRepository, dict, parentContent.ParentLink.ID) + "/" + currentName;
                }
                else
                {
                    location = currentName;
                }
            }
            return location;
        }

        /// <summary>
        /// This store only reads, so Post, Put and Delete all return null.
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

    /// <summary>
    /// Tree item shape carrying selection flags, missing and translated languages, and referenced
    /// block and page ids. It is plain data with no behavior.
    /// </summary>
    public class TreeNode
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public bool HasChildren { get; set; }

        public bool Selected { get; set; }

        public bool Selectable { get; set; }

        public string[] MissingLanguages { get; set; }

        public string[] TranslatedLanguages { get; set; }

        public string[] ReferencedBlocks { get; set; }

        public int[] ReferencedPages { get; set; }
    }
}
