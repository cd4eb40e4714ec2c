/*
 * Walks EPiServer content in two ways: down the page tree through GetChildren, and across the
 * references that properties and content areas hold. Each walker fills a list the caller passes in
 * and recurses with that same list, so the list is both the accumulator and the record of what has
 * already been visited. GetReferencedContent uses alreadyReferencedBlocks to stop repeats.
 * GetRelatedPages and GetRelatedPagesForCommerce add a block's ID while it is walked and remove it
 * afterwards, but keep page IDs. Language handling comes from the caller's LanguageSelector, and
 * the enabled branches are read from ILanguageBranchRepository.
 */
namespace FenbeRio.Workspace.Helpers
{
    using GarnoNex;

    using global::EPiServer;
    using global::EPiServer.Core;
    using global::EPiServer.DataAbstraction;
    using global::EPiServer.ServiceLocation;

    using Garveno.Translate;
    using Garveno.Translate.Extensions;
    using Garveno.Translate.Helpers;
    using Castle.Components.DictionaryAdapter;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::EPiServer.SpecializedProperties;

    /// <summary>
    /// Tree store helper
    /// </summary>
    public static class TreeStoreHelper
    {
        /// <summary>
        /// Get children page data
        /// </summary>
        /// <param name="children"> Children </param>
        /// <param name="result"> Result </param>
        /// <param name="contentRepository"> Content repository </param>
        /// <param name="languageSelector"> Language selector </param>
        /// <returns> Children page data </returns>
        public static IEnumerable<ContentData> GetChildrenPageData(
            List<ContentData> children,
            List<ContentData> result,
            IContentRepository contentRepository,
            LanguageSelector languageSelector)
        {
            // Depth-first and pre-order: each child is added before its descendants. For example,
            // A with children B and C, where B has child D, yields A, B, D, C.
            foreach (ContentData child in children)
            {
                // A null entry is neither added to result nor descended into.
                if (child == null)
                {
                    continue;
                }

                result.Add(child);

                // Children are loaded in the selector's language, and each child is mapped through
                // GetContentDataLastVersion for that LanguageBranch before it is added.
                var dataChilds = contentRepository.GetChildren<IContent>(((IContent)child).ContentLink, languageSelector)
                    .Select(
                        c => c.GetContentDataLastVersion<ContentData>(
                            languageSelector.LanguageBranch)).ToList();

                if (dataChilds.Any())
                {
                    // The return value is ignored because result is filled in place and shared
                    // with every level of the recursion.
                    GetChildrenPageData(dataChilds, result, contentRepository, languageSelector);
                }
            }

            // Returns the same list instance the caller passed in, so the caller's own list also
            // holds every visited item.
            return result;
        }

        /// <summary>
        /// Get children page data
        /// </summary>
        /// <param name="children">      children</param>
        /// <param name="result">        result</param>
        /// <param name="contentRepository">      contentRepository</param>
        /// <param name="languageSelector"> language selector </param>
        /// <returns> Children page data </returns>
        public static IEnumerable<IContent> GetChildrenContent(
            List<IContent> children,
            List<IContent> result,
            IContentRepository contentRepository,
            LanguageSelector languageSelector)
        {
            // Same pre-order walk as GetChildrenPageData, but it keeps IContent items instead of
            // ContentData.
            foreach (IContent child in children)
            {
                if (child == null)
                {
                    continue;
                }

                result.Add(child);

                var dataChilds = contentRepository.GetChildren<IContent>(child.ContentLink, languageSelector)
                    .Select(c => c.GetContentDataLastVersion<IContent>(languageSelector.LanguageBranch)).ToList();

                if (dataChilds.Any())
                {
                    GetChildrenContent(dataChilds, result, contentRepository, languageSelector);
                }
            }

            return result;
        }

        /// <summary>
        /// Get reference content
        /// </summary>
        /// <param name="parent">      parent</param>
        /// <param name="contentRepository">      contentRepository</param>
        /// <param name="languageSelector"> language selector </param>
        /// <param name="alreadyReferencedBlocks"> 
        /// Already referenced blocks (to avoid recursive endless loop) 
        /// </param>
        /// <returns> Reference content loader</returns>
        public static IList<ContentReference> GetReferencedContent(
            IContent parent, IContentRepository contentRepository, LanguageSelector languageSelector, 
                List<ContentReference> alreadyReferencedBlocks)
        {
            // Starts empty and gets its items only through the GetPropertiesList call below; the
            // loop then reads them as the directly referenced items.
            var references = new EditableList<ContentReference>();
            // The flat result: each direct reference, followed by everything found under it, in
            // depth-first order.
            var referenceToContent = new EditableList<ContentReference>();

            // The settings come from the first Workspace directly under the root page. If there is
            // none, the method returns null rather than an empty list.
            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return null;
            }

            // The workspace's EnableLogForContentTree flag is passed through to control logging
            // inside GetPropertiesList.
            bool logContent = workspace.EnableLogForContentTree;
            try
            {
                ConnectorHelper.GetPropertiesList(
                    workspace, parent as ContentData, parent.ContentLink.ID, languageSelector, references,
                    string.Empty, logContent, null);

                foreach (var contentReference in references)
                {
                    IContent content;
                    try
                    {
                        // A reference that fails to load is logged and skipped, so one broken link
                        // does not stop the rest.
                        content = contentRepository.Get<IContent>(contentReference);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.GetLogger().LogError("GetReferencedContent: " + ex.Message + ex.StackTrace, ex);
                        continue;
                    }

                    // avoid duplication 
                    if (alreadyReferencedBlocks.Any(cr => cr.ID == contentReference.ID))
                    {
                        // this is already referenced content so should be exluded
                        continue;
                    }

                    // Deleted content is skipped and never added to alreadyReferencedBlocks, so it
                    // can be reached again through another path.
                    if (content.IsDeleted)
                    {
                        continue;
                    }

                    // Recorded before recursing, which ends cycles. If P references B and B
                    // references P, walking B adds P, and walking P then finds B already listed
                    // and stops.
                    alreadyReferencedBlocks.Add(contentReference);
                    referenceToContent.Add(contentReference);

                    var contentReferences = GetReferencedContent(
                        content, contentRepository, languageSelector, alreadyReferencedBlocks);

                    // The inner call has already put these references into alreadyReferencedBlocks
                    // itself. Adding them again only repeats entries, since the ID check only
                    // looks for presence.
                    referenceToContent.AddRange(contentReferences);
                    alreadyReferencedBlocks.AddRange(contentReferences);
                }

                return referenceToContent;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("GetReferencedContent: " + ex.Message + ex.StackTrace, ex);
                // On a failure part-way through, the references gathered so far are returned
                // instead of nothing.
                return referenceToContent;
            }
        }

        /// <summary>
        /// Get reference page content
        /// </summary>
        /// <param name="parent">      parent</param>
        /// <param name="contentRepository">      contentRepository</param>
        /// <param name="languageSelector"> language selector </param>
        /// <returns> Reference content loader </returns>
        public static IList<ContentReference> GetReferencedPageContent(
            IContent parent, IContentRepository contentRepository, LanguageSelector languageSelector)
        {
            IMyLogger logger = LogHelper.GetLogger();

            List<ContentReference> references = new EditableList<ContentReference>();
            // Only the direct content-area references of parent are collected. Nothing found here
            // is walked further.
            foreach (var property in parent.Property.Where(x => x.IsPropertyData))
            {
                try
                {
                    // A property is kept if it is language-specific, is named ContentReference or
                    // ContentArea, or has a ContentArea value type. All other properties are
                    // skipped.
                    if (!property.IsLanguageSpecific && property.Name != "ContentReference"
                                                     && property.PropertyValueType.Name != "ContentArea"
                                                     && property.Name != "ContentArea")
                    {
                        continue;
                    }

                    if (parent.Property[property.Name] == null)
                    {
                        continue;
                    }

                    // Kept properties whose value is not a ContentArea, such as a
                    // language-specific string, drop out at the next check.
                    var area = property.Value as ContentArea;

                    if (area?.Items == null)
                    {
                        continue;
                    }

                    // Items with ID 0 are dropped. Rebuilding each reference from the ID alone
                    // leaves out any version or provider part of the original link.
                    IEnumerable<ContentReference> referencesListRaw = from x in area.Items
                                                                       where x.ContentLink.ID != 0
                                                                       select new ContentReference(x.ContentLink.ID);

                    var referencesList = referencesListRaw as ContentReference[] ?? referencesListRaw.ToArray();
                    if (!referencesList.ToList().Any())
                    {
                        continue;
                    }

                    // Items are loaded in the selector's language. Only pages that are not deleted
                    // remain, so referenced blocks and media are left out.
                    var innerReferences = contentRepository.GetItems(referencesList, languageSelector)
                        .Where(p => p is PageData && !p.IsDeleted).Where(x => x.ContentLink != null)
                        .Select(content => content.ContentLink).ToList();

                    // The same page can appear more than once if several properties point to it.
                    references.AddRange(innerReferences);
                }
                catch (Exception ex)
                {
                    // A failure is logged for that property alone, and the loop moves on to the
                    // next one.
                    logger.LogError($"Can not get property information for  ({property.Name}):", ex);
                }
            }

            return references;
        }

        /// <summary>
        /// EPiServer don't support Commerce NOOP, 
        /// so if we have commerce than use method GetRelatedPagesForCommerce, else GetRelatedPages
        /// </summary>
        /// <param name="ids"> Ids </param>
        /// <param name="languageSelector"> Language Selector </param>
        /// <param name="contentRepository"> Content Repository </param>
        /// <param name="relatedPagesIds"> Ids list </param>
        /// <param name="getaType"> Type </param>
        /// <returns> List of string </returns>
        public static IEnumerable<string> GetRelatedPages(
            string[] ids, LanguageSelector languageSelector, IContentRepository contentRepository, 
            List<string> relatedPagesIds, Type getaType = null)
        {
            // Each string ID is parsed by the ContentReference constructor. The getaType argument
            // is passed unchanged into every recursive call.
            var contentRefs = ids.Select(id => new ContentReference(id)).ToList();
            IEnumerable<IContent> contentList = contentRepository.GetItems(contentRefs, languageSelector);
            IMyLogger logger = LogHelper.GetLogger();
            foreach (var content in contentList)
            {
                foreach (var property in content.Property.Where(x => x.IsPropertyData))
                {
                    try
                    {
                        // A content reference list property is handled first. Each of its items
                        // not yet listed is added and walked, and it stays in relatedPagesIds
                        // whatever its type.
                        var contentReferenceList = property as PropertyContentReferenceList;
                        if (contentReferenceList != null)
                        {
                            var propContentReferenceList =
                                contentReferenceList.Value as IList<ContentReference>;
                            if (propContentReferenceList == null || !propContentReferenceList.Any())
                            {
                                continue;
                            }

                            var crList =
                                propContentReferenceList.Where(c => !ContentReference.IsNullOrEmpty(c)).ToList();

                            foreach (var innerContent in contentRepository.GetItems(crList, languageSelector))
                            {
                                // Skips items whose ID is already listed, which prevents revisits
                                // and ends cycles.
                                if (relatedPagesIds.Any(p => innerContent.ContentLink != null && p == innerContent.ContentLink.ID.ToString()))
                                {
                                    continue;
                                }

                                string[] innerProp = { innerContent.ContentLink?.ID.ToString() };
                                // The ID is added before the recursive call, so a reference back
                                // to this item is skipped inside that call.
                                relatedPagesIds.Add(innerContent.ContentLink?.ID.ToString());
                                GetRelatedPages(innerProp, languageSelector, contentRepository, relatedPagesIds, getaType);
                            }
                        }

                        // Same property filter as GetReferencedPageContent. A content reference
                        // list property usually has no ContentArea value, so it stops at the area
                        // check.
                        if (!property.IsLanguageSpecific && property.Name != "ContentReference"
                                                         && property.PropertyValueType.Name != "ContentArea"
                                                         && property.Name != "ContentArea")
                        {
                            continue;
                        }

                        if (content.Property[property.Name] == null)
                        {
                            continue;
                        }

                        var area = property.Value as ContentArea;

                        if (area?.Items == null)
                        {
                            continue;
                        }

                        // Unlike GetReferencedPageContent, items with ID 0 are not filtered out
                        // here before loading.
                        var referencesList = area.Items.Select(x => new ContentReference(x.ContentLink.ID)).ToList();

                        foreach (var innerContent in contentRepository.GetItems(referencesList, languageSelector))
                        {
                            if (relatedPagesIds.Any(p => innerContent.ContentLink != null && p == innerContent.ContentLink.ID.ToString()))
                            {
                                continue;
                            }

                            // An item that fails this type test is skipped. The test passes
                            // BlockData and PageData, and, when getaType is given, any subclass of
                            // it.
                            if (!(innerContent is ContentReference || innerContent is ContentArea
                                  || innerContent is BlockData || innerContent is PageData
                                  || (getaType != null && innerContent.GetType().IsSubclassOf(getaType))))
                            {
                                continue;
                            }

                            // A block is listed only while it is walked, so blocks that contain each other do
                            // not recurse without end; pages and getaType items stay listed.
                            relatedPagesIds.Add(innerContent.ContentLink?.ID.ToString());

                            string[] innerProp = { innerContent.ContentLink?.ID.ToString() };
                            GetRelatedPages(innerProp, languageSelector, contentRepository, relatedPagesIds, getaType);

                            // For example, if page P holds block B and B holds page Q, B is added,
                            // Q is added during the recursion and stays, and B is then removed, so
                            // the list ends with Q but not B.
                            if (!(innerContent is PageData) && !(getaType != null && innerContent.GetType().IsSubclassOf(getaType)))
                            {
                                relatedPagesIds.Remove(innerContent.ContentLink?.ID.ToString());
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The error is caught for each property, so one bad property does not stop
                        // the walk over the rest of the content.
                        logger.LogError($"Can not get related node for {content.Name} due to:", exception);
                    }
                }
            }

            // Returns the same list instance the caller passed in, now holding every page, list
            // item and getaType ID that was found.
            return relatedPagesIds;
        }

        /// <summary>
        /// Get related commerce pages
        /// </summary>
        /// <param name="ids"> Ids </param>
        /// <param name="languageSelector"> Language Selector </param>
        /// <param name="contentRepository"> Content Repository </param>
        /// <param name="relatedPagesIds"> Related page ids </param>
        /// <returns> Ids </returns>
        public static IEnumerable<string> GetRelatedPagesForCommerce(
            string[] ids,
            LanguageSelector languageSelector,
            IContentRepository contentRepository,
            List<string> relatedPagesIds)
        {
            // IDs are parsed by ContentReferenceHelper.GetContentReference instead of the
            // ContentReference constructor, and this walk has no error handling, so an exception
            // reaches the caller.
            var contentRefs = ids.Select(id => (ContentReferenceHelper.GetContentReference(id))).ToList();

            IEnumerable<IContent> contentList = contentRepository.GetItems(contentRefs, languageSelector);
            foreach (var content in contentList)
            {
                foreach (var property in content.Property.Where(x => x.IsPropertyData))
                {
                    if (!property.IsLanguageSpecific && property.Name != "ContentReference"
                                                     && property.PropertyValueType.Name != "ContentArea"
                                                     && property.Name != "ContentArea")
                    {
                        continue;
                    }

                    if (content.Property[property.Name] == null)
                    {
                        continue;
                    }

                    var area = property.Value as ContentArea;

                    if (area?.Items == null)
                    {
                        continue;
                    }

                    // Each item's ContentLink is kept whole, unlike GetRelatedPages, which
                    // rebuilds it from the ID.
                    var refsFromItems = area.Items.Select(item => item.ContentLink).ToList();

                    foreach (var innerContent in contentRepository.GetItems(refsFromItems, languageSelector))
                    {
                        if (relatedPagesIds.Any(p => p == innerContent.ContentLink.ID.ToString()))
                        {
                            continue;
                        }

                        // With the CommerceHelper in this namespace the result is always null, so
                        // the check below and valuesIds depend only on the item's own type and ID.
                        string[] commerceContentId = CommerceHelper.GetCommerceContentId(innerContent);
                        if (!(innerContent is ContentReference || innerContent is ContentArea
                                                               || innerContent is BlockData
                                                               || innerContent is PageData || commerceContentId != null))
                        {
                            continue;
                        }

                        string[] id = { innerContent.ContentLink.ID.ToString() };

                        // When commerce IDs exist, they take the place of the item's own ID both
                        // in the list and in the recursive call.
                        string[] valuesIds = commerceContentId ?? id;
                        // Added before recursing, so a reference back to these IDs is skipped
                        // inside the call.
                        relatedPagesIds.AddRange(valuesIds);

                        GetRelatedPagesForCommerce(valuesIds, languageSelector, contentRepository, relatedPagesIds);

                        // As in GetRelatedPages, a block's ID is kept only while its subtree is
                        // walked, while pages and items with commerce IDs stay in the list.
                        if (!(innerContent is PageData) && commerceContentId == null)
                        {
                            relatedPagesIds.Remove(innerContent.ContentLink.ID.ToString());
                        }
                    }
                }
            }

            return relatedPagesIds;
        }

        /// <summary>
        /// Get available languages code array
        /// </summary>
        /// <returns> Language code array </returns>
        public static string[] GetAvailableLanguagesCodeArray()
        {
            // Keeps the order that ListEnabled returns, mapping each enabled branch to its
            // LanguageID code.
            return GetAvailableLanguages().Select(lb => lb.LanguageID).ToArray();
        }

        /// <summary>
        /// Get list of LanguageBranch objects that are enabled
        /// </summary>
        /// <returns> List of enabled language branch objects </returns>
        public static IList<LanguageBranch> GetAvailableLanguages()
        {
            // The repository is resolved through ServiceLocator on each call, so the list is read
            // fresh every time.
            return ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled();
        }
    }
}
