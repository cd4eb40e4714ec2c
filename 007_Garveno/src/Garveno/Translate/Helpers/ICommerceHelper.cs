/*
 * Contract for resolving content references by id, finding root and asset-root links, and
 * searching content by text in a given language.
 */
using System.Collections.Generic;
using System.Web;
using EPiServer;
using EPiServer.Core;

namespace Garveno.Translate.Helpers
{
    public interface ICommerceHelper
    {
        ContentReference GetContentReference(int id);

        ContentReference GetRootLink();

        ContentReference GetForAssetRootReference();

        IList<ContentData> DoSearch(string searchString, LanguageSelector languageSelector);
    }
}
