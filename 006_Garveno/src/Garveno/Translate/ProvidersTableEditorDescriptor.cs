/*
 * Configures the grid editor used for lists of LionProvider rows. ModifyMetadata first hides the
 * derived Fullname and ProviderId columns. It then copies the descriptor's base editor settings
 * onto the metadata through ModifyMetadataa. Finally it writes the item type, commands,
 * delete-confirmation and drag-sort settings, and a column list into the editor configuration.
 * Each of those configuration keys is replaced only when the configuration already contains it, so
 * that last step never adds a key.
 */
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Translate
{
    [EditorDescriptorRegistration(TargetType = typeof(IList<LionProvider>))]
    public class ProvidersTableEditorDescriptor : CollectionEditorDescriptor<LionProvider>
    {
        /// <summary>
        /// The order matters: column exclusions are set first, then the base settings are applied,
        /// and only then are the existing configuration entries replaced with GridDefinition
        /// values.
        /// </summary>
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // GridDefinition is instance state that outlives a single call, so these checks stop
            // repeated calls from adding the same column names twice.
            if (!GridDefinition.ExcludedColumns.Contains("Fullname"))
            {
                GridDefinition.ExcludedColumns.Add("Fullname");
            }
            if (!GridDefinition.ExcludedColumns.Contains("ProviderId"))
            {
                GridDefinition.ExcludedColumns.Add("ProviderId");
            }
            // The key checks below only replace existing entries, so they act on whatever
            // configuration this call has already put in place.
            ModifyMetadataa(metadata, attributes);
            // Overriding original CollectionEditorDescriptor options due to error with type resolving
            if (metadata.EditorConfiguration.ContainsKey("itemType"))
            {
                // The value written is the type's full name string,
                // Garveno.Translate.LionProvider.
                metadata.EditorConfiguration["itemType"] = typeof(LionProvider).FullName;
            }

            if (metadata.EditorConfiguration.ContainsKey("commands"))
            {
                metadata.EditorConfiguration["commands"] = GridDefinition.Commands;
            }

            // These four settings are always written into GridSettings, but they reach the client
            // only if a gridSettings key already exists.
            GridDefinition.GridSettings["useDeleteWithConfirmation"] = GridDefinition.UseDeleteWithConfirmation;
            GridDefinition.GridSettings["deleteConfirmationMessage"] = GridDefinition.DeleteConfirmationMessage;
            GridDefinition.GridSettings["deleteConfirmationTitle"] = GridDefinition.DeleteConfirmationTitle;
            GridDefinition.GridSettings["dndDisabled"] = GridDefinition.DisableDndSorting;

            if (metadata.EditorConfiguration.ContainsKey("gridSettings"))
            {
                metadata.EditorConfiguration["gridSettings"] = GridDefinition.GridSettings;
            }

            if (GridDefinition.AutoGenerate)
            {
                if (metadata.EditorConfiguration.ContainsKey("excludedColumns"))
                {
                    metadata.EditorConfiguration["excludedColumns"] = GridDefinition.ExcludedColumns;
                }
            }
            else
            {
                if (metadata.EditorConfiguration.ContainsKey("includedColumns"))
                {
                    metadata.EditorConfiguration["includedColumns"] = GridDefinition.IncludedColumns;
                }
            }

            if (metadata.EditorConfiguration.ContainsKey("generateColumns"))
            {
                metadata.EditorConfiguration["generateColumns"] = GridDefinition.AutoGenerate;
            }
        }
        /// <summary>
        /// Applies the descriptor defaults without overriding the metadata. Each value is copied
        /// only where the metadata's own value is null.
        /// </summary>
        private void ModifyMetadataa(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            metadata.ClientEditingClass = metadata.ClientEditingClass ?? ClientEditingClass;
            metadata.ClientEditingPackage = metadata.ClientEditingPackage ?? ClientEditingPackage;
            metadata.LayoutClass = metadata.LayoutClass ?? LayoutClass;
            metadata.InitialValue = metadata.InitialValue ?? DefaultValue;
            SetEditorConfiguration(metadata);
            SetOverlayConfiguration(metadata);
            metadata.SelectionFactoryType = metadata.SelectionFactoryType ?? SelectionFactoryType;
            // The allowed-type and drag-and-drop settings are skipped entirely when AllowedTypes
            // is null.
            if (AllowedTypes != null)
            {
                AssignAllowedTypesSettings(metadata);
            }
        }

        private void AssignAllowedTypesSettings(ExtendedMetadata metadata)
        {
            // Produces lower-cased full type names. The query is lazy, so it is evaluated again
            // wherever the stored value is enumerated.
            var typesNames = AllowedTypes.Select(a => a.FullName.ToLowerInvariant());
            metadata.EditorConfiguration["AllowedTypes"] = typesNames;
            if (!string.IsNullOrEmpty(AllowedTypesFormatSuffix))
            {
                ((DisplayMetadata)metadata).AdditionalValues["TypesFormatSuffix"] = AllowedTypesFormatSuffix;
                // With the suffix "link", "my.type" becomes "my.type.link" for drag-and-drop. The
                // AllowedTypes entry keeps the plain names because it was stored before this
                // reassignment.
                typesNames = typesNames.Select(a => a + "." + AllowedTypesFormatSuffix);
            }

            // The editor and the overlay receive the same sequence, so both accept the same
            // dropped types.
            metadata.EditorConfiguration["AllowedDndTypes"] = typesNames;
            metadata.OverlayConfiguration["AllowedDndTypes"] = typesNames;
            // The source and target property names are each set only when they are non-empty, and
            // they go into both the editor and the overlay configuration.
            if (!string.IsNullOrEmpty(DndSourcePropertyName))
            {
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
