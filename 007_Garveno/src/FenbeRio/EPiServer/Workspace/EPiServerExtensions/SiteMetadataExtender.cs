/*
 * Adjusts CMS editing metadata for every content type. Members of the "GroupToHaveAccess" role see
 * the metadata unchanged. For other users it finds the first dashboard and the first error-log
 * item under the root page. When the edited content shares the content type of either one, it
 * hides the Advanced and settings panel groups. A translation project past the New status becomes
 * read-only, apart from a short list of properties that stay editable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Garveno.Translate;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{
    [EditorDescriptorRegistration(TargetType = typeof(ContentData))]
    public class SiteMetadataExtender : EditorDescriptor
    {
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<System.Attribute> attributes)
        {
            // The check uses Thread.CurrentPrincipal, and a member of this role skips every
            // adjustment below.
            if (Thread.CurrentPrincipal.IsInRole("GroupToHaveAccess"))
            {
                return;
            }

            if (metadata.Model is BasicContent)
            {
                BasicContent myBasicContent = metadata.Model as BasicContent;
                // Each call gets the content repository and queries the root page's children once
                // for each lookup.
                var serviceLocator = global::EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<global::EPiServer.IContentRepository>();

                var dashboardInstance = serviceLocator.GetChildren<GarveNoDashboard>(global::EPiServer.Core.ContentReference.RootPage).FirstOrDefault();
                // Matching is by content type id, so any item of the dashboard's type qualifies,
                // not just this instance.
                if (dashboardInstance != null && myBasicContent.ContentTypeID == dashboardInstance.ContentTypeID)
                {
                    var shouldCount = 0;
                    foreach (ExtendedMetadata item in metadata.Properties)
                    {
                        if (item.GroupSettings != null)
                        {
                            if (string.Equals(item.GroupSettings.Name, "Advanced", System.StringComparison.OrdinalIgnoreCase)
                                || string.Equals(item.GroupSettings.Name, "EPiServerCMS_SettingsPanel", System.StringComparison.OrdinalIgnoreCase))
                            {
                                item.GroupSettings.DisplayUI = false;
                                shouldCount++;
                            }

                        }

                        // Counts matching properties, not distinct groups; after the second one
                        // the method returns and skips all later checks, including the translation
                        // project rules.
                        if (shouldCount == 2)
                            return;
                    }

                }

                // Applies the same hiding as for the dashboard and is reached only when that check
                // did not return.
                AssetErrorLogs myTranslationProject = serviceLocator.GetChildren<AssetErrorLogs>(global::EPiServer.Core.ContentReference.RootPage).FirstOrDefault();
                if (myTranslationProject != null && myBasicContent.ContentTypeID == myTranslationProject.ContentTypeID)
                {
                    var shouldCount = 0;
                    foreach (ExtendedMetadata item in metadata.Properties)
                    {
                        if (item.GroupSettings != null)
                        {
                            if (string.Equals(item.GroupSettings.Name, "Advanced", System.StringComparison.OrdinalIgnoreCase)
                                || string.Equals(item.GroupSettings.Name, "EPiServerCMS_SettingsPanel", System.StringComparison.OrdinalIgnoreCase))
                            {
                                item.GroupSettings.DisplayUI = false;
                                shouldCount++;
                            }

                        }

                        if (shouldCount == 2)
                            return;
                    }

                }

                // Nested inside the BasicContent check, so it applies only to models that are also
                // BasicContent.
                if (metadata.Model is Garveno.Translate.TranslationProject)
                {
                    Garveno.Translate.TranslationProject item = metadata.Model as Garveno.Translate.TranslationProject;
                    // Status is stored as an int and compared with the enum's New value, which is
                    // 0.
                    if (item.Status != (int)Garveno.Translate.Status.New)
                    {
                        foreach (ExtendedMetadata data in metadata.Properties)
                        {
                            if (data.PropertyName == "ichangetrackable_created")
                                data.IsReadOnly = true;

                            if (item.Status != (int)Garveno.Translate.Status.New)
                            {
                                // Every property is locked first, then the names listed below are
                                // unlocked, so anything not listed stays read-only.
                                data.IsReadOnly = true;
                                if (data.PropertyName == "PublishDateLion" || data.PropertyName == "ProjectId"
                                    || data.PropertyName == "IsAutoImport" || data.PropertyName == "ImportOption" || data.PropertyName == "Publishable" || data.PropertyName == "IsIgnoreErrorProperty"
                                    || data.PropertyName == "IsCopyAssets" || data.PropertyName == "Error" || data.PropertyName == "AutoPublish")
                                    data.IsReadOnly = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
