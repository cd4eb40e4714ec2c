/*
 * Implements ICommerceHelper so that every lookup yields nothing: references come back empty and
 * searches return an empty list, while the asset-root query returns the current system
 * definition's content assets root.
 */
using Garveno.Translate.Helpers;
using EPiServer.Core;
using System.Collections.Generic;
using EPiServer.Web;
using EPiServer.Framework.Localization;
// ReSharper disable once CheckNamespace
namespace FenbeRio.EPiServer75.Workspace.Helpers
{
    public class CommerceHelper : ICommerceHelper
    {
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
        /// Both the search string and the language selector are ignored.
        /// </summary>
        public IList<ContentData> DoSearch(string searchString, LanguageSelector languageSelector)
        {
            return new List<ContentData>();
        }
    }
}
