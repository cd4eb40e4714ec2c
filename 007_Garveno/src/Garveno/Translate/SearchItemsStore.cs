/*
 * Answers content searches made while building a translation project and returns the matches as
 * tree nodes. The id packs the project's content id and the search text, separated by ';'. Matches
 * from the normal content search are turned into nodes along with the items already in the
 * project. Matches from the commerce search are given the project's stored commerce items instead.
 * All lookups use the project's source language, or "en" when it has none. An empty search text
 * returns a result with a fresh Id and no nodes.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Workspace.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Mvc;
using EPiServer.ServiceLocation;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
    /// <summary>
    /// Define a RESTStore called translationsearchitemsstore
    /// </summary>
    [RestStore("translationsearchitemsstore")]
    public class SearchItemsStore : RestControllerBase
    {


        // GET api/<controller>
        public RestResult Get(string id)
        {
            //ProjectId; project guid
            //SearchChunk: search url would be what we store in partial content properties
            string[] queryParams = id.Split(';');
            // The id must contain at least one ';', because the second part is read by index;
            // anything after a second ';' is ignored.
            string projectId = queryParams[0];
            string searchChunk = queryParams[1];


            // Each call gets a new random Id, whether or not anything is found.
            var result = new ResultModel
            {
                Id = Guid.NewGuid().ToString(),
            };

            if(string.IsNullOrEmpty(searchChunk))
            {
                return Rest(result);
            }

            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();
            var project = repo.Get<TranslationProject>(new ContentReference(projectId));
            // Falls back to "en" when the project has no source language.
            var languageSelector = new LanguageSelector(project.SourceLanguage ?? "en");

            //Let's retrieve all items that are included in the project
            IEnumerable<IContent> existingItems;
            if (project.Content != null)
            {
                // Items with empty links are skipped. The Select is deferred, so the repository
                // loads run whenever the sequence is enumerated, not here.
                existingItems = project.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => repo.Get<IContent>(x.ContentLink, languageSelector));
            }
            else
            {
                existingItems = new List<IContent>();
            }

            // The enabled language codes are passed to every node the search builds.
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            var treeNodes = new List<TreeNode>();
            var loadedItems = new List<IContent>();
            //First we do a normal page search and add to our list of items
            foreach (var content in SearchHelper.DoSearch(searchChunk, languageSelector))
            {
                // Normal search results are compared against the project's existing content items.
                treeNodes.Add(content.TreeNode(repo, existingItems, languageSelector, availableLanguages));
            }

            //Then we do a commerce page search
            if(!string.IsNullOrEmpty(project.CommerceContentIds))
            {
                // CommerceContentIds holds ';'-separated integers; for example, "12;40" yields two
                // references, and a non-numeric entry makes Convert.ToInt32 throw.
                var contentReferences = project.CommerceContentIds.Split(';').Select(commerceId => new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId))).ToList();
                loadedItems.AddRange(contentReferences.Select(repo.Get<IContent>));
            }
            // The commerce search runs even when the project has no stored commerce ids, and its
            // nodes are then built against an empty list.
            var commerceItems = SearchHelper.DoCommerceSearch(searchChunk, languageSelector);
            var loadedCasted = loadedItems.AsEnumerable();
            foreach (var content in commerceItems)
            {
                // Commerce nodes get the loaded commerce items and the extra true flag.
                treeNodes.Add(content.TreeNode(repo, loadedCasted, languageSelector, availableLanguages, true));
            }

            result.Result = treeNodes;
            return Rest(result);
        }

    }
}
