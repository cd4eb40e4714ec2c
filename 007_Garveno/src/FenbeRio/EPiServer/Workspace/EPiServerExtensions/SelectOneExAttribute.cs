/*
 * Attribute that, when MVC builds a property's metadata, points the CMS to the custom
 * SelectionEditorEx client editor and to the given selection factory for its options.
 */
using System;
using System.Web.Mvc;
using EPiServer.Shell.ObjectEditing;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SelectOneExAttribute : Attribute, IMetadataAware
    {
        public void OnMetadataCreated(ModelMetadata metadata)
        {
            // Metadata not of the CMS extended type is left unchanged.
            if (!(metadata is ExtendedMetadata extendedMetadata))
            {
                return;
            }

            extendedMetadata.ClientEditingClass = "workspace/editors/SelectionEditorEx";
            extendedMetadata.SelectionFactoryType = SelectionFactoryType;
        }

        public virtual Type SelectionFactoryType { get; set; }
    }
}
