using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using FenbeRio.Workspace.Helpers;
using Microsoft.AspNetCore.Mvc;

namespace Garveno.Translate
{
    /// <summary>
    /// The class to handle all block tree request
    /// </summary>
    [RestStore("translationprojectblocktreestore")]
    [CamelFilter]
    public class BlockTreeStore : RestControllerBase
    {
        private readonly IContentRepository _contentRepository;

        /// <summary>
        /// The constructor to initialize the needed services
        /// </summary>
        /// <param name="contentRepository"></param>
        public BlockTreeStore(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
        }

        /// <summary>
        /// The method to get block tree
        /// </summary>
        /// <param name="id">ID of the current node and project Id concatenated by ";" char </param>
        /// <returns></returns>
        public RestResult Get(string id)
        {
            var nodeId = id.Split(';')[0];
            var projectId = id.Split(';')[1];

            var project = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            var masterLanguageSelector = new LanguageSelector(project.SourceLanguage ?? "en");
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            IEnumerable<IContent> siblings;
            IEnumerable<IContent> alreadySelectedContent = new List<IContent>();
            if (nodeId == "-1")
            {
                siblings = new List<IContent>()
                {
                    _contentRepository.Get<IContent>(ContentReference.GlobalBlockFolder, masterLanguageSelector),
                    _contentRepository
                        .Get<IContent>(new CommerceHelper().GetForAssetRootReference(), masterLanguageSelector)
                };
            }
            else
            {
                siblings = _contentRepository.GetChildren<IContent>(new ContentReference(nodeId), masterLanguageSelector);
            }

            var returnResult = new ResultModel()
            {
                Id = id
            };
            var contentFolders = siblings.Where(c => !c.IsDeleted && (c is BlockData || c is ContentFolder))
                .Select(x => x.BlockTreeNode(_contentRepository, alreadySelectedContent, masterLanguageSelector, availableLanguages));
            returnResult.Result =
                contentFolders.Where(b => b.HasChildren || b.Selectable);

            return Rest(returnResult);
        }

        /// <summary>
        /// The method to get nodes of the given block references
        /// </summary>
        /// <param name="test">The DTO object with two props (ids and project Id)</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public RestResult GetBlockNodes([FromBody]BlockTreeDto test)
        {
            string ids = test.Ids;
            string projectId = test.ProjectId;

            if (string.IsNullOrWhiteSpace(ids) || string.IsNullOrWhiteSpace(projectId))
            {
                throw new Exception("GetBlockNodes: The ids or projectId param is null or empty");
            }

            var returnList = new List<TreeNode>();
            var project = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            var masterLanguageSelector = project?.SourceLanguage != null
                ? new LanguageSelector(project.SourceLanguage ?? "en")
                : new LanguageSelector("en");
            var idList = ids.Split(';').Select(x => new ContentReference(x));

            var siblings = _contentRepository.GetItems(idList, masterLanguageSelector)
                .Where(c => !c.IsDeleted && c is BlockData)
                .Select(x => x.BlockTreeNode(_contentRepository, new List<IContent>(), masterLanguageSelector,
                    TreeStoreHelper.GetAvailableLanguagesCodeArray()))
                .Where(b => b.HasChildren || b.Selectable);

            returnList.AddRange(siblings);
            if (siblings != null)
            {
                var allTreeNodes = siblings.ToList();
                foreach (var eachNode in allTreeNodes)
                {
                    if (eachNode.ReferencedBlocks == null) continue;
                    var referencedBlocks = _contentRepository
                        .GetItems(eachNode.ReferencedBlocks.Select(x => new ContentReference(x)),
                            masterLanguageSelector)
                        .Where(c => !c.IsDeleted && c is BlockData)
                        .Select(x => x.BlockTreeNode(_contentRepository, new List<IContent>(), masterLanguageSelector,
                            TreeStoreHelper.GetAvailableLanguagesCodeArray()))
                        .Where(b => b.HasChildren || b.Selectable);
                    returnList.AddRange(referencedBlocks);
                }
            }

            // If there is a project which contains the pages or blocks as a project content asset,
            // GetReferencedContent method wouldn't know about that. So the following code changes
            // wrting for that purpose.
            var referencedContentIds = new List<ContentReference>();
            foreach (var id in idList)
            {
                var currentContent = _contentRepository.Get<IContent>(id);
                var eachGetReferencedContentIds =
                    TreeStoreHelper.GetReferencedContent(currentContent, _contentRepository, masterLanguageSelector,
                        new List<ContentReference>());
                referencedContentIds.AddRange(eachGetReferencedContentIds);
            }
            
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();
            if (referencedContentIds.Any())
            {
                var referenceList = _contentRepository
                    .GetItems(referencedContentIds.ToList(), masterLanguageSelector).Where(c =>
                        c is PageData pageData && pageData.ContentLink.ID != ContentReference.WasteBasket.ID &&
                        pageData.ContentLink != ContentReference.RootPage &&
                        pageData.ContentLink.ID != 0).Select(c =>
                        c.GetContentDataLastVersion<ContentData>(project?.SourceLanguage)).ToList();
                returnList.AddRange(referenceList.Select(x =>
                    x.RelatedTreeNode(_contentRepository, masterLanguageSelector, availableLanguages)));
            }

            var returnResult = new ResultModel()
            {
                Result = returnList
            };

            return Rest(returnResult);
        }

        /// <summary>
        /// The method handles two different requests, one of them is to get nodes of the given blocks when
        /// user clicks on language button. The second one to fetch next level block nodes when the user clicks
        /// on a node which has children
        /// </summary>
        /// <param name="entity">ids separated by underscore with project Id, or nodeId and projectId separated by
        /// question mark. If the request is another type then the entity will be the filter query in JSON</param>
        /// <returns></returns>
        public RestResult Post(string entity)
        {
            // the convert is needed because the server converter can not handle the dynamic entity

            var parameters = entity.Replace('?', ';').Split(';');
            
            if (parameters.Any(x => x.Contains("GetBlockNodes")))
            {
                var idsList = string.Join(";", parameters.Where(x => !x.Contains("GetBlockNodes") && x != parameters[parameters.Length - 2]));
                var test = new BlockTreeDto()
                {
                    Ids = idsList,
                    ProjectId = parameters[parameters.Length - 2]
                };

                return GetBlockNodes(test);
            }

            var nodeId = int.Parse(parameters[0]);
            var projectId = int.Parse(parameters[1]);

            var project = _contentRepository.Get<TranslationProject>(new ContentReference(projectId));
            var masterLanguageSelector = new LanguageSelector(project.SourceLanguage ?? "en");
            var availableLanguages = TreeStoreHelper.GetAvailableLanguagesCodeArray();

            IContent siblings = _contentRepository.Get<IContent>(new ContentReference(nodeId));
            var siblingList = _contentRepository.GetChildren<IContent>(new ContentReference(nodeId), masterLanguageSelector).ToList();

            var siblingsList = new List<IContent>() { siblings };
            foreach (var sibling in siblingList)
            {
                siblingsList.Add(sibling);
                var children = _contentRepository.GetChildren<IContent>(sibling.ContentLink, masterLanguageSelector)
                    .ToList();
                if (children.Any())
                {
                    TreeStoreHelper.GetChildrenContent(children, siblingsList, _contentRepository,
                        masterLanguageSelector);
                }
            }

            IEnumerable<IContent> translationProjectAssets = null;
            if (project.Content != null)
            {
                translationProjectAssets =
                    project.Content.Items.Select(x => _contentRepository.Get<IContent>(x.ContentLink, masterLanguageSelector));
            }
            else
            {
                translationProjectAssets = new List<IContent>();
            }

            var returnResult = new ResultModel()
            {
                Result = siblingsList.Where(c => c is BlockData)
                    .Select(x => x.BlockTreeNode(_contentRepository, translationProjectAssets, masterLanguageSelector, availableLanguages))
            };
            
            return Rest(returnResult);
        }
    }
}
