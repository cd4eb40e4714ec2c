/*
 * Connects string properties that carry the multiselecteditor UI hint to a client-side
 * multi-select widget.
 */
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = MultiSelectEditorDescriptor.UIHint)]
    public class MultiSelectEditorDescriptor : EditorDescriptor
    {
        /// <summary>
        /// The registration attribute reads this constant, so the hint string is defined in only
        /// one place.
        /// </summary>
        public const string UIHint = @"multiselecteditor";

        public bool EnableContextualContent
        {
            get { return true; }
        }

        public MultiSelectEditorDescriptor()
        {
            ClientEditingClass = "workspace/editors/multiselecteditor";
        }
    }
}
