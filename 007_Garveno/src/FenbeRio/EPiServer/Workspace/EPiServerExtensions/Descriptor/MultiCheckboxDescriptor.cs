/*
 * Registers an editor descriptor so that string properties carrying the MultiCheckboxEditor UI
 * hint are edited in the CMS through the named client-side multi-checkbox module.
 */
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions.Descriptor
{
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = UIHint)]
    public class MultiCheckboxDescriptor : EditorDescriptor
    {
        public const string UIHint = "MultiCheckboxEditor";

        public MultiCheckboxDescriptor()
        {
            ClientEditingClass = "workspace/editors/multicheckbox/multicheckboxeditor";
        }

        public bool EnableContextualContent => true;
    }
}
