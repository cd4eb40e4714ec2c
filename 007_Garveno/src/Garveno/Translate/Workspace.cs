/*
 * Defines the stored settings content for the translation connector, found by the provider
 * selection factory as the first Workspace under the root page. It groups service endpoints and
 * client credentials, source, target and language-mapping XML, provider choices, project and
 * analysis-code lists, logging options, per-kind property restriction lists and hidden
 * housekeeping flags. SetDefaultValues fills new instances first from DefaultValue attributes by
 * reflection, then from base defaults, then from fixed endpoint, connector-name, asset-limit and
 * grouping values. The file also registers an editor descriptor for a string UI hint and the
 * property-list type that lets restriction entries be stored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garveno.Translate
{
    using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.DataAnnotations;
    using EPiServer.PlugIn;
    using EPiServer.Shell.ObjectEditing;
    using EPiServer.Shell.ObjectEditing.EditorDescriptors;
    using FenbeRio.EPiServer.Workspace;
    using FenbeRio.EPiServer.Workspace.EPiServerExtensions;
    using FenbeRio.EPiServer.Workspace.Models;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Reflection;

    [ContentType(GUID = "1056C095-8B50-4A8D-A38A-E46AC83B577E", Description = "Settings for the Garveno translation addon")]
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    public class Workspace : BasicContent
    {
        /// <summary>
        /// A constant so it can serve both as the DefaultValue attribute argument on
        /// LimitNumberOfAssets and as the value SetDefaultValues assigns directly.
        /// </summary>
        private const int _limitNumberOfAssets = 1000;
        private const string StorageOptionDefaultValue = "0";

        /// <summary>
        /// Hidden from the editing UI by ScaffoldColumn(false).
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual ContentArea Content { get; set; }

        /// <summary>
        /// Property?.Count == 0 is false when Property is null, because a null int? never equals 0;
        /// it is true only for an existing, empty collection.
        /// </summary>
        public bool IsNull => Property?.Count == 0;

        /// <summary>
        /// Raw XML text edited in a textarea; nothing in this class parses or validates it.
        /// </summary>
        [UIHint("textarea")]
        [Display(Name = "Target XML", Description = "Contents of target.xml", GroupName = "Workspace settings", Order = 10)]
        public virtual string TargetXML { get; set; }

        [UIHint("textarea")]
        [Display(Name = "Source XML", Description = "Contents of system.xml", GroupName = "Workspace settings", Order = 20)]
        public virtual string SourceXML { get; set; }

        [Display(Name = "OAuth Rest url", GroupName = "Workspace settings", Order = 30)]
        public virtual string OAuthRestUrl { get; set; }

        [Display(Name = "API url", GroupName = "Workspace settings", Order = 30)]
        public virtual string RestUrl { get; set; }

        [Display(Name = "Client Id", GroupName = "Workspace settings", Order = 40)]
        public virtual string ClientId { get; set; }

        [Display(Name = "Client Secret", GroupName = "Workspace settings", Order = 50)]
        public virtual string ClientSecret { get; set; }

        [Display(Name = "Brivarix network share path", GroupName = "Workspace settings", Order = 61)]
        [ScaffoldColumn(false)]
        public virtual string BrivarixNetworkSharePath { get; set; }
               
        [UIHint("textarea")]
        [Display(Name = "Language Mapping XML", Description = "Mapping between EPiServer and GarnoNex", GroupName = "Workspace settings", Order = 80)]
        public virtual string LanguageMappingXML { get; set; }

        /// <summary>
        /// Turned on by SetDefaultValues for new workspaces.
        /// </summary>
        [Display(Name = "Use grouped asset handling", Description = "If checked - the connector sends all assets of a project as a single xml-file.", GroupName = "Workspace settings", Order = 90)]
        [Editable(true)]
        public virtual bool UseGroupedAssetHandling { get; set; }

        [Display(Name = "Translate Geta Categories", Description = "When select a page for translation, will also select Geta categories as nested contents", GroupName = "Workspace settings", Order = 100)]
        public virtual bool IsIncludeGetaContent { get; set; }

        /// <summary>
        /// Its choices come from AlowProviderSelectionFactory; the stored value is a plain string.
        /// </summary>
        [Display(Name = "Choose default provider", Description ="You can set the default provider here.\nPlease refresh the browser after you add the new providers for selection.", GroupName = "Lion Provider Setting", Order = 40)]
        [SelectOne(SelectionFactoryType = typeof(AlowProviderSelectionFactory))]
        public virtual string DefaultProviderId { get; set; }

        /// <summary>
        /// Edited as a list through the collection editor descriptor, the same pattern used by the
        /// other IList settings below.
        /// </summary>
        [Display(Name = "Providers available for selection", GroupName = "Lion Provider Setting", Order = 50)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<LionProvider>))]
        public virtual IList<LionProvider> LionProviders { get; set; }

        [Display(Name = "Connector Name", GroupName = "Other settings", Order = 100)]
        public virtual string ConnectorName { get; set; }

        [Display(Name = "Project Configuration", GroupName = "Other settings", Order = 100)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<ProjectConfiguration>))]
        public virtual IList<ProjectConfiguration> ProjectConfiguration { get; set; }

        /// <summary>
        /// Besides the collection editor, this list carries a MaxAnalysisCodeItems attribute with
        /// the argument 3.
        /// </summary>
        [Display(Name = "Analysis Codes", GroupName = "Other settings", Order = 120)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<AnalysisCode>))]
        [MaxAnalysisCodeItems(3)]
        public virtual IList<AnalysisCode> AnalysisCodes { get; set; }

        /// <summary>
        /// FreewayLink and AssetLink are plain strings; SetDefaultValues only seeds the first.
        /// </summary>
        [Display(Name = "Language Cloud Link", GroupName = "Other settings", Order = 130)]
        public virtual string FreewayLink { get; set; }

        [Display(Name = "Asset Link", GroupName = "Other settings", Order = 140)]
        public virtual string AssetLink { get; set; }

        [Display(Name = "CMS Name", GroupName = "Other settings", Order = 141)]
        public virtual string CMSName { get; set; }

        /// <summary>
        /// Required, with DefaultValue 1000 from the constant; SetDefaultValues applies the
        /// attribute and then assigns the same constant again, so a new workspace starts at 1000.
        /// </summary>
        [Display(Name = "Limit number of assets", GroupName = "Other settings", Order = 150)]
        [DefaultValue(_limitNumberOfAssets)]
        [Required]
        public virtual int LimitNumberOfAssets { get; set; }

        [Display(Name = "GrayLog Url", GroupName = "Other settings", Order = 170)]
        public virtual string GrayLogUrl { get; set; }

        /// <summary>
        /// An int, so an unset port reads as 0.
        /// </summary>
        [Display(Name = "GrayLog Port", GroupName = "Other settings", Order = 180)]
        public virtual int GrayLogPort { get; set; }

        [Display(Name = "Send job with default name", Description = "If checked - the connector will translate with default name", GroupName = "Other settings", Order = 185)]
        public virtual bool ValidateDefaultJobName { get; set; }

        [Display(Name = "Only support jobs from new versions", Description = "The connector will not support jobs from connector version below 1.8.2.1100", GroupName = "Other settings", Order = 190)]
        public virtual bool IsNotCompatibleOldJob { get; set; }

        /// <summary>
        /// Marked editable but hidden by ScaffoldColumn(false), so editors do not see it in the
        /// form.
        /// </summary>
        [Display(Name = "Enable log for content tree", Description = "", GroupName = "Other settings", Order = 181)]
        [Editable(true)]
        [ScaffoldColumn(false)]
        public virtual bool EnableLogForContentTree { get; set; }

        [Display(Name = "Display code for commerce nodes", Description = "If checked - the connector will display commerce node's code next to its node's display name", GroupName = "Other settings", Order = 182)]
        [Editable(true)]
        public virtual bool DisplayCodeForCommerceNode { get; set; }

        #region Property Restriction Setting
        /// <summary>
        /// A string edited with ContentTypeTreeDescriptor rather than a plain text box.
        /// </summary>
        [Display(Name = "Restrict translation for properties", Description = "The selected properties will not be sent for translation", GroupName = "Restriction settings", Order = 10)]
        [EditorDescriptor(EditorDescriptorType = typeof(ContentTypeTreeDescriptor))]
        public virtual string SelectRestrictProperty { get; set; }

        /// <summary>
        /// These items are the IDs of the properties that cannot be translated
        /// </summary>
        [Display(Name = "test", Description = "CMS Restriction settings", GroupName = "Restriction settings", Order = 100)]
        [ScaffoldColumn(false)]
        public virtual IList<int> RestrictTranslatePropertyIds { get; set; }

        /// <summary>
        /// These items are the IDs of the properties that cannot be Copied
        /// </summary>
        [Display(Name = "test1", Description = "CMS Restriction settings", GroupName = "Restriction settings", Order = 100)]
        [ScaffoldColumn(false)]
        public virtual IList<int> RestrictCopyPropertyIds { get; set; }

        /// <summary>
        /// The restriction lists from here on are split by kind of content (content data, catalog
        /// node, generic node, product, package, bundle, variant), each edited as its own
        /// collection.
        /// </summary>
        [Display(Name = "Content Data properties", GroupName = "Restriction settings", Order =100)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<ContentDataRestrictionProperty>))]
        public virtual IList<ContentDataRestrictionProperty> ContentDataRestrictionPropertyList { get; set; }

        [Display(Name = "Catalog node properties", GroupName = "Restriction settings", Order = 190)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<CatalogRestrictionProperties>))]
        public virtual IList<CatalogRestrictionProperties> CatalogRestrictionPropertyList { get; set; }

        [Display(Name = "Generic node properties", GroupName = "Restriction settings", Order = 200)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<GenericNodeRestrictionProperties>))]
        public virtual IList<GenericNodeRestrictionProperties> GenericNodeRestrictionPropertyList { get; set; }

        [Display(Name = "Product properties", GroupName = "Restriction settings", Order = 210)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<ProductRestrictionProperties>))]
        public virtual IList<ProductRestrictionProperties> ProductRestrictionPropertyList { get; set; }

        [Display(Name = "Package properties", GroupName = "Restriction settings", Order = 220)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<PackageRestrictionProperties>))]
        public virtual IList<PackageRestrictionProperties> PackageRestrictionPropertyList { get; set; }

        [Display(Name = "Bundle properties", GroupName = "Restriction settings", Order = 230)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<BundleRestrictionProperties>))]
        public virtual IList<BundleRestrictionProperties> BundleRestrictionPropertyList { get; set; }

        [Display(Name = "Variant properties", GroupName = "Restriction settings", Order = 240)]
        [EditorDescriptor(EditorDescriptorType = typeof(CollectionEditorDescriptor<VariantRestrictionProperties>))]
        public virtual IList<VariantRestrictionProperties> VariantRestrictionPropertyList { get; set; }
        #endregion
               
        [Display(Name = "Send job completed confirmation", Description = "If checked - the connector send completed confirmation to CAPIV2 after job is published", GroupName = "Workspace settings", Order = 190)]
        [Editable(true)]
        public virtual bool SendCompletedJob { get; set; }

        /// <summary>
        /// This and the following Advanced settings are hidden from editors by
        /// ScaffoldColumn(false), so only code sets them.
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
        /// Nullable, so an unset date is distinguishable from any real date.
        /// </summary>
        [Display(Name = "Small than or equals Delete Date", GroupName = "Advanced", Order = 111)]
        [ScaffoldColumn(false)]
        public virtual DateTime? DeleteDate { get; set; }
              
        /// <summary>
        /// Order matters: the reflected DefaultValue attributes are written first, then
        /// base.SetDefaultValues runs, and the fixed assignments after it win over anything set
        /// earlier.
        /// </summary>
        public override void SetDefaultValues(ContentType contentType)
        {
            // Reads the properties of the runtime type's base type, not the runtime type itself;
            // if there is no base type, the attribute pass is skipped.
            var type = this.GetType().BaseType;
            if (type != null)
            {
                foreach (var prop in type.GetProperties())
                {
                    var attr = GetAttribute<DefaultValueAttribute>(prop);
                    if (attr != null)
                    {
                        // Writes through the content indexer by property name; among the shown
                        // properties only LimitNumberOfAssets has a DefaultValue, giving 1000.
                        this[prop.Name] = attr.Value;
                    }
                }
            }

            base.SetDefaultValues(contentType);

            // These fixed service, link and naming defaults are assigned on every call, replacing
            // whatever values were there before.
            FreewayLink = "https://orders.staging.example/Bundles/Details/";

            ConnectorName = "FenbeRio";
            RestUrl = "https://content-api.staging.example/v2/";
            OAuthRestUrl = "https://login.example/connect/";
            LimitNumberOfAssets = _limitNumberOfAssets;
            UseGroupedAssetHandling = true;
        }

        /// <summary>
        /// Returns the first matching attribute, or null when the member has none.
        /// </summary>
        private static T GetAttribute<T>(MemberInfo member) where T : Attribute
        {
            return GetAttributes<T>(member).FirstOrDefault();
        }

        /// <summary>
        /// A lazy iterator: GetCustomAttributes filters by T, so each cast succeeds; inherit is
        /// false, so only attributes declared on the member as reflected are returned.
        /// </summary>
        private static IEnumerable<T> GetAttributes<T>(MemberInfo member) where T : Attribute
        {
            var attrs = member.GetCustomAttributes(typeof(T), false);
            foreach (var attribute in attrs)
            {
                yield return (T)attribute;
            }
        }
    }

    /// <summary>
    /// Registered for string properties carrying the garvenoasseterrologs UI hint, switching their
    /// editing widget to a client-side module.
    /// </summary>
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "garvenoasseterrologs")]
    public class AssetErrorLogsEditorDescriptor : EditorDescriptor
    {
        public AssetErrorLogsEditorDescriptor()
        {
            ClientEditingClass = "workspace/asseterrorlogs";
        }
    }

    /// <summary>
    /// One entry of ContentDataRestrictionPropertyList; the property name is picked with
    /// auto-suggest backed by PropertySelectionQuery.
    /// </summary>
    public class ContentDataRestrictionProperty
    {
        [AutoSuggestSelection(typeof(PropertySelectionQuery))]
        public virtual string PropertyName { get; set; }
    }

    /// <summary>
    /// The plug-in registration lets IList&lt;ContentDataRestrictionProperty&gt; be stored as a
    /// content property, since the CMS needs a PropertyList&lt;T&gt; type registered for each list
    /// item type.
    /// </summary>
    [PropertyDefinitionTypePlugIn(DisplayName = "CMS Content data restriction properties List")]
    public class CatalogRestrictionContentDataRestrictionProperties : PropertyList<ContentDataRestrictionProperty>
    { }
}
