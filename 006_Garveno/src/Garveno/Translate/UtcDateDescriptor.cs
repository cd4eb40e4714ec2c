/*
 * Makes DateTime and nullable DateTime properties with the ExactTime UI hint use a custom client
 * date editor, while keeping all other standard date editor metadata.
 */
using System;
using System.Collections.Generic;
using EPiServer.Shell;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Garveno.Translate
{
    [EditorDescriptorRegistration(TargetType = typeof(DateTime?), UIHint = "ExactTime")]
    [EditorDescriptorRegistration(TargetType = typeof(DateTime), UIHint = "ExactTime")]
    public class UtcDateDescriptor : DateTimeEditorDescriptor
    {
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // Set before the base call, so the base sees this client class when it fills in the
            // metadata.
            ClientEditingClass = "workspace/editors/utcdateeditor";
            base.ModifyMetadata(metadata, attributes);
        }
    }
}
