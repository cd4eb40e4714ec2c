/*
 * Defines the CMS content type for a translation project, together with the selection factories
 * and the result model that its editor fields and API responses use. Editors fill the visible
 * fields, grouped under "Lion Content" and "Advanced". The hidden fields hold job state such as
 * status, percentages, pending import and publish dates and their language lists. SetDefaultValues
 * seeds new instances from DefaultValue attributes and from the first Workspace found under the
 * root page. The same Workspace lookup also feeds AnalysisCodeSelectionFactory and
 * ClientSelectionFactory. ToResult, ToJsonModel and the language getters turn the stored state
 * into the shapes that callers read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using GarnoNex;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using FenbeRio.EPiServer.Extension;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using Garveno.Translate.Helpers;
using SyneRex.ContentApi.Models;
using Newtonsoft.Json;

namespace Garveno.Translate
{
    [ContentType(
        Description = "A project (collection of pages) that is sent for translation to Garveno",
        GUID = "6F5D440C-7418-464C-8739-FED5EF63580F")]
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    public class TranslationProject : BasicContent
    {
        /// <summary>
        /// Value "0" selects KeepAllFromDestination in ImportSettingSelectionFactory.
        /// SetDefaultValues applies it through the DefaultValue attribute on ImportOption.
        /// </summary>
        private const string importOptionDefaultValue = "0";
        /// <summary>
        /// Value "0" selects PublishSettingEnum.Publishable in PublishableSettingSelectionFactory,
        /// even though that factory lists it second.
        /// </summary>
        private const string publishOptionDefaultValue = "0";
        /// <summary>
        /// Used only to prefix a UTC timestamp to the error logged when provider lookup fails in
        /// SetDefaultValues.
        /// </summary>
        private const string FormatDate = @"dd/MM/yyyy HH:mm";
        [EditorDescriptor(EditorDescriptorType = typeof(MultiSelectEditorDescriptor))]
        [Display(
            Name = "Pages to translate",
            Description = "Pages to translate",
            GroupName = "Lion Content",
            Order = 10)]
        public virtual int Pages { get; set; }

        /// <summary>
        /// Stored through PropertyLanguage, so it holds one language code, and it must be set
        /// before the content can be saved.
        /// </summary>
        [BackingType(typeof(PropertyLanguage))]
        [Required]
        [Display(
            Name = "Source Language",
            Description = "Language to translate from",
            GroupName = "Lion Content",
            Order = 20)]
        public virtual string SourceLanguage { get; set; }

        /// <summary>
        /// SelectMany keeps every chosen LanguageID from LanguageSelectionFactory in this one
        /// string property.
        /// </summary>
        [SelectMany(SelectionFactoryType = typeof(LanguageSelectionFactory))]
        [Display(
            Name = "Translate to",
            Description = "Language to translate to",
            GroupName = "Lion Content",
            Order = 30)]
        public virtual string TargetLanguages { get; set; }

        /// <summary>
        /// Filled on creation by the provider fallback chain in SetDefaultValues, when that lookup
        /// succeeds.
        /// </summary>
        [SelectOneEx(SelectionFactoryType = typeof(AlowProviderSelectionFactory))]
        [Display(
            Name = "Translation providers",
            Description = "",
            GroupName = "Lion Content",
            Order = 40)]
        public virtual string ProviderId { get; set; }

        [Display(
            Name = "Due date",
             Description = "Needs to be translated by this date",
            GroupName = "Lion Content",
            Order = 43)]
        public virtual DateTime EndDate { get; set; }

        [Display(
            Name = "Quote required",
            Description = "",
            GroupName = "Lion Content",
            Order = 45)]
        public virtual bool IsQuote { get; set; }

        [Display(
            Name = "Translate page name",
            Description = "",
            GroupName = "Lion Content",
            Order = 46)]
        public virtual bool IsTranslatePageName { get; set; }

        [Display(
            Name = "Translate Name in URL",
            Description = "",
            GroupName = "Lion Content",
            Order = 47)]
        public virtual bool IsTranslateUrl { get; set; }

        [Display(
            Name = "SEO Translation",
            Description = "Include SEO translation in this project",
            GroupName = "Lion Content",
            Order = 60)]
        [Editable(true)]
        public virtual bool SEOTranslation { get; set; }

        [Display(
            Name = "Copy source to target",
            Description = "",
            GroupName = "Lion Content",
            Order = 65)]
        public virtual bool IsCopySourceToTarget { get; set; }

        /// <summary>
        /// CultureSpecific, so each language version of the project keeps its own list; only image
        /// and media content can be picked.
        /// </summary>
        [Display(
            GroupName = "Lion Content",
            Name = "Support Asset",
            Description = "Reference material for aiding translation.",
            Order = 70)]
        [CultureSpecific]
        [UIHint(UIHint.MediaFile)]
        [AllowedTypes(new[] { typeof(ImageData), typeof(MediaData) })]
        public virtual IList<ContentReference> SupportAsset { get; set; }

        [SelectOneEx(SelectionFactoryType = typeof(ClientSelectionFactory))]
        [Display(
            Name = "Project Configuration",
            Description = "",
            GroupName = "Lion Content",
            Order = 75)]
        public virtual string JobClient { get; set; }

        [Display(
            Name = "Invoice Information",
            Description = "",
            GroupName = "Lion Content",
            Order = 80)]
        [MaxLength(255, ErrorMessage = "Max length of PoReference is 255 characters")]
        public virtual string PoReference { get; set; }

        [Display(
            Name = "Instructions",
            Description = "",
            GroupName = "Lion Content",
            Order = 90)]
        [UIHint(UIHint.Textarea)]
        [MaxLength(2000, ErrorMessage = "Max length of Special Instruction is 2000 characters")]
        public virtual string SpecialInstruction { get; set; }

        [SelectRadioGroup(SelectionFactoryType = typeof(AnalysisCodeSelectionFactory))]
        [Display(
            Name = "Analysis Codes",
            Description = "Analysis Codes to translate",
            GroupName = "Lion Content",
            Order = 100)]
        public virtual IList<FenbeRio.EPiServer.Workspace.Models.AnalysisCode> AnalysisCode { get; set; }

        [EditorDescriptor(EditorDescriptorType = typeof(SendJobDescriptor))]
        [Display(
            Name = "Send Job for Translation",
            Description = "",
            GroupName = "Lion Content",
            Order = 110)]
        public virtual int SendJob { get; set; }


        /// <summary>
        /// SetDefaultValues sets this to -1 when the project is created.
        /// </summary>
        [Display(
           Name = "CMS Project",
           Description = "Use project mode from Optimizely",
           GroupName = "Advanced",
           Order = 35)]
        [SelectOneEx(SelectionFactoryType =typeof(ProjectsSelectionFactory)) ]
        public virtual int ProjectId { get; set; }


        [Display(
            Name = "Auto import",
            Description = "The job will import contents automatically after receiving the translation",
            GroupName = "Advanced",
            Order = 53)]
        public virtual bool IsAutoImport { get; set; }

        /// <summary>
        /// Has no initializer; the DefaultValue attribute only takes effect because
        /// SetDefaultValues copies it into the property by reflection.
        /// </summary>
        [Display(
            Name = "Import option",
            Description = "- Keep all from source translation: If this is selected, when importing translation project, all data from the translated version will overwrite the current version \n- Merge source translation and target: If this is selected, when importing translation project, system will: \n\t+ Overwrite the blocks that has same ID from the translated version to current version. \n\t+ Keep all blocks that available on current version but not in translated version. \n\t+ Keep all blocks that available on translated version but not in current version.",
            GroupName = "Advanced",
            Order = 80)]
        [SelectOne(SelectionFactoryType = typeof(ImportSettingSelectionFactory))]
        [DefaultValue(importOptionDefaultValue)]
        public virtual string ImportOption { get; set; }

        [Display(
            Name = "Publish option",
            Description = "- Publish if source is not Published: If this is selected then the target assets will publish even if the source assets are not yet published. \n- Publish if source is Published: If this is selected then the target assets can only be published if the source assets are published.",
            GroupName = "Advanced",
            Order = 81)]
        [SelectOne(SelectionFactoryType = typeof(PublishableSettingSelectionFactory))]
        [DefaultValue(publishOptionDefaultValue)]
        public virtual string Publishable { get; set; }

        [Display(
            Name = "Scheduled publish date",
            Description = "Scheduled publish date",
            GroupName = "Advanced",
            Order = 55)]
        public virtual DateTime? PublishDateLion { get; set; }

        /// <summary>
        /// SetDefaultValues seeds this with the literal text "When any language is imported".
        /// </summary>
        [Display(
            Name = "Scheduled publish",
            Description =
                "- When any language is imported: the translation job will publish the content based on the schedule after any language is imported." +
                "\r\n- When all languages are imported: the translation job will wait until all the contents in all languages are imported before publishing them based on the schedule.",
            GroupName = "Advanced",
            Order = 59)]
        [SelectOne(SelectionFactoryType = typeof(AutoPublishSelectionFactory))]
        public virtual string AutoPublish { get; set; }

        [Display(
            Name = "Job Id",
            Description = "",
            GroupName = "Advanced",
            Order = 100)]
        [Editable(false)]
        public virtual string JobId { get; set; }

        [Display(
            Name = "Error",
            Description = "",
            GroupName = "Advanced",
            Order = 105)]
        [ScaffoldColumn(false)]
        public virtual bool Error { get; set; }

        [Editable(false)]
        [Display(
            Name = "Error message",
            Description = "",
            GroupName = "Advanced",
            Order = 110)]
        [UIHint(UIHint.Textarea)]
        [ScaffoldColumn(false)]
        public virtual string ErrorMessage { get; set; }

        [Display(
            Name = "Translation services status",
            Description = "",
            GroupName = "Advanced",
            Order = 130)]
        [Editable(false)]
        public virtual string TranslationServiceStatus { get; set; }

        [Display(
            Name = "Ignore ERROR fields when importing",
            Description = "The job will ignore all the error fields, and error property types when importing.\r\nFor the list of ignore fields, please check in the asset log.",
            GroupName = "Advanced",
            Order = 140)]
        public virtual bool IsIgnoreErrorProperty { get; set; }

        [Display(
            Name = "Copy files in ContentArea from the source language to target languages when importing",
            Description = "Copy assets  from the source language to target languages when importing.",
            GroupName = "Advanced",
            Order = 145)]
        public virtual bool IsCopyAssets { get; set; }

        /// <summary>
        /// JsonIgnore keeps this text out of Newtonsoft.Json serialization of the project.
        /// </summary>
        [Display(
            Name = "Log",
            Description = "",
            GroupName = "Advanced",
            Order = 150)]
        [UIHint(UIHint.Textarea)]
        [JsonIgnore]
        public virtual string Log { get; set; }

        /// <summary>
        /// Backed by PropertyLongString, so the stored string is not limited to the length of a
        /// short string property.
        /// </summary>
        [ScaffoldColumn(false)]
        [BackingType(typeof(PropertyLongString))]
        public virtual string DownloadedTranslations { get; set; }

        [Editable(false)]
        [ScaffoldColumn(false)]
        public virtual string GarnoNexID { get; set; }

        [ScaffoldColumn(false)]
        public virtual int PercentageCompleted { get; set; }

        [ScaffoldColumn(false)]
        public virtual string EPiServerSourceLanguage { get; set; }

        /// <summary>
        /// ToJsonModel reads the items of this area, skipping empty references, to build the asset
        /// list.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual ContentArea Content { get; set; }

        [ScaffoldColumn(false)]
        public virtual string CommerceContentIds { get; set; }
        
        /// <summary>
        /// True only when Property exists and has zero entries; a null Property gives null from the
        /// ?. chain, and null == 0 is false.
        /// </summary>
        public bool IsNull => Property?.Count == 0;

        [ScaffoldColumn(false)]
        public virtual string ErrorCode { get; set; }

        [ScaffoldColumn(false)]
        public virtual string JobCreator { get; set; }

        [ScaffoldColumn(false)]
        public virtual string FreewayID { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool Archive { get; set; }

        [ScaffoldColumn(false)]
        public virtual string GlobalTrackingId { get; set; }

        [ScaffoldColumn(false)]
        public virtual string ProcessingStatus { get; set; }

        [ScaffoldColumn(false)]
        public virtual ContentArea Assets { get; set; }

        [ScaffoldColumn(false)]
        public virtual string StatusStr { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool HasSameStatusAtLanguageLevel { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool IsSending { get; set; }

        [ScaffoldColumn(false)]
        public virtual DateTime? SendDate { get; set; }

        /// <summary>
        /// When this has a value, ToResult reports the project as 100 percent complete.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual DateTime? DoImport { get; set; }

        /// <summary>
        /// Holds a comma-separated language list that GetImportLanguages splits and maps.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual string DoImportLanguage { get; set; }

        [ScaffoldColumn(false)]
        public virtual DateTime? DoPublish { get; set; }

        /// <summary>
        /// Holds a comma-separated language list that GetPublishLanguages splits and maps.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual string DoPublishLanguage { get; set; }

        /// <summary>
        /// ToJsonModel marks the project editable only while this is 0.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual int Status { get; set; }

        [ScaffoldColumn(false)]
        public virtual int OldVersionStatus { get; set; }

        [ScaffoldColumn(false)]
        public virtual int AssetCount { get; set; }

        [ScaffoldColumn(false)]
        public virtual int Languages { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool DeliveryAvailable { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool CanImport { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool CanPublish { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool IsRunStatictis { get; set; }

        /// <summary>
        /// Order matters here: DefaultValue attributes are applied first, then the provider,
        /// project, auto-publish and asset-copy defaults are set, and base.SetDefaultValues runs
        /// last, even when there is no base type.
        /// </summary>
        public override void SetDefaultValues(ContentType contentType)
        {
            // Attributes are read from the base type of the runtime instance, because
            // GetAttributes passes inherit false. If the runtime type is a generated subclass that
            // overrides the virtual properties, its overrides would not carry these attributes.
            var type = GetType().BaseType;
            var log = LogHelper.GetLogger();
            if (type != null)
            {
                var properties = type.GetProperties();
                foreach (var propertyInfo in properties)
                {
                    var defaultValueAttribute = GetAttribute<DefaultValueAttribute>(propertyInfo);
                    // The indexer assigns by property name, so only members with a DefaultValue
                    // attribute are touched, such as ImportOption and Publishable.
                    if(defaultValueAttribute!=null) this[propertyInfo.Name] = defaultValueAttribute.Value;
                }

                // Uses the first Workspace child of the root page; this lookup sits outside the
                // try, so a failure here is not caught.
                var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage)
                    .FirstOrDefault();
                try
                {
                // Waits on the async provider call synchronously, because SetDefaultValues itself
                // is synchronous.
                var allTranslationProviders = ConnectorHelper.GetTranslationProviders(workspace).GetAwaiter().GetResult();
                // The fallback order is: the workspace default, then the ProviderId of the first
                // LionProviders entry, then the first provider returned by the service. If all are
                // null, ProviderId is set to null.
                this["ProviderId"] = workspace.DefaultProviderId ?? workspace.LionProviders?.FirstOrDefault()?.ProviderId?? allTranslationProviders.FirstOrDefault()?.ProviderId;
                }
                catch (Exception ex)
                {
                    // Any exception in provider lookup is logged and swallowed, so creation
                    // continues with ProviderId left as it was.
                    log.LogError(DateTime.UtcNow.ToString(FormatDate) + ":Error get providers", ex);
                }
                this["ProjectId"] = -1;
                this["AutoPublish"] = "When any language is imported";
                this["IsCopyAssets"] = false;
            }

            base.SetDefaultValues(contentType);
        }

        /// <summary>
        /// Returns the first attribute of type T declared directly on the member, or null when
        /// there is none.
        /// </summary>
        private static T GetAttribute<T>(MemberInfo member) where T : Attribute
        {
            return GetAttributes<T>(member).FirstOrDefault();
        }

        /// <summary>
        /// A lazy iterator over the attributes declared directly on the member (inherit false),
        /// each cast to T.
        /// </summary>
        private static IEnumerable<T> GetAttributes<T>(MemberInfo member) where T : Attribute
        {
            var attributes = member.GetCustomAttributes(typeof(T), false);
            for (int i = 0; i < attributes.Length; i++)
            {
                yield return (T)attributes[i];
            }
        }

        /// <summary>
        /// Flattens a content item's properties into result, recursing into block properties to
        /// build nested dictionaries. For example, Title "Hello" plus a block Hero whose Heading is
        /// "X" gives {"Title":"Hello","Hero":{"Heading":"X"}}.
        /// </summary>
        public static Dictionary<string, object> GetAllContentProperties(IContentData content, Dictionary<string, object> result)
        {
            foreach (var property in content.Property)
            {
                // A block property is recognised as any closed generic type built from
                // PropertyBlock<>.
                if (property.GetType().IsGenericType && property.GetType().GetGenericTypeDefinition() == typeof(PropertyBlock<>))
                {
                    //block
                    var dic = new Dictionary<string, object>();
                    // The nested dictionary is added before recursing, so the block's key appears
                    // even if the block has no non-null values. Dictionary.Add throws when a name
                    // is already present in result.
                    result.Add(property.Name, dic);
                    GetAllContentProperties((IContentData)property.Value, dic);
                    continue;
                }
                // Non-block properties with a null value are left out, and the rest are stored as
                // their ToString text.
                if (property.Value != null)
                {
                    result.Add(property.Name, property.Value.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the status payload for the project. UnimportedContent and UnpublishedContent come
        /// from the caller, not from project fields.
        /// </summary>
        public TranslationProjectResult ToResult(bool anyUnImportedContent, bool anyUnPublishedContent)
        {
            // PercentageCompleted becomes 100 when CanImport, CanPublish, DoImport or DoPublish
            // says work is ready. For example, with a stored value of 40 and only DoPublish set,
            // the result reports 100.
            return new TranslationProjectResult
            {
                Id = ContentLink.ID.ToString(),
                Status = Status,
                Error = Error,
                ErrorMessage = ErrorMessage,
                PercentageCompleted = CanImport || CanPublish || DoImport.HasValue || DoPublish.HasValue ? 100 : PercentageCompleted,
                UnimportedContent = anyUnImportedContent,
                UnpublishedContent = anyUnPublishedContent,
                isSending = IsSending
            };
        }

        /// <summary>
        /// Builds the JSON view of this project's assets. It loads the TranslationProjectAsset
        /// children for progress data, resolves each item in Content, and sorts them into block and
        /// non-block lists.
        /// </summary>
        public TranslationProjectJson ToJsonModel(IContentRepository cr, TranslationProject translationProject, bool displayCodeForCommerceNode)
        {
            var assets = cr.GetChildren<TranslationProjectAsset>(ContentLink);

            var project = new TranslationProjectJson { ID = ContentLink.ID };

            // Items with a null or empty ContentLink are dropped before loading, and each
            // remaining item is loaded through cr.Get.
            var contents = Content != null
                ? Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => cr.Get<IContent>(x.ContentLink)).ToList()
                : new List<IContent>();

            var c = ServiceLocator.Current.GetInstance<IContentRepository>();

                foreach (var content in contents.AsEnumerable())
                {
                    // Deleted content is left out of both asset lists.
                    if (content.IsDeleted) continue;
                    var asset = new TranslationProjectAssetJson()
                    {
                        Name = content.Name,
                    };

                    // Progress is matched by content ID alone. An asset matches when its ItemRef
                    // points to the item or its SuccessSendContents contains it, and the first
                    // match wins.
                    var item = assets.FirstOrDefault(x => (!ContentReference.IsNullOrEmpty(x.ItemRef) && x.ItemRef.ID == content.ContentLink.ID) || (x.SuccessSendContents != null && x.SuccessSendContents.Items.Any(i=>i.ContentLink.ID == content.ContentLink.ID)));
                    
                    // For example, a matched PercentageComplete of 75 gives "75%"; with no match
                    // the status is an empty string.
                    asset.Status = item != null ? item.PercentageComplete + "%" : "";

                    asset.ID = content.ContentLink.ID.ToString();

                    // Blocks go to BlockAssets; every other type goes to Assets.
                    if (content is BlockData)
                    {
                        asset.IsDeleted = content?.IsDeleted ?? false;
                        asset.ProviderName = "";
                        asset.ID = content.ContentLink.ID.ToString();
                        project.BlockAssets.Add(asset);
                    }
                    else
                    {
                        if (content is PageData data)
                        {
                            asset.ProviderName = "";
                            asset.ID = content.ContentLink.ID.ToString();
                            asset.IsDeleted = data.IsDeleted;
                        }
                        else
                        {
                            // Content that is neither a block nor a page is labelled with the
                            // provider name "GetaCategories".
                            asset.ProviderName = "GetaCategories";
                            asset.ID = content.ContentLink.ID.ToString();
                            asset.IsDeleted = content.IsDeleted;
                        }

                        project.Assets.Add(asset);
                    }
                }

            // Only projects with Status 0 are reported as editable.
            project.Editable = Status == 0;
            return project;
        }

        /// <summary>
        /// Maps the languages in DoImportLanguage through the given mapping XML.
        /// </summary>
        public IList<string> GetImportLanguages(string languageMappingXml)
        {
            return MappingLanguage(DoImportLanguage, languageMappingXml);
        }

        /// <summary>
        /// Maps the languages in DoPublishLanguage through the given mapping XML.
        /// </summary>
        public IList<string> GetPublishLanguages(string languageMappingXml)
        {
            return MappingLanguage(DoPublishLanguage, languageMappingXml);
        }

        /// <summary>
        /// Splits a comma-separated list and maps each code with LanguageMapping.Get, keeping the
        /// input order and any duplicates. For example, "en,sv" gives two mapped entries.
        /// </summary>
        private IList<string> MappingLanguage(string languages, string languageMappingXml)
        {
            var result = new List<string>();
            // A null or empty list returns an empty result rather than one entry for an empty
            // code.
            if (string.IsNullOrEmpty(languages)) return result;
            // Parts are not trimmed, so "en, sv" passes " sv", with its leading space, to the
            // mapping.
            var languageArr = languages.Split(',');
            result.AddRange(languageArr.Select(language => LanguageMapping.Get(language, languageMappingXml)));
            return result;
        }
    }

    /// <summary>
    /// Lists the analysis codes of the first Workspace under the root page. It returns an empty
    /// list when there is no workspace or it has no codes.
    /// </summary>
    public class AnalysisCodeSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var selectItems = new List<SelectItem>();
            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace != null)
            {
                if (workspace.AnalysisCodes != null)
                {
                    foreach (var analysis in workspace.AnalysisCodes)
                    {
                        selectItems.Add(new SelectItem { Text = analysis.Name, Value = analysis.Value });
                    }
                }
            }
            return selectItems;
        }
    }

    /// <summary>
    /// Offers every enabled language branch, showing its Name and storing its LanguageID. The
    /// sequence is built lazily when it is enumerated.
    /// </summary>
    public class LanguageSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            return ServiceLocator.Current
                .GetInstance<ILanguageBranchRepository>()
                .ListEnabled()
                .Select(x => new SelectItem { Text = x.Name, Value = x.LanguageID });
        }
    }

    /// <summary>
    /// Adds Title so a dropdown can carry the full name while Text shows a shortened one.
    /// </summary>
    public class SelectItemExtend : SelectItem
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// Lists the project configurations of the first Workspace under the root page. Text is
    /// shortened to about 20 characters, and Value and Title keep the full name.
    /// </summary>
    public class ClientSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var selectItems = new List<SelectItemExtend>();
            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (workspace != null && workspace.ProjectConfiguration != null &&
                workspace.ProjectConfiguration.Any())
            {
                selectItems = workspace.ProjectConfiguration
                    .Select(x => new SelectItemExtend()
                    {
                        Text = GetMaskText(x.Name, 20),
                        Value = x.Name,
                        Title = x.Name,
                    }).ToList();
            }

            return selectItems;
        }

        /// <summary>
        /// Shortens name near position and appends "...", preferring to cut at a space. For
        /// example, "International Marketing Team" (28 chars) has 't' at index 19, and the next
        /// space is at index 23, which is within 30, so it returns "International Marketing...".
        /// </summary>
        private string GetMaskText(string name, int position)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            if (name.Length <= position)
            {
                return name;
            }

            // A space exactly at index position-1 is cut off, keeping position-1 characters before
            // the ellipsis.
            if (name[position - 1] == ' ')
            {
                return name.Substring(0, position - 1) + "...";
            }

            var end = name.IndexOf(' ', position - 1);
            // When there is no later space, or the next one is past index position+10, the text is
            // cut hard at position characters.
            if (end < 0 || end > position + 10)
            {
                return name.Substring(0, position) + "...";
            }
            return name.Substring(0, end) + "...";
        }
    }

    /// <summary>
    /// Payload filled by TranslationProject.ToResult.
    /// </summary>
    public class TranslationProjectResult : ResultModel
    {
        public int Status { get; set; }

        public int PercentageCompleted { get; set; }

        public bool isSending { get; set; }

        public bool UnimportedContent { get; set; }

        public bool UnpublishedContent { get; set; }
    }

    /// <summary>
    /// The stored values are "0" for KeepAllFromDestination and "1" for MergeDestinationAndSource.
    /// The ImportOption default of "0" picks the first.
    /// </summary>
    public class ImportSettingSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            return new ISelectItem[]
            {
                new SelectItem
                {
                    Text = ImportSettingEnum.KeepAllFromDestination.GetEnumDescription(),
                    Value = "0"
                },
                new SelectItem
                {
                    Text = ImportSettingEnum.MergeDestinationAndSource.GetEnumDescription(),
                    Value = "1"
                }
            };
        }
    }

    /// <summary>
    /// NonPublishable is listed first with value "1", and Publishable second with value "0", which
    /// is the Publishable default.
    /// </summary>
    public class PublishableSettingSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            return new ISelectItem[]
            {
                 new SelectItem
                {
                    Text = PublishSettingEnum.NonPublishable.GetEnumDescription(),
                    Value = "1"
                },
                new SelectItem
                {
                    Text = PublishSettingEnum.Publishable.GetEnumDescription(),
                    Value = "0"
                },

            };
        }
    }
}
