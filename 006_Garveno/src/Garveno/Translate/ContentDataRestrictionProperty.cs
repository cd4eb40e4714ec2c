/*
 * A list entry holding one property name, which the editor fills through suggestions from
 * PropertySelectionQuery.
 */
using EPiServer.Shell.ObjectEditing;

namespace Garveno.Translate
{
    public class ContentDataRestrictionProperty
    {
        [AutoSuggestSelection(typeof(PropertySelectionQuery))]
        public virtual string PropertyName
        {
            get;
            set;
        }
    }
}
