/*
 * Serves the block picker of a translation project. Get returns one tree level for an id of the
 * form "node;project", and GetBlockNodes returns nodes for a list of block ids. Post returns every
 * block under a folder, passing the project's current assets to the node builder. All three read
 * content in the project's source language, falling back to "en". They build nodes with the
 * BlockTreeNode extension, passing the content that counts as already selected.
 */
using EPiServer;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using EPiServer.Core;
using EPiServer.Security;
using System.Collections.Generic;
using System;
using System.Linq;
using FenbeRio.Common.Models.Constants;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate.Extensions;
using Garveno.Translate.Models.Access;

namespace Garveno.Translate
{
    [RestStore("translationprojectblocktreestore")]
    public class BlockTreeStore : RestControllerBase
    {
        private readonly IContentRepository _contentRepository;

        public BlockTreeStore(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
        }
        #region get method

        public RestResult Get(string id)
        {
            // The id must hold a ';'. "-1;57" asks for the top level of project 57, and "12;57"
            // asks for the children of content 12. An id with no ';' makes the [1] index throw.
            var nodeId = id.Split(new char[] { ';' })[0];
            var projectId = id.Split(new char[] { ';' })[1];

            var translationProject = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            // A null SourceLanguage falls back to "en".
            LanguageSelector languageSelector = new LanguageSelector(translationProject.SourceLanguage ?? "en");

            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();

            // Get always passes an empty list as already-selected content, unlike Post, which
            // passes the project's assets.
            IEnumerable<IContent> alreadySelectedContent = new List<IContent>();

            IEnumerable<IContent> contents;
            // The virtual root "-1" yields two starting nodes: the global block folder and the
            // root returned by CommerceHelper.GetForAssetRootReference.
            if (nodeId == "-1")
            {
                contents = new List<IContent>() {
                    _contentRepository.Get<IContent>(ContentReference.GlobalBlockFolder, languageSelector),
                    _contentRepository.Get<IContent>(new CommerceHelper().GetForAssetRootReference(), languageSelector)
                };
            }
            else
            {
                contents = _contentRepository.GetChildren<IContent>(new ContentReference(nodeId), languageSelector);
            }

            // Keeps only blocks and content folders that are not deleted. It then drops any node
            // whose HasChildren and Selectable are both false.
            var result = new ResultModel()
            {
                Id = id,
                Result = contents.Where(c => !c.IsDeleted && (c is BlockData || c is ContentFolder)).Select(x => x.BlockTreeNode(_contentRepository, alreadySelectedContent, languageSelector, availableLanguages)).Where(b => b.HasChildren || b.Selectable)
            };

            return Rest(result);
        }

        /// <summary>
        /// test.Ids is a ';'-separated list of content ids, for example "10;11;12", all loaded in
        /// one GetItems call. Only blocks are kept, so folders in the list are filtered out.
        /// </summary>
        public RestResult GetBlockNodes(BlockTreeDto test)
        {
            var contentIds = test.Ids;
            var projectId = test.ProjectId;

            // Both values are required; a missing one throws instead of returning an empty result.
            if (string.IsNullOrWhiteSpace(contentIds) || string.IsNullOrWhiteSpace(projectId))
            {
                throw new Exception("GetBlockNodes: The ids or projectId param is null or empty");
            }

            var translationProject = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            var languageSelector = new LanguageSelector(translationProject?.SourceLanguage ?? "en");
            var contentRefIds = contentIds.Split(new char[] { ';' }).Select(c => new ContentReference(c));
            var blockContents = _contentRepository.GetItems(contentRefIds, languageSelector);

            var result = blockContents.Where(c => !c.IsDeleted && c is BlockData).Select(x => x.BlockTreeNode(_contentRepository, new List<IContent>(), languageSelector, TreeStoreHelper.GetAvailableLanguagesCodeArray())).Where(b => b.HasChildren || b.Selectable);

            return Rest(new ResultModel() { Result = result });
        }

        #endregion get method

        #region post method

        /// <summary>
        /// entity holds a folder id and a project id separated by ';' or '?'. For example, "12?57"
        /// becomes ["12","57"], which is folder 12 and project 57. int.Parse throws on a part that
        /// is not a number.
        /// </summary>
        public RestResult Post(string entity)
        {
            var recordIds = entity.Replace('?', ';').Split(new char[] { ';' });
            var contentFolderId = int.Parse(recordIds[0]);
            var projectId = int.Parse(recordIds[1]);

            var translationProject = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            LanguageSelector languageSelector = new LanguageSelector(translationProject.SourceLanguage ?? "en");
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            
            // The folder itself is loaded without the language selector and put first in the list;
            // the later BlockData filter drops it unless it is a block.
            var blocksInFolder = _contentRepository.Get<IContent>(new ContentReference(contentFolderId));
            var childrenBlocks = _contentRepository.GetChildren<IContent>(new ContentReference(contentFolderId), languageSelector).ToList();
            var children = new List<IContent>() { blocksInFolder };
            // Each direct child is added to the list. When a child has children of its own, those
            // are passed together with the list to TreeStoreHelper.GetChildrenContent.
            foreach (IContent block in childrenBlocks)
            {
                children.Add(block);
                var grandChildren = _contentRepository.GetChildren<IContent>(block.ContentLink, languageSelector).ToList();
                if (grandChildren.Any())
                    TreeStoreHelper.GetChildrenContent(grandChildren, children, _contentRepository, languageSelector);
            }
            IEnumerable<IContent> translationProjectAssets = null;

            // A project with no Content area gives an empty asset list. Otherwise each item with a
            // non-empty link is loaded in the source language. The query is deferred, so these
            // loads run only when BlockTreeNode enumerates it.
            if (translationProject.Content == null)
                translationProjectAssets = new List<IContent>();
            else
                translationProjectAssets = from c in translationProject.Content.Items
                                               where !ContentReference.IsNullOrEmpty(c.ContentLink)
                                               select _contentRepository.Get<IContent>(c.ContentLink, languageSelector);

            // Unlike Get, Post keeps only blocks and does not drop nodes that have no children and
            // are not selectable.
            var result = new ResultModel()
            {
                Result =
                children.Where(c => !c.IsDeleted && c is BlockData)
                    .Select(x => x.BlockTreeNode(_contentRepository, translationProjectAssets, languageSelector, availableLanguages))
            };

            return Rest(result);
        }

        #endregion post method
    }
}
