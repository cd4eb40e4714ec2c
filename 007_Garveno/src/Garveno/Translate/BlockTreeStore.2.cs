/*
 * Backs the block-selection tree of a translation project. Each request loads the project and
 * builds a language selector from its source language, falling back to "en". It then loads content
 * in that language and turns blocks into tree nodes through the BlockTreeNode extension. Get lists
 * one level of the tree, GetBlockNodes resolves an explicit list of block ids, and Post expands
 * one block with its descendants against the assets the project already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using FenbeRio.Workspace.Helpers;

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
        public RestResult Get(string id)
        {
            // id must look like "contentId;projectId", so "42;7" means content 42 in project 7. An
            // id without a semicolon throws at the second index.
            var contentId = id.Split(';')[0];
            var projectId = id.Split(';')[1];
            
            var contentProject = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            var selector = new LanguageSelector(contentProject.SourceLanguage ?? "en");

            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            // Get passes an empty already-selected list to BlockTreeNode, while Post passes the
            // project's current assets.
            IEnumerable<IContent> alreadySelectedContent = new List<IContent>();
            IEnumerable<IContent> result;

            // The sentinel "-1" stands for the top of the tree. That top is built from two roots:
            // the global block folder and the reference from
            // CommerceHelper.GetForAssetRootReference.
            if (contentId == "-1")
            {
                result = new List<IContent>
                {
                    _contentRepository.Get<IContent>(EPiServer.Core.ContentReference.GlobalBlockFolder, selector),
                    _contentRepository.Get<IContent>(new CommerceHelper().GetForAssetRootReference(), selector)
                };
            }
            else
            {
                result = _contentRepository.GetChildren<IContent>(new ContentReference(contentId),
                    selector);
            }


            var responce = new ResultModel
            {
                Id = id
            };

            // Deleted items and anything that is neither a block nor a folder are dropped. Nodes
            // that have no children and are not selectable are hidden.
            var response = result.Where(c => !c.IsDeleted && (c is BlockData || c is ContentFolder)).Select(x => x.BlockTreeNode(_contentRepository, alreadySelectedContent, selector, availableLanguages)).Where(b => b.HasChildren || b.Selectable);


            responce.Result = response.Where(b => b.HasChildren || b.Selectable);
            return Rest(responce);
        }

        public RestResult GetBlockNodes(BlockTreeDto test)
        {
            var ids = test.Ids;
            var projectId = test.ProjectId;

            if (String.IsNullOrWhiteSpace(ids) || String.IsNullOrWhiteSpace(projectId))
            {
                throw new Exception("GetBlockNodes: The ids or projectId param is null or empty");
            }
            var contentProject = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            // A missing source language falls back to "en", as in the other methods.
            var selector = contentProject?.SourceLanguage != null ? new LanguageSelector(contentProject.SourceLanguage ?? "en") : new LanguageSelector("en");

            // ids is semicolon-separated, so "12;15" yields references to contents 12 and 15,
            // which GetItems loads in one call. Folders are then excluded, unlike in Get.
            IEnumerable<ContentReference> contentRefs =
                from contentId in ids.Split(';')
                select new ContentReference(contentId);

            var response = _contentRepository.GetItems(contentRefs, selector).Where(c => !c.IsDeleted && c is BlockData)
                .Select(x => x.BlockTreeNode(_contentRepository, new List<IContent>(), selector, TreeStoreHelper.GetAvailableLanguagesCodeArray()))
                .Where(b => b.HasChildren || b.Selectable);

            var res = new ResultModel { Result = response };
            return Rest(res);
        }

        public RestResult Post(string entity)
        {
            // Both '?' and ';' work as separators, so "12?7" and "12;7" both mean block 12 in
            // project 7. int.Parse throws on a non-numeric part.
            var nodeAttr = entity.Replace('?', ';').Split(';');
            var id = int.Parse(nodeAttr[0]);
            var projectId = int.Parse(nodeAttr[1]);
            
            var contentProject = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            var selector = new LanguageSelector(contentProject.SourceLanguage ?? "en");
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();

            // The selected block is loaded without the language selector, while its children are
            // loaded in the source language.
            var selectBlock = _contentRepository.Get<IContent>(new ContentReference(id));
            var childrenBlocks = _contentRepository.GetChildren<IContent>(new ContentReference(id), selector).ToList();

            var allBlocks = new List<IContent> { selectBlock };


            // Direct children are appended here. Any deeper levels go to the GetChildrenContent
            // extension together with allBlocks.
            foreach (var block in childrenBlocks)
            {
                allBlocks.Add(block);
                var grandChildren = _contentRepository.GetChildren<IContent>(block.ContentLink, selector).ToList();
                if (grandChildren.Any())
                {
                    grandChildren.GetChildrenContent(allBlocks, _contentRepository, selector);
                }
            }

            IEnumerable<IContent> translationProjectAssets;
            // Linked content area items are loaded as the assets already in the project. A project
            // with no content area yields an empty list.
            if (contentProject.Content != null)
            {
                translationProjectAssets = contentProject.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                .Select(x => _contentRepository.Get<IContent>(x.ContentLink, selector));
            }
            else
            {
                translationProjectAssets = new List<IContent>();
            }

            // Only non-deleted blocks become nodes, and unlike Get and GetBlockNodes, nodes are
            // not filtered for children or selectability.
            var result = new ResultModel
            {
                Result = allBlocks.Where(c => !c.IsDeleted && c is BlockData).Select(x => x.BlockTreeNode(_contentRepository, translationProjectAssets, selector, availableLanguages))
            };
            return Rest(result);

        }
    }

}
