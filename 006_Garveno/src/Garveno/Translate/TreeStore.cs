/*
 * Serves the "translationprojecttreestore" REST endpoint, which builds tree nodes for a
 * translation project. Each request loads the TranslationProject by ID, reads its SourceLanguage
 * with "en" as the fallback, and fetches children through IContentRepository. Each child is mapped
 * to its latest version in that language before it becomes a TreeNode. Get loads one level under a
 * node or under the site root. Post returns a node with its descendants, or forwards to
 * GetPageNodes, which returns pages and categories related to a set of IDs.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.Workspace.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Translate
{
    [RestStore("translationprojecttreestore")]
    [CamelFilter]
    public class TreeStore : RestControllerBase
    {
        /// <summary>
        /// Expects id in the form "entity;projectId". For example, "-1;42" lists the top-level
        /// pages for project 42, and "17;42" lists the children of content 17. An empty id returns
        /// an empty ResultModel without touching the repository.
        /// </summary>
        public RestResult Get(string id)
        {
            var result = new ResultModel();
            if (string.IsNullOrEmpty(id))
            {
                return Rest(result);
            }
            var ids = id.Split(';');
            var entity = ids[0];
            var projectId = ids[1];

            string[] availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();

            var contentRepo = ServiceLocator.Current.GetInstance<IContentRepository>();
            var translationProject = contentRepo.Get<TranslationProject>(new ContentReference(projectId));
            var languageSelector = new LanguageSelector(translationProject.SourceLanguage ?? "en");
            var workspaceRoot = contentRepo.GetChildren<Workspace>(ContentReference.RootPage)
                .FirstOrDefault();

            var items = new List<IContent>();

            if (translationProject.Content != null)
            {
                // Content area items that can't be loaded in the source language are skipped by
                // TryGet, so they don't fail the request. The list built here is handed to every
                // TreeNode call below.
                foreach (var contentAreaItem in translationProject.Content.Items)
                {
                    if (contentRepo.TryGet(contentAreaItem.ContentLink, languageSelector, out IContent contentResult))
                    {
                        items.Add(contentResult);
                    }
                }
            }

            IEnumerable<IContent> items2 = items.AsEnumerable();

            List<ContentData> pageChildren = null;

            // For the "-1" marker only PageData children of the root are kept, and the waste
            // basket is excluded by its ID. Children of any other parent are kept whatever their
            // type.
            if (entity == "-1")
            {
                //Get root page node
                pageChildren = contentRepo.GetChildren<IContent>(ContentReference.RootPage, languageSelector)
                    .Where(c => !c.IsDeleted && (c is PageData && c.ContentLink.ID != ContentReference.WasteBasket.ID))
                    .Select(c => c.GetContentDataLastVersion<ContentData>(translationProject.SourceLanguage)).ToList();
            }
            else
            {
                var pageReference = ContentReferenceHelper.GetContentReference(entity);
                pageChildren = contentRepo.GetChildren<IContent>(pageReference, languageSelector)
                    .Select(c => c.GetContentDataLastVersion<ContentData>(translationProject.SourceLanguage)).ToList();
            }

            // The response carries the incoming id unchanged. When there are no children it goes
            // back with no Result.
            var newRootModel = new ResultModel()
            {
                Id = id
            };

            if (pageChildren == null || pageChildren.Count == 0)
            {
                return Rest(newRootModel);
            }

            var rootNodes = new List<TreeNode>();

            foreach (var rootNode in pageChildren)
            {
                // Entries are null where GetContentDataLastVersion yields nothing. Deleted content
                // is also dropped here, because the non-root branch doesn't filter it out.
                if (rootNode != null && !((IContent)rootNode).IsDeleted)
                {
                    rootNodes.Add(rootNode.TreeNode(contentRepo, items2, languageSelector, availableLanguages));
                }
            }
            newRootModel.Result = rootNodes;
            return Rest(newRootModel);
        }

        /// <summary>
        /// Takes a ';'-separated list of content IDs and returns TreeNodes for the pages related to
        /// them, as found by TreeStoreHelper.GetRelatedPages. If either argument is blank, a null
        /// Result is returned.
        /// </summary>
        public RestResult GetPageNodes( string ids, string projectId)
        {
            if (string.IsNullOrWhiteSpace(ids) || string.IsNullOrWhiteSpace(projectId))
            {
                return Rest(new ResultModel { Result = null});
            }

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var translationProject = contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            LanguageSelector languageSelector = translationProject?.SourceLanguage != null ? new LanguageSelector(translationProject.SourceLanguage ?? "en") : new LanguageSelector("en");
            string[] availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();

            // IDs containing the letter c are dropped, so only the remaining references feed the
            // related-page search.
            var contentReferencs = ids.Split(';').Where(x => !x.Contains("c")).ToArray();

            Type getaType = null;
            try
            {
                // Finds the loaded Geta.Optimizely.Categories assembly and builds an
                // assembly-qualified type name from it. Any exception is swallowed, and getaType
                // then stays null, which turns off the category branch of the filter below.
                string version = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.GetName().Name == "Geta.Optimizely.Categories")?.GetName()?.FullName;
                getaType = Type.GetType("Geta.Optimizely.Categories.CategoryData, " + version);
            }
            catch
            {
            }

            // The helper returns ID strings. Each one becomes a ContentReference, and duplicates
            // are removed.
            var relatedContentsReferences = TreeStoreHelper.GetRelatedPages(contentReferencs, languageSelector, contentRepository, new List<string>(), getaType).Select(id => new ContentReference(id)).ToList().Distinct();

            var nodes = new List<TreeNode>();

            // Distinct yields a lazy sequence, not an array, so the cast gives null and ToArray
            // enumerates the references once.
            var deferenceArray = (relatedContentsReferences as ContentReference[]) ?? relatedContentsReferences.ToArray();
            if (deferenceArray.Any())
            {
                // Keeps pages, plus subclasses of the category type when that type was found. The
                // waste basket, the root page and empty links are excluded. Each remaining item is
                // replaced by its latest version in the source language.
                List<ContentData> relatedContents = contentRepository.GetItems(deferenceArray.ToList(), languageSelector)
                                               .Where(c => (c is PageData || (getaType != null && c.GetType().IsSubclassOf(getaType)))
                                                      && c.ContentLink.ID != ContentReference.WasteBasket.ID && c.ContentLink != ContentReference.RootPage &&
                                                           !ContentReference.IsNullOrEmpty(c.ContentLink))
                                               .Select(c => c.GetContentDataLastVersion<ContentData>(translationProject?.SourceLanguage)).ToList();

                nodes.AddRange(relatedContents.Select(x => x.RelatedTreeNode(contentRepository, languageSelector, availableLanguages)));
            }

            return Rest(new ResultModel { Result = nodes });

        }

        /// <summary>
        /// Splits entity on both '?' and ';'. If any part contains "GetPageNodes", the first two
        /// parts go to GetPageNodes. Otherwise the first part is the root reference and the
        /// second-to-last part is the project ID: "12;45;x" gives length 1 and project 45.
        /// int.Parse throws on a non-numeric project part.
        /// </summary>
        public RestResult Post(string entity)
        {
            string[] ids = entity.Replace('?', ';').Split(';');
            if (ids.Any(x => x.Contains("GetPageNodes")))
                return GetPageNodes(ids[0], ids[1]);

            var contentReference = ContentReferenceHelper.GetContentReference(ids[0]);
            var length = ids.Length - 2;
            var projectId = int.Parse(ids[length]);
            string[] availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();

            var contentRepo = ServiceLocator.Current.GetInstance<IContentRepository>();
            var translationProject = contentRepo.Get<TranslationProject>(new ContentReference(projectId));
            LanguageSelector languageSelector = new LanguageSelector(translationProject.SourceLanguage ?? "en");

            var root = contentRepo.Get<IContent>(contentReference).GetContentDataLastVersion<ContentData>(translationProject.SourceLanguage);
            List<ContentData> children = contentRepo.GetChildren<IContent>(contentReference, languageSelector)
                    .Select(c => c.GetContentDataLastVersion<ContentData>(translationProject.SourceLanguage)).ToList();

            //PAGE: Get pages
            List<ContentData> allNoddes = new List<ContentData>();
            if (root != null)
                allNoddes.Add(root);

            // Each non-null child is added first. Its own children are then loaded and, if there
            // are any, passed with the shared allNoddes list to
            // TreeStoreHelper.GetChildrenPageData for the deeper levels.
            foreach (var node in children)
            {
                if (node != null)
                {
                    allNoddes.Add(node);
                    var children2 = contentRepo.GetChildren<IContent>(((IContent)node).ContentLink, languageSelector)
                    .Select(c => c.GetContentDataLastVersion<ContentData>(translationProject.SourceLanguage)).ToList();

                    if (children2.Any())
                        TreeStoreHelper.GetChildrenPageData(children2, allNoddes, contentRepo, languageSelector);
                }

            }

            // PAGE: Get assets
            IEnumerable<IContent> translationProjectAssets = null;
            if (translationProject.Content != null)
            {
                // As in Get, this uses TryGet, so missing project items are quietly skipped.
                translationProjectAssets = translationProject.Content.Items
                    .Where(c => !ContentReference.IsNullOrEmpty(c.ContentLink)).Select(x => contentRepo.TryGet(x.ContentLink, languageSelector, out IContent asset) ? asset : null).Where(x => x != null).ToList();
            }
            else
            {
                translationProjectAssets = new List<IContent>();
            }

            // Each node's TreeNode gets a flag that is true when its ContentLink has a provider
            // name, meaning the item comes from a non-default content provider. The Select is not
            // materialized here; it runs when the result is enumerated.
            var newResult = new ResultModel()
            {
                Result = allNoddes.Select(x => x.TreeNode(contentRepo, translationProjectAssets.AsEnumerable(), languageSelector, availableLanguages, !string.IsNullOrEmpty(((IContent)x).ContentLink.ProviderName)))
            };

            return Rest(newResult);
        }

        /// <summary>
        /// Recursively collects commerce variations, package entries and bundle entries under a
        /// node into children, querying CommerceHelper with the node ID prefixed by "c". Items
        /// already in children, compared with ==, are skipped. The recursion stops at the first
        /// level that adds nothing new, and that check is what ends the walk.
        /// </summary>
        private void GetCommerceChildrenNode(IContentRepository contentRepo, ContentReference contentReference, TranslationProject translationProject, List<ContentData> children)
        {
            var root = contentRepo.Get<IContent>(contentReference);
            List<ContentData> allNoddes = new List<ContentData>();

            List<ContentData> variant = new CommerceHelper().ListVariations(contentRepo, translationProject, ContentReferenceHelper.GetContentReference("c" + root.ContentLink.ID.ToString()))?.ToList();
            if (variant != null && variant.Any())
            {
                allNoddes.AddRange(variant);
            }

            List<ContentData> packageEntries = new CommerceHelper().PackageEntries(contentRepo, translationProject, ContentReferenceHelper.GetContentReference("c" + root.ContentLink.ID.ToString()))?.ToList();
            if (packageEntries != null && packageEntries.Any())
            {
                allNoddes.AddRange(packageEntries);
            }

            List<ContentData> packageBundle = new CommerceHelper().BundleEntries(contentRepo, translationProject, ContentReferenceHelper.GetContentReference("c" + root.ContentLink.ID.ToString()))?.ToList();
            if (packageBundle != null && packageBundle.Any())
            {
                allNoddes.AddRange(packageBundle);
            }

            //if already exist, then the node get ignore
            int notHaveCount = 0;
            foreach (var node in allNoddes)
            {
                bool ignoreNode = false;
                foreach (var child in children.Where(child => child == node))
                {
                    ignoreNode = true;
                }
                if (ignoreNode == false)
                {
                    children.Add(node);
                    notHaveCount += 1;
                }
            }

            if (notHaveCount == 0)
                return;
            var variants = allNoddes.Select(child => ((IContent)child).ContentLink);
            foreach (var newContentRef in variants)
            {
                GetCommerceChildrenNode(contentRepo, newContentRef, translationProject, children);
            }
        }

        /// <summary>
        /// Returns a fixed "Put" result without changing any content.
        /// </summary>
        public RestResult Put(string entity)
        {
            return Rest(new ResultModel { Result = "Put" });
        }

        /// <summary>
        /// Acknowledges the delete with a fixed "Delete" result; nothing is removed.
        /// </summary>
        public RestResult Delete(ContentReference id)
        {
            var result = new ResultModel { Result = "Delete" };
            return Rest(result);
        }
    }
}
