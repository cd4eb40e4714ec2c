/*
 * Registers an editor for string properties tagged with the "ProviderSelectionEditor" UI hint,
 * rendering them with the client-side "workspace/editors/ProviderSelection" widget.
 */
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = UIHint)]
    public class TranslationProviderSelectEditor : EditorDescriptor
    {
        public const string UIHint = "ProviderSelectionEditor";

        public TranslationProviderSelectEditor()
        {
            ClientEditingClass = "workspace/editors/ProviderSelection";
        }

        public bool EnableContextualContent => true;
    }
}
