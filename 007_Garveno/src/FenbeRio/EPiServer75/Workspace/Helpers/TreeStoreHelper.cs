/*
 * Walks EPiServer content trees and reference graphs into flat lists. The two child walkers are
 * depth-first and pre-order: each item is appended before its descendants, and the caller's result
 * list is filled in place and also returned. The reference walker shares one visited list across
 * its recursion, so each content ID is followed once. The language helpers read the enabled
 * branches from the service locator's ILanguageBranchRepository.
 */
using Castle.Components.DictionaryAdapter;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.ServiceLocation;
using Garveno.Translate.Helpers;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace FenbeRio.EPiServer75.Workspace.Helpers
{
    public static class TreeStoreHelper
    {
        /// <summary>
        /// The caller must supply the result list. Children are fetched for every visited item, so
        /// a tree of n nodes costs n repository calls.
        /// </summary>
        public static IEnumerable<ContentData> GetChildrenPageData(List<ContentData> children, List<ContentData> result,
            IContentRepository contentRepository, LanguageSelector languageSelector)
        {
            foreach (var child in children)
            {
                result.Add(child);

                // Each child must implement IContent, or this explicit cast throws.
                var childChildren = contentRepository.GetChildren<ContentData>(((IContent)child).ContentLink, languageSelector).ToList();
                if (childChildren.Any())
                    GetChildrenPageData(childChildren, result, contentRepository, languageSelector);
            }

            return result;
        }

        public static IEnumerable<IContent> GetChildrenContent(List<IContent> children, List<IContent> result,
            IContentRepository contentRepository, LanguageSelector languageSelector)
        {
            foreach (var child in children)
            {
                result.Add(child);

                var childChildren = contentRepository.GetChildren<IContent>(child.ContentLink, languageSelector).ToList();
                if (childChildren.Any())
                    GetChildrenContent(childChildren, result, contentRepository, languageSelector);
            }

            return result;
        }

        public static IList<EPiServer.Core.ContentReference> GetReferencedContent(IContent parent,
            IContentRepository contentRepository, LanguageSelector languageSelector, List<ContentReference> alreadyReferencedBlocks)
        {
            var allReferences = new EditableList<ContentReference>();
            var returnReferences = new EditableList<ContentReference>();

            ConnectorHelper.GetPropertiesList(parent as ContentData, parent.ContentLink.ID, languageSelector,
                allReferences, string.Empty, false);
            foreach(var reference in allReferences)
            {
                // The visited check compares only the ID. Marking a reference before recursing
                // stops a cycle back to it. Example: A references B and B references C, so A gives
                // [B, C].
                if (!alreadyReferencedBlocks.Any(cr => cr.ID == reference.ID))
                {
                    alreadyReferencedBlocks.Add(reference);
                    returnReferences.Add(reference);
                    // The visited list is the same object throughout, so later branches skip
                    // anything an earlier branch already took.
                    var sub = GetReferencedContent(contentRepository.Get<IContent>(reference), contentRepository, languageSelector, alreadyReferencedBlocks);
                    returnReferences.AddRange(sub);
                    alreadyReferencedBlocks.AddRange(sub);
                }
            }

            return returnReferences;
        }

        public static string[] GetAvailableLanguagesCodeArray()
        {
            return GetAvailableLanguages().Select(lb => lb.LanguageID).ToArray();
        }

        public static IList<LanguageBranch> GetAvailableLanguages()
        {
            return ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled();
        }
    }
}
