/*
 * Adjusts how EPiServer's editing UI shows properties and content. The two attributes run while
 * display metadata for the property they decorate is built; each swaps in a custom client editor
 * and passes its selection factory type along. SiteMetadataExtender runs for content being edited.
 * For BasicContent whose content type matches the dashboard or error-log item under the root page,
 * it hides the Advanced and settings-panel groups. For a TranslationProject whose status has left
 * New, it locks editing except for a fixed set of fields.
 */
using FenbeRio.EPiServer.Workspace.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using EPiServer.Shell.ObjectEditing;
using EPiServer.ServiceLocation;
using EPiServer;
using EPiServer.Core;
using Garveno.Translate;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{
    /// <summary>
    /// Single-select variant: points the property at the workspace/editors/selectioneditorex client
    /// module.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SelectOneExAttribute : Attribute, IDisplayMetadataProvider, IMetadataDetailsProvider
    {
        /// <summary>
        /// Copied as is into the metadata; a null here gives the editor a null factory type.
        /// </summary>
        public virtual Type SelectionFactoryType { get; set; }

        public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
        {
            // The as cast gives null when the stored value is not an ExtendedMetadata, and the
            // attribute then leaves the metadata untouched.
            var extendedMetadata = context.DisplayMetadata.AdditionalValues["epi:extendedmetadata"] as ExtendedMetadata;
            if (extendedMetadata == null)
            {
                return;
            }
            extendedMetadata.ClientEditingClass = "workspace/editors/selectioneditorex";
            extendedMetadata.SelectionFactoryType = SelectionFactoryType;
        }
    }

    /// <summary>
    /// Same as SelectOneExAttribute, except the client module is workspace/editors/selectradio.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SelectRadioGroupAttribute : Attribute, IDisplayMetadataProvider, IMetadataDetailsProvider
    {
        public virtual Type SelectionFactoryType { get; set; }

        public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
        {
            var extendedMetadata = context.DisplayMetadata.AdditionalValues["epi:extendedmetadata"] as ExtendedMetadata;
            if (extendedMetadata == null)
            {
                return;
            }
            extendedMetadata.ClientEditingClass = "workspace/editors/selectradio";
            extendedMetadata.SelectionFactoryType = SelectionFactoryType;

        }
    }

    /// <summary>
    /// Registered with ContentData as the target type, so ModifyMetadata is called with the
    /// metadata of content items being edited.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(ContentData))]
    public class SiteMetadataExtender : EditorDescriptor
    {
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // Only BasicContent models are changed; any other model returns with its metadata
            // unchanged.
            if (metadata.Model is BasicContent)
            {
                var model = metadata.Model as BasicContent;
                // The repository is resolved through the service locator and queried again on each
                // call.
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                var root = ContentReference.RootPage;
                // Only the first GarveNoDashboard child of the root page is used. The match below
                // compares content type IDs, so any item of that type qualifies, not only this
                // one.
                var dashboardBlock = repository.GetChildren<GarveNoDashboard>(root).FirstOrDefault();
                if (dashboardBlock != null && model.ContentTypeID == dashboardBlock.ContentTypeID)
                {
                    // Case-insensitive set of group names already hidden; once it holds both
                    // names, every group in question has been seen.
                    var hiddenGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (ExtendedMetadata metadataField in metadata.Properties)
                    {
                        if (metadataField.GroupSettings != null)
                        {
                            if (string.Equals(metadataField.GroupSettings.Name, "Advanced", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(metadataField.GroupSettings.Name, "EPiServerCMS_SettingsPanel", StringComparison.OrdinalIgnoreCase))
                            {
                                metadataField.GroupSettings.DisplayUI = false;
                                hiddenGroups.Add(metadataField.GroupSettings.Name);
                            }
                        }
                        // This is a return, not a break: it ends ModifyMetadata, so the error-log
                        // and TranslationProject checks below are skipped for this model.
                        if (hiddenGroups.Count == 2)
                            return;
                    }
                }

                //Disable visibility for global gadget
                var erroLogsBlock = repository.GetChildren<AssetErrorLogs>(root).FirstOrDefault();
                // Same hiding as the dashboard case, applied to content of the first
                // AssetErrorLogs type under the root page.
                if (erroLogsBlock != null && model.ContentTypeID == erroLogsBlock.ContentTypeID)
                {
                    int count = 0;
                    foreach (ExtendedMetadata metadataField in metadata.Properties)
                    {
                        if (metadataField.GroupSettings != null)
                        {
                            if (string.Equals(metadataField.GroupSettings.Name, "Advanced", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(metadataField.GroupSettings.Name, "EPiServerCMS_SettingsPanel", StringComparison.OrdinalIgnoreCase))
                            {
                                metadataField.GroupSettings.DisplayUI = false;
                                count++;
                            }
                        }
                        if (count == 2)
                            return;
                    }
                }

                // Reached only when neither earlier block returned early.
                if (metadata.Model is TranslationProject)
                {
                    var translationProjectModel = metadata.Model as TranslationProject;
                    foreach (ExtendedMetadata metadataField in metadata.Properties)
                    {
                        // The created stamp is read-only whatever the project status.
                        if (metadataField.PropertyName == "ichangetrackable_created")
                            metadataField.IsReadOnly = true;
                        // While the status is New, fields keep their flags. After that every field
                        // is set read-only, and the listed properties are then set writable again.
                        if (translationProjectModel.Status != TranslationStatusEnum.New)
                        {
                            metadataField.IsReadOnly = true;
                            if (metadataField.PropertyName == nameof(translationProjectModel.PublishDateLion)
                            || metadataField.PropertyName == nameof(translationProjectModel.ProjectId)
                            || metadataField.PropertyName == nameof(translationProjectModel.IsAutoImport)
                            || metadataField.PropertyName == nameof(translationProjectModel.ImportOption)
                            || metadataField.PropertyName == nameof(translationProjectModel.Publishable)
                            || metadataField.PropertyName == nameof(translationProjectModel.AutoPublish)
                            || metadataField.PropertyName == nameof(translationProjectModel.IsCopyAssets)
                            || metadataField.PropertyName == nameof(translationProjectModel.Error)
                            || metadataField.PropertyName == nameof(translationProjectModel.IsIgnoreErrorProperty)
                            )
                                metadataField.IsReadOnly = false;
                        }
                    }

                }
            }
        }

    }
}
