/*
 * Supplies ICommerceHelper, plus a few static helpers, with fixed results. Every lookup returns an
 * empty reference, an empty list, an empty string or null. Only GetForAssetRootReference reads
 * live state, from SystemDefinition.Current.ContentAssetsRoot.
 * TreeStoreHelper.GetRelatedPagesForCommerce relies on GetCommerceContentId returning null, so it
 * falls back to each item's plain content ID.
 */
namespace FenbeRio.Workspace.Helpers
{
    using System;
    using System.Collections.Generic;

    using global::EPiServer;
    using global::EPiServer.Core;
    using global::EPiServer.Shell.ObjectEditing;
    using global::EPiServer.Web;

    using FenbeRio.EPiServer.Workspace.Models.Enum;

    using Garveno.Translate;
    using Garveno.Translate.Helpers;

    /// <summary>
    /// EPiServer don't support Commerce NOOP, so if we have commerce than use this class
    /// </summary>
    public class CommerceHelper : ICommerceHelper
    {
        /// <summary>
        /// The id argument is ignored, so every id maps to ContentReference.EmptyReference.
        /// </summary>
        public ContentReference GetContentReference(int id)
        {
            return ContentReference.EmptyReference;
        }

        public ContentReference GetRootLink()
        {
            return ContentReference.EmptyReference;
        }

        public ContentReference GetForAssetRootReference()
        {
            return SystemDefinition.Current.ContentAssetsRoot;
        }
        
        /// <summary>
        /// Returns a new empty list, so callers can enumerate the result without a null check.
        /// </summary>
        public IList<ContentData> DoSearch(string searchString, LanguageSelector languageSelector)
        {
            return new List<ContentData>();
        }

        public static string GetCommerceAbsoluteContentLink(IContentRepository contentRepository, Workspace workspace, Guid contentGuid, string targetLanguage)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns null rather than an empty array, which callers such as
        /// GetRelatedPagesForCommerce test for before choosing their own ID.
        /// </summary>
        public static string[] GetCommerceContentId(IContent content)
        {
            return null;
        }

        public static string GetCommerceItemDisplayName(IContentRepository repository, IContentData contentData, string targetLang, bool displayCodeForCommerceNode = false)
        {
            return string.Empty;
        }

        public static string GetSourceContentTypeString(ContentData contentData)
        {
            return "";
        }

        public IEnumerable<ISelectItem> GetSelections(CommerceAssetType commerceType)
        {
            return new List<ISelectItem>();
        }

        /// <summary>
        /// Unlike DoSearch and GetSelections, this and the three entry listers below return null,
        /// so a caller that enumerates the result must check for null first.
        /// </summary>
        public Dictionary<string, List<string>> GetCatalogAvailableLanguages(IContentRepository repository, ContentReference contentReference)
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
