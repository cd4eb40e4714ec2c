/*
 * Maps string properties marked with the "garvenodashboard" UI hint to the client-side
 * "workspace/dashboard" widget in edit mode.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using System.ComponentModel.DataAnnotations;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
	[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "garvenodashboard")]
	public class DashboardEditorDescriptor : EditorDescriptor
	{
		public DashboardEditorDescriptor()
		{
			ClientEditingClass = "workspace/dashboard";
		}
	}
}
