/*
 * Implements ICommerceHelper, but only GetForAssetRootReference reads live site state; every other
 * member ignores its arguments and returns a fixed value. Each fixed result is
 * ContentReference.EmptyReference, an empty string, a new empty list, the literal "ContentData" or
 * null, so callers must handle both empty and null results.
 */
using System;
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Web;
using Garveno.Translate;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Optimizely.Workspace.Helpers;

namespace FenbeRio.Workspace.Helpers
{
    public class CommerceHelper : ICommerceHelper
    {
        /// <summary>
        /// The id is ignored, so the result is always EmptyReference; callers should test for an
        /// empty reference, not null.
        /// </summary>
        public ContentReference GetContentReference(int id)
        {
            return ContentReference.EmptyReference;
        }

        public ContentReference GetRootLink()
        {
            return ContentReference.EmptyReference;
        }

        /// <summary>
        /// Returns the content assets root of the current SystemDefinition, not a catalog root.
        /// </summary>
        public ContentReference GetForAssetRootReference()
        {
            return SystemDefinition.Current.ContentAssetsRoot;
        }

        /// <summary>
        /// Builds a new empty list on each call and never returns null, so callers can enumerate it
        /// directly.
        /// </summary>
        public IList<ContentData> DoSearch(string searchString, LanguageSelector languageSelector)
        {
            return new List<ContentData>();
        }
        
        public static string GetCommerceAbsoluteContentLink(IContentRepository contentRepository,
                                                     Garveno.Translate.Workspace workspace,
                                                     Guid contentGuid,
                                                     string targetLanguage)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns null rather than an empty array, so callers must check before indexing or
        /// looping.
        /// </summary>
        public static string[] GetCommerceContentId(IContent content)
        {
            return null;
        }

        public static string GetCommerceItemDisplayName(IContentRepository repository, IContentData contentData, 
            string targetLang, bool displayCodeForCommerceNode = false)
        {
            return string.Empty;
        }

        /// <summary>
        /// Yields "ContentData" for any input, including null.
        /// </summary>
        public static string GetSourceContentTypeString(ContentData contentData)
        {
            return "ContentData";
        }

        public IEnumerable<ISelectItem> GetSelections(CommerceAssetType commerceType)
        {
            return new List<ISelectItem>();
        }

        /// <summary>
        /// Returns null, not an empty dictionary, as do the three entry-listing methods below.
        /// </summary>
        public Dictionary<string, List<string>> GetCatalogAvailableLanguages(IContentRepository repository,
            ContentReference contentReference)
        {
            return null;
        }

        public IEnumerable<ContentData> ListVariations(IContentRepository repository, TranslationProject translationProject, ContentReference referenceToProduct)
        {
            return null;
        }

        public IEnumerable<ContentData> BundleEntries(IContentRepository repository, TranslationProject translationProject, ContentReference referenceToProduct)
        {
            return null;
        }

        public IEnumerable<ContentData> PackageEntries(IContentRepository repository, TranslationProject translationProject, ContentReference referenceToProduct)
        {
            return null;
        }
    }
}
