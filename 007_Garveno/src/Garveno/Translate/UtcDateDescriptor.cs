/*
 * Gives DateTime and nullable DateTime properties with the "ExactTime" hint the
 * workspace/editors/utcdateeditor widget. The rest of the metadata handling comes from
 * DateTimeEditorDescriptor.
 */
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using System;
using System.Collections.Generic;

namespace Garveno.Translate
{
	/// <summary>
	/// Modifies the editor for DateTime properties with the ExactTime UI hint.
	/// </summary>
	[EditorDescriptorRegistration(TargetType = typeof(DateTime?), UIHint = "ExactTime")]
	[EditorDescriptorRegistration(TargetType = typeof(DateTime), UIHint = "ExactTime")]
	public class UtcDateDescriptor : DateTimeEditorDescriptor
	{
		public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
		{
			// Set on every call, before the base method runs, so this client class replaces the
			// base date editor class.
			this.ClientEditingClass = "workspace/editors/utcdateeditor";
			base.ModifyMetadata(metadata, attributes);
		}
	}
}
