/*
 * Connects string properties that carry the contenttypetreeeditor UI hint to a client-side editing
 * widget under the workspace editors path.
 */
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = ContentTypeTreeDescriptor.UIHint)]
    public class ContentTypeTreeDescriptor : EditorDescriptor
    {
        /// <summary>
        /// The registration attribute reads this constant, so a property must use exactly this
        /// value as its UI hint.
        /// </summary>
        public const string UIHint = @"contenttypetreeeditor";

        public ContentTypeTreeDescriptor()
        {
            ClientEditingClass = "workspace/editors/contenttypetreeeditor/contenttypetreeeditor";
        }
    }
}
