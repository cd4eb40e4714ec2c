/*
 * Declares commerce lookups that turn an id into a content reference, give optional root
 * references, and search content by text within a language selector.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace FenbeRio.Optimizely.Workspace.Helpers;

public interface ICommerceHelper
{
    ContentReference GetContentReference(int id);
    /// <summary>
    /// The nullable return types allow no reference to be returned.
    /// </summary>
    ContentReference? GetRootLink();
    ContentReference? GetForAssetRootReference();
    IList<ContentData> DoSearch(string searchString, LanguageSelector languageSelector);
}
