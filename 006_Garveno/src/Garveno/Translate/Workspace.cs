/*
 * Defines the settings content for the translation connector. It covers service endpoints and
 * credentials, source and target XML, language mapping, provider choices, restriction lists for
 * properties and catalog item kinds, logging and housekeeping flags. Editor tabs come from each
 * Display GroupName, and fields marked ScaffoldColumn(false) are hidden from editing.
 * ClientProviderSelectionFactory finds the active settings by taking the first Workspace under the
 * root page. On creation, SetDefaultValues copies DefaultValue attributes, runs the base defaults,
 * then overwrites endpoints, connector name, asset limit and grouped handling with fixed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.PlugIn;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using Newtonsoft.Json;
using System.ComponentModel;
using Castle.Core.Internal;
using System.Reflection;

namespace Garveno.Translate
{
    /// <summary>
    /// The GUID identifies the stored content type, so changing it would make existing settings
    /// content belong to a different type.
    /// </summary>
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    [ContentType(Description = "Settings for the Garveno translation addon", 
        GUID = "1056C095-8B50-4A8D-A38A-E46AC83B577E")]
    public class Workspace : BasicContent
    {
        /// <summary>
        /// Used both as the DefaultValue attribute value and in SetDefaultValues, so both routes
        /// yield 1000.
        /// </summary>
        private const int _limitNumberOfAssets = 1000;
        private const string StorageOptionDefaultValue = "0";

        /// <summary>
        /// Hidden from the editor, so this area is only filled by code.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual ContentArea Content { get; set; }
        
        /// <summary>
        /// If Property is null, the null-conditional gives null, which is not equal to 0, so IsNull
        /// is false. It is true only for a present but empty collection.
        /// </summary>
        public bool IsNull => Property?.Count == 0;

        #region Workspace tab
        [UIHint("textarea")]
        [Display(Name = "Target XML", Description = "Contents of target.xml", GroupName = "Workspace settings", Order = 10)]
        public virtual string TargetXML { get; set; }

        [UIHint("textarea")]
        [Display(Name = "Source XML", Description = "Contents of system.xml", GroupName = "Workspace settings", Order = 20)]
        public virtual string SourceXML { get; set; }

        /// <summary>
        /// Both URL settings share Order 30, so their relative position in the tab is left to the
        /// editor.
        /// </summary>
        [Display(Name = "OAuth Rest url", GroupName = "Workspace settings", Order = 30)]
        public virtual string OAuthRestUrl { get; set; }

        [Display(Name = "API url", GroupName = "Workspace settings", Order = 30)]
        public virtual string RestUrl { get; set; }

        [Display(Name = "Client Id", GroupName = "Workspace settings", Order = 40)]
        public virtual string ClientId { get; set; }

        [Display(Name = "Client Secret", GroupName = "Workspace settings", Order = 50)]
        public virtual string ClientSecret { get; set; }

        /// <summary>
        /// Hidden from editing, so only code sets this path.
        /// </summary>
        [Display(Name = "Brivarix network share path", GroupName = "Workspace settings", Order = 61)]
        [ScaffoldColumn(false)]
        public virtual string BrivarixNetworkSharePath { get; set; }
        
        /// <summary>
        /// Holds the mapping between CMS languages and the translation service's language codes as
        /// XML text.
        /// </summary>
        [UIHint("textarea")]
        [Display(Name = "Language Mapping XML", Description = "Mapping between EPiServer and GarnoNex",
            GroupName = "Workspace settings", Order = 80)]
        public virtual string LanguageMappingXML { get; set; }

        /// <summary>
        /// SetDefaultValues turns this on for new instances, so grouped sending is the default
        /// until an editor clears it.
        /// </summary>
        [Display(
            Name = "Use grouped asset handling",
            Description = "If checked - the connector sends all assets of a project as a single xml-file.",
            GroupName = "Workspace settings", Order = 90)]
        [Editable(true)]
        public virtual bool UseGroupedAssetHandling { get; set; }

        [Display(Name = "Translate Geta Categories", Description = "When select a page for translation, will also select Geta categories as nested contents", GroupName = "Workspace settings", Order = 100)]
        public virtual bool IsIncludeGetaContent { get; set; }

        [Display(Name = "Copy media files", Description = "Images, video and audio in a project are copied to the target languages.", GroupName = "Workspace settings", Order = 101)]
        public virtual bool IsCopyMediaFiles { get; set; }

        [Display(Name = "Copy document files", Description = "Documents in a project are copied to the target languages.", GroupName = "Workspace settings", Order = 102)]
        public virtual bool IsCopyDocumentFiles { get; set; }
        #endregion

        #region Lion provider tab

        /// <summary>
        /// Holds the value of the option picked from AlowProviderSelectionFactory, so it stays
        /// valid only while that option is still offered.
        /// </summary>
        [Display(Name = "Choose default provider", 
            Description = "You can set the default provider here.\nPlease refresh the browser after you add the new providers for selection.",
            GroupName = "Lion Provider Setting", Order = 40)]
        [SelectOne(SelectionFactoryType = typeof(AlowProviderSelectionFactory))]
        public virtual string DefaultProviderId { get; set; }

        /// <summary>
        /// CultureSpecific gives each language branch its own provider list, so editing it in one
        /// language leaves the others unchanged.
        /// </summary>
        [Display(Name = "Providers available for selection", GroupName = "Lion Provider Setting", Order = 50)]
        [CultureSpecific]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<LionProvider>))]
        public virtual IList<LionProvider> LionProviders { get; set; }
        #endregion

        #region Other setting
        [Display(Name = "Connector Name", GroupName = "Other settings", Order = 100)]
        public virtual string ConnectorName { get; set; }

        /// <summary>
        /// Edited as a collection of ProjectConfiguration entries.
        /// </summary>
        [Display(Name = "Project Configuration", GroupName = "Other settings", Order = 100)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<ProjectConfiguration>))]
        public virtual IList<ProjectConfiguration> ProjectConfiguration { get; set; }        

        /// <summary>
        /// Edited as a collection, and MaxAnalysisCodeItems with argument 3 is applied to the whole
        /// list.
        /// </summary>
        [Display(Name = "Analysis Codes", GroupName = "Other settings", Order = 120)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<AnalysisCode>))]
        [MaxAnalysisCodeItems(3)]
        public virtual IList<AnalysisCode> AnalysisCodes { get; set; }

        [Display(Name = "Language Cloud Link", GroupName = "Other settings", Order = 130)]
        public virtual string FreewayLink { get; set; }

        [Display(Name = "Asset Link", GroupName = "Other settings", Order = 140)]
        public virtual string AssetLink { get; set; }

        [Display(Name = "CMS Name", GroupName = "Other settings", Order = 141)]
        public virtual string CMSName { get; set; }

        /// <summary>
        /// Required stops an editor from saving the field empty. The default of 1000 is applied
        /// both from the attribute and directly in SetDefaultValues.
        /// </summary>
        [Display(Name = "Limit number of assets", GroupName = "Other settings", Order = 150)]
        [DefaultValue(_limitNumberOfAssets)]
        [Required]
        public virtual int LimitNumberOfAssets { get; set; }
        
        [Display(Name = "GrayLog Url", GroupName = "Other settings", Order = 170)]
        public virtual string GrayLogUrl { get; set; }

        /// <summary>
        /// As an int, this reads 0 until an editor sets a port.
        /// </summary>
        [Display(Name = "GrayLog Port", GroupName = "Other settings", Order = 180)]
        public virtual int GrayLogPort { get; set; }

        /// <summary>
        /// This flag and the next are hidden from editing even though they are marked Editable.
        /// </summary>
        [Display(Name = "Enable log for content tree",
            Description = "",
            GroupName = "Other settings", Order = 181)]
        [Editable(true)]
        [ScaffoldColumn(false)]
        public virtual bool EnableLogForContentTree { get; set; }

        [Display(Name = "Display code for commerce nodes",
            Description = "If checked - the connector will display commerce node's code next to its node's display name",
            GroupName = "Other settings", Order = 182)]
        [Editable(true)]
        [ScaffoldColumn(false)]
        public virtual bool DisplayCodeForCommerceNode { get; set; }

        /// <summary>
        /// Despite its name, this flag decides whether jobs are sent under a default name.
        /// </summary>
        [Display(
            Name = "Send job with default name",
            Description = "If checked - the connector will translate with default name",
            GroupName = "Other settings", Order = 185)]
        public virtual bool ValidateDefaultJobName { get; set; }

        [Display(Name = "Always decode when importing", Description = "",
            GroupName = "Other settings", Order = 190)]
        public virtual bool IsDecodeWhenImport { get; set; }

        #endregion

        #region Restriction Settings

        /// <summary>
        /// Stored as a single string produced by the content-type tree editor.
        /// </summary>
        [Display(Name = "Restrict translation for properties", Description = "The selected properties will not be sent for translation",
            GroupName = "Restriction settings", Order = 20)]
        [EditorDescriptor(EditorDescriptorType = typeof(ContentTypeTreeDescriptor))]
        public virtual string SelectRestrictProperty { get; set; }

        /// <summary>
        /// These two hidden id lists sit alongside SelectRestrictProperty and have no editor of
        /// their own.
        /// </summary>
        [Display(Name = "test", Description = "Restriction settings", GroupName = "Restriction settings", Order = 100)]
        [ScaffoldColumn(false)]
        public virtual IList<int> RestrictTranslatePropertyIds { get; set; }

        [Display(Name = "test1", Description = "Restriction settings", GroupName = "Restriction settings", Order = 100)]
        [ScaffoldColumn(false)]
        public virtual IList<int> RestrictCopyPropertyIds { get; set; }

        /// <summary>
        /// The only visible restriction list. Each entry names one property through the suggestion
        /// query on ContentDataRestrictionProperty.
        /// </summary>
        [Display(Name = "Content Data properties", GroupName = "Restriction settings", Order = 100)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<ContentDataRestrictionProperty>))]
        public virtual IList<ContentDataRestrictionProperty> ContentDataRestrictionPropertyList { get; set; }

        /// <summary>
        /// This and the per-kind restriction lists below are hidden from editing, each with its own
        /// collection editor type.
        /// </summary>
        [Display(Name = "Catalog node properties", GroupName = "Restriction settings", Order = 190)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<CatalogRestrictionProperties>))]
        [ScaffoldColumn(false)]
        public virtual IList<CatalogRestrictionProperties> CatalogRestrictionPropertyList { get; set; }

        [Display(Name = "Generic node properties", GroupName = "Restriction settings", Order = 200)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<GenericNodeRestrictionProperties>))]
        [ScaffoldColumn(false)]
        public virtual IList<GenericNodeRestrictionProperties> GenericNodeRestrictionPropertyList { get; set; }

        [Display(Name = "Product properties", GroupName = "Restriction settings", Order = 210)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<ProductRestrictionProperties>))]
        [ScaffoldColumn(false)]
        public virtual IList<ProductRestrictionProperties> ProductRestrictionPropertyList { get; set; }

        [Display(Name = "Package properties", GroupName = "Restriction settings", Order = 220)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<PackageRestrictionProperties>))]
        [ScaffoldColumn(false)]
        public virtual IList<PackageRestrictionProperties> PackageRestrictionPropertyList { get; set; }

        [Display(Name = "Bundle properties", GroupName = "Restriction settings", Order = 230)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<BundleRestrictionProperties>))]
        [ScaffoldColumn(false)]
        public virtual IList<BundleRestrictionProperties> BundleRestrictionPropertyList { get; set; }

        [Display(Name = "Variant properties", GroupName = "Restriction settings", Order = 240)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<VariantRestrictionProperties>))]
        [ScaffoldColumn(false)]
        public virtual IList<VariantRestrictionProperties> VariantRestrictionPropertyList { get; set; }

        /// <summary>
        /// Declared in the restriction region, but its GroupName places it on the Workspace
        /// settings tab.
        /// </summary>
        [Display(Name = "Send job completed confirmation", 
            Description = "If checked - the connector send completed confirmation to CAPIV2 after job is published",
            GroupName = "Workspace settings", Order = 190)]
        [Editable(true)]
        public virtual bool SendCompletedJob { get; set; }

        #endregion

        #region Advance
        /// <summary>
        /// Every field in this region is hidden from editing, so only code sets it.
        /// </summary>
        [Display(Name = "Is revert job status for old version", GroupName = "Advanced", Order = 80)]
        [ScaffoldColumn(false)]
        public virtual bool IsRevertToOldVersion { get; set; }

        [Display(Name = "Is migrated", GroupName = "Advanced", Order = 90)]
        [ScaffoldColumn(false)]
        public virtual bool IsMigrationRan { get; set; }

        [Display(Name = "Finger Print Value", GroupName = "Advanced", Order = 100)]
        [ScaffoldColumn(false)]
        public virtual string FingerPrintValue { get; set; }

        [Display(Name = "Is Delete All", GroupName = "Advanced", Order = 110)]
        [ScaffoldColumn(false)]
        public virtual bool IsDelete { get; set; }

        /// <summary>
        /// DeleteDate is nullable, so no date is held until code sets one.
        /// </summary>
        [Display(Name = "Small than or equals Delete Date", GroupName = "Advanced", Order = 111)]
        [ScaffoldColumn(false)]
        public virtual DateTime? DeleteDate { get; set; }

        #endregion

        #region Overlap functions

        /// <summary>
        /// Applies defaults in three steps: DefaultValue attributes, then the base defaults, then
        /// fixed values. A later step overrides an earlier one within this method.
        /// </summary>
        public override void SetDefaultValues(ContentType contentType)
        {
            // Properties are read from the parent of the runtime type. DefaultValue attributes are
            // found only on properties that the parent type declares or inherits.
            var type = GetType().BaseType;
            if (type != null)
            {
                var propertyInfos = type.GetProperties();

                foreach (var item in propertyInfos)
                {
                    var defaultValueAttribute = item.GetAttribute<DefaultValueAttribute>();

                    if (defaultValueAttribute != null)
                    {
                        // Writes through the content indexer by property name, so a match needs a
                        // content property with the same name.
                        this[item.Name] = defaultValueAttribute.Value;
                    }
                }
            }

            // The fixed assignments below come after the base defaults, so they are what a new
            // Workspace holds when this method returns.
            base.SetDefaultValues(contentType);

            // The endpoint URLs and connector name are replaced with fixed values every time
            // defaults are set.
            FreewayLink = "https://fworders.staging.translation-vendor.example/Bundles/Details/";
            ConnectorName = "FenbeRio";
            RestUrl = "https://content-api.staging.translation-vendor.example/v2/";
            OAuthRestUrl = "https://login.translation-vendor.example/connect/";
            // Setting this again keeps 1000 even when the attribute loop did not reach this
            // property.
            LimitNumberOfAssets = _limitNumberOfAssets;
            UseGroupedAssetHandling = true;
        }
        #endregion
    }
}
