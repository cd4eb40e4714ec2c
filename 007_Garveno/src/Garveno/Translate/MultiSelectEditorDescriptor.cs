using System.Linq;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using System.ComponentModel.DataAnnotations;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
	/// <summary>
	/// A descriptor which lets you pick multiple items from a drop-down list.
	/// </summary>
	[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = MultiSelectEditorDescriptor.UIHint)]
	public class MultiSelectEditorDescriptor : EditorDescriptor
	{
		public const string UIHint = "MultiSelectEditor";

		public bool EnableContextualContent => true;

		public MultiSelectEditorDescriptor() : base()
		{
			ClientEditingClass = "workspace/editors/MultiSelectEditor";
		}
	}
}
