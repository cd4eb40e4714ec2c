/*
 * Configures the CMS grid editor for lists of LionProvider. ModifyMetadata first hides the
 * computed ProviderId and Fullname columns. It then runs ModifyMetadataa, which copies the
 * descriptor's client class, layout, default value, editor and overlay settings and allowed-type
 * settings onto the metadata. Finally it overwrites selected EditorConfiguration entries with the
 * grid definition's commands, settings and column lists. base.ModifyMetadata is not called, so
 * this class alone decides what the metadata receives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.Properties;
using System.Linq.Expressions;
using System.Web.Mvc;
using EPiServer.Shell.ObjectEditing; 

using EPiServer.Shell.Modules;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Images;
using EPiServer.Shell.Web.Mvc.Html;
namespace Garveno.Translate
{
    /// <summary>
    /// The registration applies to every IList&lt;LionProvider&gt; property, the value type of
    /// LionProviderCollectionProperty.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(IList<LionProvider>))]
    public class ProvidersTableNEditorDescriptor : CollectionEditorDescriptor<LionProvider>
    {
       

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // ExcludedColumns lives on the descriptor instance. The Contains checks stop a
            // repeated call from adding the same name twice.
            if (!GridDefinition.ExcludedColumns.Contains("Fullname"))
            {
                GridDefinition.ExcludedColumns.Add("Fullname");
            }
            if (!GridDefinition.ExcludedColumns.Contains("ProviderId"))
            {
                GridDefinition.ExcludedColumns.Add("ProviderId");
            }
            // This runs before the key checks below. Those checks only overwrite keys that already
            // exist after this step; they never add new ones.
            ModifyMetadataa(metadata, attributes);

            if (metadata.EditorConfiguration.ContainsKey("itemType"))
            {
                // The item type is set to LionProvider's full name, replacing whatever value
                // ModifyMetadataa copied in.
                metadata.EditorConfiguration["itemType"] = typeof(LionProvider).FullName; 
            }
            if (metadata.EditorConfiguration.ContainsKey("commands"))
            {
                metadata.EditorConfiguration["commands"] = this.GridDefinition.Commands;
            }
            // These four settings are written into GridSettings before it is copied to the
            // metadata. That way the client receives the delete-confirmation and drag-and-drop
            // options.
            this.GridDefinition.GridSettings["useDeleteWithConfirmation"] = this.GridDefinition.UseDeleteWithConfirmation;
            this.GridDefinition.GridSettings["deleteConfirmationMessage"] = this.GridDefinition.DeleteConfirmationMessage;
            this.GridDefinition.GridSettings["deleteConfirmationTitle"] = this.GridDefinition.DeleteConfirmationTitle;
            this.GridDefinition.GridSettings["dndDisabled"] = this.GridDefinition.DisableDndSorting;
            if (metadata.EditorConfiguration.ContainsKey("gridSettings"))
            {
                metadata.EditorConfiguration["gridSettings"] = this.GridDefinition.GridSettings;
            }
            if (this.GridDefinition.AutoGenerate)
            {
                if (metadata.EditorConfiguration.ContainsKey("excludedColumns"))
                {
                    metadata.EditorConfiguration["excludedColumns"] = this.GridDefinition.ExcludedColumns;
                }
            }
            else if (metadata.EditorConfiguration.ContainsKey("includedColumns"))
            {
                metadata.EditorConfiguration["includedColumns"] = this.GridDefinition.IncludedColumns;
            }
            if (metadata.EditorConfiguration.ContainsKey("generateColumns"))
            {
                metadata.EditorConfiguration["generateColumns"] = this.GridDefinition.AutoGenerate;
            }
        }

        /// <summary>
        /// Each ?? keeps a value the metadata already has, for example from attributes on the
        /// property, and falls back to the descriptor's value only when that is null.
        /// </summary>
        private void ModifyMetadataa(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
           
            metadata.ClientEditingClass = (metadata.ClientEditingClass ?? ClientEditingClass);
            metadata.ClientEditingPackage = (metadata.ClientEditingPackage ?? ClientEditingPackage);
            metadata.LayoutClass = (metadata.LayoutClass ?? LayoutClass);
            metadata.InitialValue = (metadata.InitialValue ?? DefaultValue);
            SetEditorConfiguration(metadata);
            SetOverlayConfiguration(metadata);
            metadata.SelectionFactoryType = (metadata.SelectionFactoryType ?? SelectionFactoryType);

            // When AllowedTypes is null, no allowed-type or drag-and-drop keys are written at all.
            if (AllowedTypes != null)
            {
                AssignAllowedTypesSettings(metadata);
            }
        }

        private void AssignAllowedTypesSettings(ExtendedMetadata metadata)
        {
            // These names are lower-cased full type names. The sequence is lazy LINQ, so it is
            // evaluated each time the client configuration reads it.
            IEnumerable<string> allowedDndTypes = AllowedTypes.Select(a => a.FullName.ToLowerInvariant());
            metadata.EditorConfiguration["AllowedTypes"] = allowedDndTypes;
            if (!string.IsNullOrEmpty(base.AllowedTypesFormatSuffix))
            {
                // With the suffix "x", a type "a.b" becomes "a.b.x" in the drag-and-drop lists.
                // The "AllowedTypes" entry keeps the unsuffixed sequence assigned above.
                metadata.AdditionalValues["TypesFormatSuffix"] = base.AllowedTypesFormatSuffix;
                allowedDndTypes = (from a in allowedDndTypes
                                   select a + "." + base.AllowedTypesFormatSuffix);
            }
            metadata.EditorConfiguration["AllowedDndTypes"] = allowedDndTypes;
            metadata.OverlayConfiguration["AllowedDndTypes"] = allowedDndTypes;
            if (!string.IsNullOrEmpty(DndSourcePropertyName))
            {
                // The source and target property names are written to both the editor and the
                // overlay configuration, and only when they are non-empty.
                metadata.EditorConfiguration["dndSourcePropertyName"] = DndSourcePropertyName;
                metadata.OverlayConfiguration["dndSourcePropertyName"] = DndSourcePropertyName;
            }
            if (!string.IsNullOrEmpty(DndTargetPropertyName))
            {
                metadata.EditorConfiguration["dndTargetPropertyName"] = DndTargetPropertyName;
                metadata.OverlayConfiguration["dndTargetPropertyName"] = DndTargetPropertyName;
            }
           
        }
    }
}
