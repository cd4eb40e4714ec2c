/*
 * Collects nested content and builds tree nodes of related or descendant content for a job, as
 * well as property-type trees, and saves restricted properties.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Garveno.Translate;

public interface ILionStorageService
{
    /// <summary>
    /// result defaults to null when the caller does not pass a list.
    /// </summary>
    List<IContent> GetNestedContents(IContentData content, LanguageSelector languageSelector, List<IContent> result = null);
    IList<TreeNode> GetRelatedContentNodes(int id, int jobId, string option = null);
    IList<TreeNode> GetDescendentAndRelatedContentNodes(int id, int jobId, string option = null);
    IList<LionTypeNodeModel> GetTreePropertyTypeNodes(int id);
    void SaveRestrictProperties(LionJobRequestDto dto);
}
