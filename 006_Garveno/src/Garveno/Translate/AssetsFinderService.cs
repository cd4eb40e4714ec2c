/*
 * Finds translation projects and their assets stored as children of a workspace content item,
 * caching asset IDs against content IDs in memory. GetByAssetId checks the cache first; on a miss,
 * FindAssetInDatabase walks the workspace's projects, skips those already marked as indexed, and
 * caches each unseen asset until the requested one appears. The cache and the indexed-project list
 * persist for the life of the instance, and nothing here removes entries.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using EPiServer;
using EPiServer.Core;

namespace Garveno.Translate
{
    public class AssetsFinderService
    {
        private IContentRepository _contentRepository;
        private readonly ContentReference _workspaceLink;
        private Dictionary<string, int> _translationAssetsDictionary;
        /// <summary>
        /// A project is marked only after all its assets are scanned, so an early return leaves it
        /// unmarked and it is scanned again on a later miss.
        /// </summary>
        private List<int> _indexedProjects = new List<int>();

        public AssetsFinderService(IContentRepository contentRepository, ContentReference workspaceLink)
        {
            _contentRepository = contentRepository;
            _workspaceLink = workspaceLink;
            _translationAssetsDictionary = new Dictionary<string, int>(100);
        }

        public TranslationProject ProjectExists(string jobId)
        {
            if (jobId.IsNullOrEmpty())
            {
                return null;
            }

            // Returns the first matching project, or null when none matches or jobId is null or
            // empty.
            return _contentRepository.GetChildren<TranslationProject>(this._workspaceLink).FirstOrDefault(x => x.JobId == jobId);
        }

        public TranslationProjectAsset GetByAssetId(string assetId)
        {
            if (string.IsNullOrEmpty(assetId))
            {
                return null;
            }

            ContentReference assetReference;

            if (!_translationAssetsDictionary.ContainsKey(assetId))
            {
                assetReference = FindAssetInDatabase(assetId);
            }
            else
            {
                assetReference = new ContentReference(_translationAssetsDictionary[assetId]);
            }

            // EmptyReference signals that the database search found nothing.
            if (assetReference != ContentReference.EmptyReference)
            {
                return _contentRepository.Get<TranslationProjectAsset>(assetReference);
            }

            return null;
        }

        private ContentReference FindAssetInDatabase(string assetId)
        {
            var translationProjects = _contentRepository.GetChildren<TranslationProject>(this._workspaceLink);

            foreach (var translationProject in translationProjects)
            {
                if (!_indexedProjects.Contains(translationProject.ContentLink.ID))
                {
                    var translationAssets = _contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink);
                    foreach (var translationAsset in translationAssets)
                    {
                        if (!_translationAssetsDictionary.ContainsKey(translationAsset.AssetID))
                        {
                            _translationAssetsDictionary.Add(translationAsset.AssetID, translationAsset.ContentLink.ID);
                            // The match is tested only for newly cached assets, because an asset
                            // already in the cache would have been served without searching.
                            if (assetId == translationAsset.AssetID)
                            {
                                return translationAsset.ContentLink;
                            }
                        }
                    }

                    _indexedProjects.Add(translationProject.ContentLink.ID);
                }
            }

            return ContentReference.EmptyReference;
        }
    }
}
