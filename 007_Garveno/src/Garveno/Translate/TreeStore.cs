/*
 * Serves the tree data for a translation project through the REST store
 * "translationprojecttreestore". Every read loads the TranslationProject by id and builds a
 * LanguageSelector from its SourceLanguage, falling back to "en". Items are converted to their
 * latest version in that language with GetContentDataLastVersion and then to TreeNode objects. Get
 * lists the children of one node and checks them against the project's content-area items.
 * GetPageNodes expands a set of ids into related pages or category items. Post returns a node with
 * its whole subtree as one flat list, while Put and Delete only return fixed strings.
 */
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Workspace.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Translate
{
    /// <summary>
    /// The attribute registers this controller with the Episerver Shell under the store name the
    /// client requests.
    /// </summary>
    [RestStore("translationprojecttreestore")]
    public class TreeStore : RestControllerBase
    {
        /// <summary>
        /// The id must have the form "node;project" with an optional third segment, e.g. "-1;42"
        /// asks for the top level of project 42. An empty id returns an empty ResultModel, and an
        /// id without a ';' fails when splits[1] is read.
        /// </summary>
        public RestResult Get(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return Rest(new ResultModel());
            }
            var splits = id.Split(';');
            var nodeId = splits[0];
            var projectId = splits[1];
            if (splits.Length > 2)
            {
                var language = splits[2];
            }
            string[] availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            var project = ServiceLocator.Current.GetInstance<IContentRepository>().Get<TranslationProject>(new ContentReference(projectId));
            // The "en" fallback only applies to the selector; GetContentDataLastVersion further
            // down still receives project.SourceLanguage as it is, possibly null.
            string sourceLanguage = project.SourceLanguage ?? "en";
            LanguageSelector selector = new LanguageSelector(sourceLanguage);

            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            List<IContent> contentAreaItems = new List<IContent>();
            // The project's content-area items are collected as the asset set passed to every
            // TreeNode call below; a project with no Content yields an empty set.
            if (project.Content != null)
            {
                foreach (ContentAreaItem item in project.Content.Items)
                {
                    IContent content;
                    // TryGet skips an item that cannot be loaded with the source-language selector
                    // instead of throwing.
                    if (ServiceLocator.Current.GetInstance<IContentRepository>().TryGet(item.ContentLink, selector, out content))
                    {
                        contentAreaItems.Add(content);
                    }
                }
            }

            var contentAssets = contentAreaItems.AsEnumerable();
            List<ContentData> result = null;

            // "-1" stands for the tree root: only non-deleted PageData directly under RootPage are
            // kept, and the wastebasket is excluded by its ID.
            if (nodeId == "-1")
            {
                result = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<IContent>(ContentReference.RootPage, selector)
                    .Where(c => !c.IsDeleted && c is PageData && c.ContentLink.ID != ContentReference.WasteBasket.ID)
                    .Select(c => c.GetContentDataLastVersion(project.SourceLanguage)).ToList();

                var com = new CommerceHelper();

                var commerceLink = com.GetRootLink();

                if (commerceLink != ContentReference.EmptyReference)
                {
                    var commerceContent = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<IContent>(commerceLink, selector)
                        .Select(c => c.GetContentDataLastVersion(project.SourceLanguage)).ToList();
                }
            }
            else
            {
                // Any other node id is resolved by ContentReferenceHelper, and its direct children
                // are listed without the PageData and wastebasket filter used at the root.
                var currentItem = ContentReferenceHelper.GetContentReference(nodeId);

                result = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<IContent>(currentItem, selector)
                    .Select(c => c.GetContentDataLastVersion(project.SourceLanguage)).ToList();
            }

            // The response carries the full request id unchanged, including the project segment.
            var modelData = new ResultModel { Id = id };
            var data = new List<TreeNode>();
            if (result != null && result.Count > 0)
            {
                foreach (var cm in result)
                {
                    // Null results from GetContentDataLastVersion and deleted items are skipped,
                    // so data can hold fewer entries than result.
                    if (cm != null && !cm.IsDeleted)
                    {
                        data.Add(cm.TreeNode(ServiceLocator.Current.GetInstance<IContentRepository>(), contentAssets, selector, availableLanguages));
                    }
                }
            }

            modelData.Result = data;

            return Rest(modelData);
        }

        /// <summary>
        /// ids is a ';'-separated list of content ids; a blank ids or projectId returns a
        /// ResultModel whose Result is null.
        /// </summary>
        public RestResult GetPageNodes(string ids, string projectId)
        {
            if (string.IsNullOrWhiteSpace(ids) || string.IsNullOrWhiteSpace(projectId))
            {
                return Rest(new ResultModel { Result = null });
            }
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var project = contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            // project is accessed with ?. here, so a project that is not found or has no source
            // language falls back to "en" instead of failing at this point.
            LanguageSelector selector = project?.SourceLanguage != null
                ? new LanguageSelector(project.SourceLanguage)
                : new LanguageSelector("en");
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            // Any id containing the letter "c" is dropped before lookup, e.g. "12;c34;56" leaves
            // ["12", "56"].
            var splittedIds = ids.Split(';').Where(x => !x.Contains("c")).ToArray();
            Type getaType = null;
            // The category type is found by name among the assemblies already loaded; any
            // exception is swallowed, so getaType stays null and only PageData passes the filter
            // below.
            try
            {
                var assemblyName = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(s => s.GetName().Name == "Geta.EpiCategories")?.GetName()?.FullName;
                getaType = Type.GetType("Geta.EpiCategories.CategoryData, " + assemblyName);
            }
            catch
            {
            }
            // The related page ids returned by the helper become ContentReferences, and Distinct
            // removes repeated references so each item is loaded once.
            var translationProjectAssets = TreeStoreHelper.GetRelatedPages(splittedIds, selector, contentRepository, new List<string>(), getaType)
                .Select((id => new ContentReference(id))).ToList().Distinct();

            var data = new List<TreeNode>();
            var translationProjectAssets2 = translationProjectAssets as ContentReference[] ?? translationProjectAssets.ToArray();
            if (translationProjectAssets2.Any())
            {
                // An item is kept if it is a page, or if its runtime type is a subclass of the
                // category type (the exact type itself does not match). Deleted items, the
                // wastebasket, the root page and empty links are always excluded.
                var result = contentRepository.GetItems(translationProjectAssets2.ToList(), selector)
                    .Where(c => !c.IsDeleted && (c is PageData||(getaType!=null && (c.GetType()).IsSubclassOf(getaType))) && c.ContentLink.ID != ContentReference.WasteBasket.ID &&
                                c.ContentLink != ContentReference.RootPage && !ContentReference.IsNullOrEmpty(c.ContentLink))
                    .Select(c => c.GetContentDataLastVersion(project?.SourceLanguage)).ToList();

                // These nodes are built with RelatedTreeNode, which unlike TreeNode receives no
                // project asset list.
                data.AddRange(
                    result.Select(
                        x => x.RelatedTreeNode(contentRepository, selector, availableLanguages)));
            }

            
            return Rest(new ResultModel { Result = data});
        }

        /// <summary>
        /// entity has the form "ref;projectId", and a '?' may stand in for the ';'. A projectId
        /// that is not numeric makes int.Parse throw.
        /// </summary>
        public RestResult Post(string entity)
        {
            var splits = entity.Replace('?', ';').Split(';');
            var referenceId = ContentReferenceHelper.GetContentReference(splits[0]);
            var projectId = int.Parse(splits[1]);
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var project = contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            LanguageSelector selector = new LanguageSelector(project.SourceLanguage ?? "en");
            // The node itself is placed first in results, followed by each child in order, each
            // child's descendants being added right after that child.
            var parentContent = contentRepository.Get<IContent>(referenceId).GetContentDataLastVersion(project.SourceLanguage);
            var result = contentRepository.GetChildren<IContent>(referenceId, selector)
                .Select(c => c.GetContentDataLastVersion(project.SourceLanguage)).ToList();
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            var results = new List<ContentData>();
            if (parentContent != null)
            {
                results.Add(parentContent);
            }
            foreach (var node in result)
            {
                if (node != null)
                {
                    results.Add(node);

                    List<ContentData> children = contentRepository.GetChildren<IContent>(node.ContentLink, selector)
                        .Select(c => c.GetContentDataLastVersion(project.SourceLanguage)).ToList();
                    if (children.Any())
                    {
                        // Each non-empty grandchild list is handed to
                        // TreeStoreHelper.GetChildrenPageData together with the shared results
                        // list.
                        TreeStoreHelper.GetChildrenPageData(children, results, contentRepository, selector);
                    }
                }
            }
            List<IContent> translationProjectAssets = new List<IContent>();
            if (project.Content != null)
            {
                // Items with empty links are skipped, but the rest are loaded with Get rather than
                // TryGet, so an item that cannot be loaded raises an exception instead of being
                // left out.
                translationProjectAssets =
                    project.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => contentRepository.Get<IContent>(x.ContentLink, selector)).ToList();
            }
            else
            {
                translationProjectAssets = new List<IContent>();
            }
            // The last TreeNode argument is true for content whose link names a provider. The
            // Select runs lazily, so nodes are built only when the result is enumerated for the
            // response.
            var modelData = new ResultModel
            {
                Result = results.Select(x => x.TreeNode(contentRepository, translationProjectAssets.AsEnumerable(), selector, availableLanguages,
                    !string.IsNullOrEmpty(x.ContentLink.ProviderName)))
            };
            return Rest(modelData);
        }

        private void GetCommerceChildrenNode(IContentRepository contentRepository, ContentReference contentReference, TranslationProject translationProject, List<ContentData> children)
        {
            var parentContent = contentRepository.Get<IContent>(contentReference);
            var commerceContent = new List<ContentData>();

            var variations = new CommerceHelper().ListVariations(contentRepository, translationProject, ContentReferenceHelper.GetContentReference("c" + parentContent.ContentLink.ID.ToString()))?.ToList();
            if (variations != null && variations.Any())
            {
                commerceContent.AddRange(variations);
            }

            var entries = new CommerceHelper().PackageEntries(contentRepository, translationProject, ContentReferenceHelper.GetContentReference("c" + parentContent.ContentLink.ID.ToString()))?.ToList();
            if (entries != null && entries.Any())
            {
                commerceContent.AddRange(entries);
            }
            var bundleEntries = new CommerceHelper().BundleEntries(contentRepository, translationProject, ContentReferenceHelper.GetContentReference("c" + parentContent.ContentLink.ID.ToString()))?.ToList();
            if (bundleEntries != null && bundleEntries.Any())
            {
                commerceContent.AddRange(bundleEntries);
            }

            int count = 0;
            foreach (var node in commerceContent)
            {
                bool alreadyAdded = false;
                foreach (var check in children.Where(child => child == node))
                {
                    alreadyAdded = true;
                }
                if (!alreadyAdded)
                {
                    children.Add(node);
                    count++;
                }
            }

            if (count == 0)
            {
                return;
            }

            var refs = commerceContent.Select(child => child.ContentLink).ToList();
            foreach (var reference in refs)
            {
                GetCommerceChildrenNode(contentRepository, reference, translationProject, children);
            }
        }

        /// <summary>
        /// Returns the fixed text "Put" and reads or changes nothing.
        /// </summary>
        public RestResult Put(string entity)
        {
            var modelData = new ResultModel
            {
                Result = "Put"
            };

            return Rest(modelData);
        }

        /// <summary>
        /// Returns the fixed text "Delete" whatever id is passed.
        /// </summary>
        public RestResult Delete(ContentReference id)
        {
            var modelData = new ResultModel
            {
                Result = "Delete"
            };


            return Rest(modelData);
        }
    }
}
