/*
 * Connects string properties that carry the sendjobeditor UI hint to a client-side send-job
 * editing widget.
 */
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = SendJobDescriptor.UIHint)]
    public class SendJobDescriptor : EditorDescriptor
    {
        public const string UIHint = @"sendjobeditor";

        public SendJobDescriptor()
        {
            ClientEditingClass = "workspace/editors/sendjobeditor/sendjobeditor";
        }
    }
}
