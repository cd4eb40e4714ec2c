/*
 * Walks Optimizely content to collect related items: descendants in the page tree, blocks
 * referenced from a page, and pages reachable through content reference lists, content areas and
 * inline blocks. The walks are recursive and share a list from the caller. That list is both the
 * output and the visited set, so an item already in it is not walked again, which stops cycles
 * between items that reference each other. GetReferencedContent and GetReferencedPageContent
 * finish with AddRelatedFromInlineBlocks, which also reaches content areas inside inline blocks
 * that have no content ID of their own. In GetReferencedContent, GetReferencedPageContent and
 * GetRelatedPages, failures are logged through the shared logger and skipped, so callers get a
 * partial list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using FenbeRio.Optimizely.Workspace.Helpers;
using Garveno.Translate;
using Garveno.Translate.Extensions;
using Microsoft.Extensions.Logging;

namespace FenbeRio.Workspace.Helpers
{
    public static class TreeStoreHelper
    {
        /// <summary>
        /// Static logger shared by every method here. Error entries carry either the exception
        /// message and stack trace or the name of the failing property.
        /// </summary>
        private static readonly ILogger _logger = MicrosoftLogger.GetMicrosoftLogger();

        /// <summary>
        /// Collects a subtree in pre-order, depth first: each non-null item is appended to result
        /// before its children. Children are fetched under the given language selector and mapped
        /// through GetContentDataLastVersion for the selector's language branch. The same result
        /// list is filled and returned, so the caller can pass an empty list or one to append to. A
        /// null item is skipped together with its subtree. Example: for children [A, B] where A has
        /// child A1, result ends as A, A1, B.
        /// </summary>
        public static IEnumerable<ContentData> GetChildrenPageData(List<ContentData> children, List<ContentData> result, IContentRepository contentRepository, LanguageSelector languageSelector)
        {
            foreach (var item in children)
            {
                if (item != null)
                {
                    result.Add(item);

                    // Each item is cast to IContent to read its link, so an item that is not
                    // IContent throws InvalidCastException here.
                    var childs = contentRepository.GetChildren<IContent>(((IContent)item).ContentLink, languageSelector).Select(c => c.GetContentDataLastVersion<ContentData>(languageSelector.LanguageBranch)).ToList();

                    if (childs.Any())
                    {
                        GetChildrenPageData(childs, result, contentRepository, languageSelector);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same pre-order walk as GetChildrenPageData, but items stay typed as IContent, so
        /// ContentLink is read without a cast.
        /// </summary>
        public static IEnumerable<IContent> GetChildrenContent(List<IContent> children, List<IContent> result, IContentRepository contentRepository, LanguageSelector languageSelector)
        {
            foreach (var item in children)
            {
                if (item != null)
                {
                    result.Add(item);

                    var childs = contentRepository.GetChildren<IContent>(item.ContentLink, languageSelector).Select(c => c.GetContentDataLastVersion<IContent>(languageSelector.LanguageBranch)).ToList();

                    if (childs.Any())
                    {
                        GetChildrenContent(childs, result, contentRepository, languageSelector);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects, depth first, every non-deleted item referenced from parent's properties and
        /// then from those items' own properties. It then adds blocks from parent's content areas,
        /// including those inside inline blocks. alreadyReferencedBlocks is shared across the
        /// recursion and matched by ID, so a reference met again through another path or a cycle is
        /// returned once. Returns null when the root page has no Workspace child. On an exception
        /// it logs and returns what was gathered so far.
        /// </summary>
        public static IList<ContentReference> GetReferencedContent(IContent parent, IContentRepository contentRepository, LanguageSelector languageSelector, List<ContentReference> alreadyReferencedBlocks)
        {
            var references = new List<ContentReference>();
            var result = new List<ContentReference>();

            // The first Workspace under the root page supplies the settings for reading
            // properties; here only its EnableLogForContentTree flag is used.
            var treeStore = contentRepository.GetChildren<Garveno.Translate.Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (treeStore == null)
                return null;

            var logContent = treeStore.EnableLogForContentTree;

            try
            {
              // ConnectorHelper.GetPropertiesList fills references with the links it finds in
              // parent's properties, and the loop below works only on that list.
              ConnectorHelper.GetPropertiesList(treeStore, parent as ContentData, parent.ContentLink.ID, languageSelector, references, string.Empty, logContent, null);

                foreach (var contentReference in references)
                {
                    IContent content;
                    // A reference that cannot be loaded is logged and skipped, so the rest of the
                    // list is still processed.
                    try
                    {
                        content = contentRepository.Get<IContent>(contentReference);
                    }
                    catch (Exception ex)
                    {
                        MicrosoftLogger.LogErrorLion(_logger, ex, new string[] {"GetReferencedContent: " + ex.Message + ex.StackTrace});
                        continue;
                    }

                    // Matching on ID alone ignores the work ID and provider parts of a reference,
                    // so two versions of the same item count as one.
                    if (!alreadyReferencedBlocks.Any(cr => cr.ID == contentReference.ID) && !content.IsDeleted)
                    {
                       alreadyReferencedBlocks.Add(contentReference);

                        result.Add(contentReference);
                        // The nested call adds its findings to alreadyReferencedBlocks as it goes,
                        // so later siblings in this loop skip anything already collected under
                        // this reference.
                        var myResult = GetReferencedContent(content, contentRepository, languageSelector, alreadyReferencedBlocks);
                        result.AddRange(myResult);
                        alreadyReferencedBlocks.AddRange(myResult);
                    }
                }

                // Adds blocks held in parent's content areas; references already in result are
                // skipped there.
                AddRelatedFromInlineBlocks(parent as ContentData, result, contentRepository, "block");
              
                return result;
            }
            catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger,ex,new string[]{"GetReferencedContent: " + ex.Message + ex.StackTrace});
                return result;
            }
        }

        /// <summary>
        /// Scans the content areas of contentRef and adds referenced items to existIds, descending
        /// into inline blocks. The type argument picks what is recorded, as traced in
        /// AddRelatedFromAreaInlineBlock. An IContent whose ID is already in existIds returns at
        /// once, which keeps cycles from recursing forever.
        /// </summary>
        public static void AddRelatedFromInlineBlocks(ContentData contentRef, List<ContentReference> existIds, IContentRepository _contentRepository, string type)
        {
            if (contentRef is IContent && existIds.Any(c => c.ID == ((IContent)contentRef).ContentLink.ID)){ return; }

            // Only properties marked IsPropertyData are read, and of those only non-null
            // PropertyContentArea values go further.
            var contentPropsToSyncs = contentRef.Property.Where(p=> p.IsPropertyData).ToList();
            foreach (var property in contentPropsToSyncs)
            {
                var val1 = contentRef[property.Name];
                var val2 = contentRef.Property[property.Name];

                if (val1 != null && val2 is PropertyContentArea)
                {
                    var area = contentRef[property.Name] as ContentArea;
                    if (area != null) AddRelatedFromAreaInlineBlock(area, existIds, _contentRepository, type);
                }
            }
        }

        /// <summary>
        /// Handles each item in the area. An item with ID 0 has no stored link, so its inline block
        /// is read and scanned recursively. Other items are loaded once and recorded when they fit
        /// type. Example: with type "block", a BlockData item is recorded and a PageData item is
        /// skipped. With "page", a BlockData item passes the first test but hits the continue, so
        /// only PageData is recorded. Any other type string records every item.
        /// </summary>
        private static void AddRelatedFromAreaInlineBlock(ContentArea contentArea, List<ContentReference> existIds, IContentRepository _contentRepository, string type)
        {
            foreach (var item in contentArea.Items)
            {
                if (item.ContentLink.ID == 0)
                {
                    // InlineBlock is read through reflection on ContentAreaItem rather than
                    // through a typed property access.
                    var inlineBlock = typeof(ContentAreaItem).GetProperty("InlineBlock").GetValue(item) as ContentData;
                    if (inlineBlock != null)
                    {
                        AddRelatedFromInlineBlocks(inlineBlock, existIds, _contentRepository, type);
                    }
                }
                else if (item.ContentLink.ID != 0 && !existIds.Any(id => id.ID == item.ContentLink.ID))
                {
                    // Items already in existIds are not loaded again.
                    var contentData = _contentRepository.Get<ContentData>(item.ContentLink);

                    if (type == "block" && ((IContent)contentData) is BlockData || type != "block")
                    {
                        if(type == "page" && !(((IContent)contentData) is PageData)) continue;

                        existIds.Add(item.ContentLink);

                        AddRelatedFromInlineBlocks(contentData, existIds, _contentRepository, type);
                    }  
                }
            }
        }

        /// <summary>
        /// Collects pages linked from parent. These are non-empty, non-deleted entries of content
        /// reference lists and non-deleted pages placed in content areas, followed by pages in
        /// content areas inside inline blocks. Each property is handled in its own try, so a
        /// failure logs that property's name and drops only its links. Returns the filled list,
        /// which is empty when nothing is found.
        /// </summary>
        public static IList<ContentReference> GetReferencedPageContent(IContent parent, IContentRepository contentRepository, LanguageSelector languageSelector)
        {
            LogHelper.GetLogger();

            var references = new List<ContentReference>();

            var props = parent.Property.Where(x => x.IsPropertyData);

            foreach (var prop in props)
            {
                try
                {
                    var value = prop as PropertyContentReferenceList;
                    if (value != null)
                    {
                        var contReferences = value.Value as IList<ContentReference>;
                        if (contReferences != null && contReferences.Any())
                        {
                            // Each entry is loaded to check IsDeleted. A load failure throws and
                            // is caught below, which drops the whole list for this property.
                            references.AddRange(contReferences.Where(c => !ContentReference.IsNullOrEmpty(c)  &&  !contentRepository.Get<IContent>(c).IsDeleted).ToList());
                        }
                    }
                    else if (prop.IsLanguageSpecific || prop.PropertyValueType.Name == "ContentArea")
                    {
                        var propArea = parent.Property[prop.Name];
                        if (propArea != null)
                        {
                            var area = prop.Value as ContentArea;
                            if (area?.Items != null)
                            {
                                // Rebuilding the reference from the ID alone drops any work ID and
                                // provider name on the area's link. Items with ID 0 are left to
                                // the inline-block pass at the end.
                                var links = area.Items.Where(x => x.ContentLink.ID != 0).Select(x => new ContentReference(x.ContentLink.ID));
                                var enumerable = links as ContentReference[] ?? links.ToArray();
                                if( enumerable.Any())
                                {
                                    var content = contentRepository.GetItems(enumerable, languageSelector)
                                        .Where(p => p is PageData  && !p.IsDeleted)
                                        .Where(x=> x.ContentLink != null).Select(content=> content.ContentLink).ToList();

                                    references.AddRange(content);
                                }
                            }
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    MicrosoftLogger.LogErrorLion(_logger, ex, new string[] {"Can not get property information for  (" + prop.Name + "):"});
                }
            }
            // Items already in references, such as the pages just added, are skipped by the
            // inline-block pass.
            AddRelatedFromInlineBlocks(parent as ContentData, references, contentRepository, "page");

            return references;
        }

        /// <summary>
        /// Recursively gathers the IDs, as strings, of content reachable from the items in ids
        /// through content reference lists and content areas. relatedPagesIds is both the output
        /// and the visited set. Entries from reference lists are recorded whatever their type. From
        /// content areas, only pages and subclasses of getaType stay. Example: page 10 with an area
        /// holding block 20, which holds page 30, ends with "30" recorded and "20" removed.
        /// </summary>
        public static IEnumerable<string> GetRelatedPages(string[] ids, LanguageSelector languageSelector, IContentRepository contentRepository, List<string> relatedPagesIds, Type getaType)
        {
            // Each id must be in a form the ContentReference string constructor accepts; otherwise
            // it throws here, before any of the try blocks below.
            var cRefs = ids.Select(id => new ContentReference(id)).ToList();

            var pages = contentRepository.GetItems(cRefs, languageSelector);
            var logger = LogHelper.GetLogger();

            foreach (var content in pages)
            {
                var props = content.Property.Where(x => x.IsPropertyData);

                foreach (var prop in props)
                {
                    try
                    {
                        var value = prop as PropertyContentReferenceList;
                        if (value != null)
                        {
                            var contReferences = value.Value as IList<ContentReference>;
                            if (contReferences != null && contReferences.Any()) 
                            {
                                var cfs = contReferences.Where(c => !ContentReference.IsNullOrEmpty(c)).ToList();

                                foreach (var c in contentRepository.GetItems(cfs, languageSelector))
                                {
                                    // A reference already recorded is neither added nor walked
                                    // again, which ends cycles between items that list each other.
                                    if (!relatedPagesIds.Any(p =>c.ContentLink != null &&  p == c.ContentLink.ID.ToString()))
                                    {
                                        relatedPagesIds.Add(c.ContentLink?.ID.ToString());
                                        GetRelatedPages(new[] { c.ContentLink?.ID.ToString() }, languageSelector,
                                            contentRepository, relatedPagesIds, getaType);
                                    }
                                }
                            }
                        }
                        else if (prop.IsLanguageSpecific || prop.Name == "ContentReference" ||
                                 prop.PropertyValueType.Name == "ContentArea" || prop.Name == "ContentArea")
                        {
                            var propArea = content.Property[prop.Name];
                            if (propArea != null)
                            {
                                var area = prop.Value as ContentArea;
                                if (area?.Items != null)
                                {
                                    var links = area.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                        .Select(x => x.ContentLink).ToList();

                                    foreach (var contentArea in contentRepository.GetItems(links, languageSelector))
                                    {
                                        if (!relatedPagesIds.Any(p => contentArea.ContentLink != null &&  p == contentArea.ContentLink.ID.ToString()))
                                        {
                                            if (contentArea is ContentReference ||
                                                contentArea is ContentArea
                                                || contentArea is BlockData
                                                || contentArea is PageData || (getaType != null &&
                                                                               contentArea.GetType()
                                                                                   .IsSubclassOf(getaType)))
                                            {
                                                relatedPagesIds.Add(contentArea.ContentLink?.ID.ToString());

                                                // Blocks are walked to reach the pages inside them,
                                                // even though only pages and getaType items stay
                                                // recorded; a block is listed only while it is walked.
                                                GetRelatedPages(new[] { contentArea.ContentLink?.ID.ToString() },
                                                    languageSelector, contentRepository, relatedPagesIds, getaType);

                                                if (!(contentArea is PageData) && !(getaType != null && contentArea.GetType().IsSubclassOf(getaType)))
                                                {
                                                    relatedPagesIds.Remove(contentArea.ContentLink?.ID.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing property is logged by name and skipped, and the walk continues
                        // with the next property.
                        MicrosoftLogger.LogErrorLion(_logger,ex,new string[] {"Can not get related node for " + prop.Name + " due to:"}); 
                    }
                }

                // Only entries that parse as int survive the rebuild, so null entries added
                // through ContentLink?.ID are dropped here.
                var tmpIds = relatedPagesIds.Where(s => int.TryParse(s, out var x)).Select(p => new ContentReference(int.Parse(p)))
                    .ToList();

                AddRelatedFromInlineBlocks(content as ContentData, tmpIds, contentRepository, "page");
                // The list is refilled in place, so a caller of a recursive walk keeps the pages
                // found inside inline blocks too.
                relatedPagesIds.Clear();
                relatedPagesIds.AddRange(tmpIds.Select(p => p.ID.ToString()));
            }

            return relatedPagesIds;
        }

        /// <summary>
        /// Commerce variant of GetRelatedPages that reads content areas only. When
        /// CommerceHelper.GetCommerceContentId returns ID strings for an item, those are recorded
        /// and walked in place of the item's own ID. An item with no commerce IDs is walked under
        /// its own ID and removed afterwards unless it is a page. There is no exception handling
        /// and no inline-block pass, so a load failure reaches the caller.
        /// </summary>
        public static IEnumerable<string> GetRelatedPagesForCommerce(string[] ids, LanguageSelector languageSelector, IContentRepository contentRepository, List<string> relatedPagesIds)
        {
            // Ids become references through ContentReferenceHelper.GetContentReference, not the
            // ContentReference string constructor used in GetRelatedPages.
            var cRefs = ids.Select(id => ContentReferenceHelper.GetContentReference(id)).ToList();

            var pages = contentRepository.GetItems(cRefs, languageSelector);

            foreach (var content in pages)
            {
                var props = content.Property.Where(x => x.IsPropertyData);

                foreach (var prop in props)
                {
                    if (prop.IsLanguageSpecific || prop.Name == "ContentReference"
                        || prop.PropertyValueType.Name == "ContentArea" || prop.Name == "ContentArea")
                    {
                        var propArea = content.Property[prop.Name];
                        if (propArea != null)
                        {
                            var area = prop.Value as ContentArea;
                            if (area?.Items != null)
                            {
                                var links = area.Items.Select(item => item.ContentLink).ToList();

                                foreach (var contentArea in contentRepository.GetItems(links, languageSelector))
                                {
                                    if (!relatedPagesIds.Any(p => p == contentArea.ContentLink.ID.ToString()))
                                    {
                                        var commerceContent = CommerceHelper.GetCommerceContentId(contentArea);

                                        if (contentArea is ContentReference ||
                                            contentArea is ContentArea
                                            || contentArea is BlockData
                                            || contentArea is PageData || commerceContent != null)
                                        {
                                            // When commerceContent is null, the item's own ID, for
                                            // example "15", becomes the single entry that is
                                            // recorded and walked.
                                            var arrayOfStrings = commerceContent ?? new[] { contentArea.ContentLink.ID.ToString() };

                                            relatedPagesIds.AddRange(arrayOfStrings);

                                            GetRelatedPagesForCommerce(arrayOfStrings, languageSelector, contentRepository, relatedPagesIds);

                                            // An item recorded under its commerce IDs keeps them.
                                            // Only a non-page item walked under its own ID is
                                            // removed.
                                            if (!(contentArea is PageData) && commerceContent == null)
                                            {
                                                relatedPagesIds.Remove(contentArea.ContentLink.ID.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return relatedPagesIds;
        }

        /// <summary>
        /// Returns the LanguageID of each enabled language branch, in the order ListEnabled gives
        /// them.
        /// </summary>
        public static string[] GetAvailableLanguagesCodeArray()
        {
            return GetAvailableLanguages().Select(lb => lb.LanguageID).ToArray();
        }

        /// <summary>
        /// Resolves the language branch repository from the service locator on every call and
        /// returns only the enabled branches.
        /// </summary>
        public static IList<LanguageBranch> GetAvailableLanguages()
        {
            var languageBranchRepository = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>();
            var result =  languageBranchRepository.ListEnabled();
            return result;
        }
    }
}
