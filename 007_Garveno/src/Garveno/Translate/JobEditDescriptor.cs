/*
 * Registers two client editors for string properties. The "contenttypetreeeditor" and
 * "sendjobeditor" UI hints each map to their own widget module path.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using System.ComponentModel.DataAnnotations;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
	[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "contenttypetreeeditor")]
	public class ContentTypeTreeDescriptor : EditorDescriptor
	{
		/// <summary>
		/// Repeats the literal used in the registration attribute, so model code can reference it.
		/// The two strings must stay equal.
		/// </summary>
		public const string UIHint = "contenttypetreeeditor";
		public ContentTypeTreeDescriptor()
		{
			ClientEditingClass = "workspace/editors/contenttypetreeeditor/contenttypetreeeditor";
		}
	}
	[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "sendjobeditor")]
	public class SendJobDescriptor : EditorDescriptor
	{
		public const string UIHint = "sendjobeditor";
		public SendJobDescriptor()
		{
			ClientEditingClass = "workspace/editors/sendjobeditor/sendjobeditor";
		}
	}
}
