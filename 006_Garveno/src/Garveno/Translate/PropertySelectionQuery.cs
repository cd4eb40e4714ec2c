/*
 * Supplies the autocomplete options for a property picker. Each option pairs a language-specific
 * property of a page or block type with the full name of that type. The list is built once, when
 * the service is constructed, from IContentTypeRepository. Properties that are already listed in
 * the first Workspace child of the root page can be removed from it. GetItems then filters the
 * list by text prefix, and GetItemByValue finds one item by its value.
 */
using EPiServer;
using System;
using System.Linq;
using System.Collections.Generic;

using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;

namespace Garveno.Translate
{
    [ServiceConfiguration(typeof(ISelectionQuery))]
    public class PropertySelectionQuery : ISelectionQuery
    {
        /// <summary>
        /// Filled once in the constructor and never refreshed, so content types or selections that
        /// change later are not reflected until a new instance is created.
        /// </summary>
        List<SelectItem> _items;
        public PropertySelectionQuery()
        {
            _items = GetSelections();
        }
        public IEnumerable<ISelectItem> GetItems(string query)
        {
            // Matches on a prefix of the displayed text and ignores case. "tit" finds "Title - X",
            // and an empty query returns every item, including the blank first entry when one
            // exists.
            return _items.Where(i => i.Text.StartsWith(query, StringComparison.OrdinalIgnoreCase));
        }

        public ISelectItem GetItemByValue(string value)
        {
            // Values have the form "PropertyName - Full.Type.Name". The comparison is exact, and
            // null is returned when nothing matches.
            return _items.FirstOrDefault(i => i.Value.Equals(value));
        }

        private List<SelectItem> GetSelections()
        {
            // Keeps only content types whose model derives from BlockData or PageData and drops
            // types that have no language-specific properties. For a property named Title with
            // edit caption "Heading" on My.Pages.Article, Text becomes "Heading -
            // My.Pages.Article" and Value becomes "Title - My.Pages.Article". When EditCaption is
            // null, the Name is used instead.
            return GetSelectItems(ServiceLocator.Current.GetInstance<IContentTypeRepository>().List()
                .Where(x => typeof(BlockData).IsAssignableFrom(x.ModelType) || typeof(PageData).IsAssignableFrom(x.ModelType)).ToList()
                .Select(c => new
                {
                    c,
                    listOfLanguageSpecificProperties = (c.PropertyDefinitions.Where(x => x.LanguageSpecific))?.ToList()
                }).Where(a => a.listOfLanguageSpecificProperties.Any())
                .SelectMany(a => a.listOfLanguageSpecificProperties, (a, prop) => new { a, prop })
                  .Select(a => new { a, displayName = a.prop.EditCaption ?? a.prop.Name })
                  .Select(a => new SelectItem()
                  {
                      Text = $"{a.displayName} - {a.a.a.c.ModelType.FullName}",
                      Value = $"{a.a.prop.Name} - {a.a.a.c.ModelType.FullName}"
                  }).ToList());
        }

        private static List<SelectItem> GetSelectItems(List<SelectItem> items)
        {
            // Only the first Workspace child of the root page is consulted. When there is none,
            // selectedProperties stays null and no items are removed.
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(EPiServer.Core.ContentReference.RootPage)?.FirstOrDefault();
            List<string> selectedProperties = workspace?.ContentDataRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();

            // The blank entry lets the editor choose nothing. It is returned on the empty-input
            // path and the filtered path, but not on the unfiltered path.
            var _items = new List<SelectItem> { new SelectItem { Text = string.Empty, Value = string.Empty } };
            if (items == null || !items.Any())
            {
                return _items;
            }
            if (selectedProperties != null && selectedProperties.Any())
            {
                // Drops every item whose Value exactly equals an already selected property name,
                // using ordinal string comparison, and copies the remaining items into new
                // instances after the blank entry.
                _items.AddRange(items?.Where(p => selectedProperties.All(s => s != p.Value.ToString()))?.Select(item => new SelectItem
                {
                    Text = item.Text,
                    Value = item.Value
                }));

                return _items;
            }
            else
            {
                // Returns the incoming list itself, with no blank entry added.
                return items;
            }
        }
    }
}
