/*
 * Attribute that, once MVC creates a property's metadata, switches the CMS editor to the
 * SelectRadio client module, which is fed by the given selection factory type.
 */
using EPiServer.Shell.ObjectEditing;
using System;
using System.Security;
using System.Web.Mvc;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SelectRadioGroupAttribute : Attribute, IMetadataAware
    {
        public void OnMetadataCreated(ModelMetadata metadata)
        {
            // Other metadata types are ignored.
            if (!(metadata is ExtendedMetadata extendedMetadata)) { return; }

            extendedMetadata.ClientEditingClass = "workspace/editors/SelectRadio";
            extendedMetadata.SelectionFactoryType = SelectionFactoryType;
        }

        public virtual Type SelectionFactoryType { get; set; }
    }
}
