/*
 * Supplies the two choices for the auto-publish setting, each with the same string as text and
 * value; LionSchedulePublishJob compares these exact strings, so rewording one changes which
 * publish rule applies.
 */
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class AutoPublishSelectionFactory:EPiServer.Shell.ObjectEditing.ISelectionFactory
    {
        public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(EPiServer.Shell.ObjectEditing.ExtendedMetadata metadata)
        {
            var items =new List<EPiServer.Shell.ObjectEditing.SelectItem>
            {
                new EPiServer.Shell.ObjectEditing.SelectItem{Text = "When any language is imported", Value = "When any language is imported"},
                new EPiServer.Shell.ObjectEditing.SelectItem{Text = "When all languages are imported",Value ="When all languages are imported"}
            };

            return items;
        }
    }
}
