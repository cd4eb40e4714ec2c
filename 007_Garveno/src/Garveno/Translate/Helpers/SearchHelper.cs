/*
 * Finds content for a search string within one language. DoSearch runs a Lucene group query
 * through the search handler, takes the GUID at the front of each hit id and loads that content.
 * DoCommerceSearch passes the same input to the commerce helper. Both methods log failures and
 * return an empty or partial list instead of throwing.
 */
using System;
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using EPiServer.Search;
using EPiServer.Search.Queries;
using EPiServer.Search.Queries.Lucene;
using EPiServer.ServiceLocation;
using FenbeRio.Workspace.Helpers;

namespace Garveno.Translate.Helpers
{
    public static class SearchHelper
    {
        /// <summary>
        /// Hits whose id does not start with a GUID before the first '|' are skipped silently.
        /// Content that fails to load is logged and skipped, and items that are not ContentData are
        /// dropped. If the search itself throws after some items were added, those items are still
        /// returned.
        /// </summary>
        public static IList<ContentData> DoSearch(string searchString, LanguageSelector languageSelector)
        {
            var result = new List<ContentData>();

            try
            {
                var pageResults = PerformSearch(searchString, languageSelector);
                IContentRepository repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                foreach (var indexResponseItem in pageResults.IndexResponseItems)
                {
                    Guid contentId;
                    if (Guid.TryParse(indexResponseItem.Id.Split('|')[0], out contentId))
                    {
                        IContent content;
                        try
                        {
                            content = repository.Get<IContent>(contentId);
                        }
                        catch (Exception loadEx)
                        {
                            LogHelper.GetLogger().LogError("Failed to load content from search result. ", loadEx);
                            continue;
                        }
                        if (content != null && content is ContentData)
                        {
                            result.Add(content as ContentData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("Failed to perform search. ", ex);
            }

            return result;
        }


        /// <summary>
        /// Any exception from the commerce search is logged, and an empty list is returned.
        /// </summary>
        public static IList<ContentData> DoCommerceSearch(string searchString, LanguageSelector languageSelector)
        {
            try
            {
                var commerceHelper = new CommerceHelper();
                return commerceHelper.DoSearch(searchString,languageSelector);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("Failed to perform search.", ex);
            }

            return new List<ContentData>();
        }

        /// <summary>
        /// Every clause is ANDed: an optional free-text clause, PageData only, under the start
        /// page, and a culture field equal to the language branch. An empty search string therefore
        /// returns pages in that language under the start page. A null languageSelector throws
        /// here, and DoSearch catches it.
        /// </summary>
        private static SearchResults PerformSearch(string searchString, LanguageSelector languageSelector)
        {
            ServiceLocationHelper locationHelper = ServiceLocator.Current.GetInstance<ServiceLocationHelper>();

            GroupQuery query = new GroupQuery(LuceneOperator.AND);

            // Only search for search string IF it is provided.
            if (!string.IsNullOrEmpty(searchString))
            {
                query.QueryExpressions.Add(new FieldQuery(searchString));
            }

            query.QueryExpressions.Add(new ContentQuery<PageData>());

            VirtualPathQuery virtualPathQuery = new VirtualPathQuery();
            virtualPathQuery.AddContentNodes((ContentReference.StartPage));
            query.QueryExpressions.Add(virtualPathQuery);

            query.QueryExpressions.Add(new FieldQuery(languageSelector.LanguageBranch, Field.Culture));


            // Only the first page of 10 hits is requested, so DoSearch returns at most 10 items.
            return locationHelper.SearchHandler().GetSearchResults(query,1,10);
        }


    }
}
