using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;

namespace Garveno.Translate
{
    /// <summary>
    /// Applies to string properties tagged with the UIHint "garvenoasseterrologs".
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "garvenoasseterrologs")]
    public class AssetErrorLogsEditorDescriptor : EditorDescriptor
    {
        public AssetErrorLogsEditorDescriptor()
        {
            // Client-side editor module path; it must match a registered client script module.
            ClientEditingClass = "workspace/asseterrorlogs";
        }
    }
}
