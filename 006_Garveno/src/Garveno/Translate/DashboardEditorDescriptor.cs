using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
    /// <summary>
    /// Properties of type string with UI hint "garvenodashboard" use the dashboard widget.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "garvenodashboard")]
    public class DashboardEditorDescriptor : EditorDescriptor
    {
        public DashboardEditorDescriptor()
        {
            ClientEditingClass = "workspace/dashboard";
        }
    }
}
