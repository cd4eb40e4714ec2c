/*
 * Defines the content item that stores one translation project and the editor dropdowns that feed
 * its fields. Editors fill the "Lion Content" and "Advanced" groups. The hidden fields carry job
 * state, such as status, progress, pending import and publish dates, and the assets that were
 * sent. SetDefaultValues seeds a new project from the first Workspace found under the root page.
 * ToResult and ToJsonModel turn a stored project into status and listing models, and the language
 * helpers map the pending import and publish languages through LanguageMapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using EPiServer.DataAnnotations;
using EPiServer.Shell.ObjectEditing;
using Microsoft.Extensions.Logging;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;
using FenbeRio.EPiServer.Workspace.Models;
using Castle.Core.Internal;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using EPiServer.SpecializedProperties;
using System.Reflection;
using EPiServer.Shell;

namespace Garveno.Translate
{
    /// <summary>
    /// A BasicContent type, so it is neither a page nor a block. Its virtual properties are the
    /// stored content properties, and the attributes on each one set how the CMS edit form shows
    /// it.
    /// </summary>
    [ContentType(GUID = "6F5D440C-7418-464C-8739-FED5EF63580F", Description = "A project (collection of pages) that is sent for translation to Garveno")]
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    public class TranslationProject : BasicContent
    {
        /// <summary>
        /// Stored as a numeric string that must equal one of the values offered by
        /// ImportSettingSelectionFactory. It reaches ImportOption through the DefaultValue loop in
        /// SetDefaultValues.
        /// </summary>
        private const string importOptionDefaultValue = "0";
        /// <summary>
        /// Same as the import default, but matched against the values offered by
        /// PublishableSettingSelectionFactory.
        /// </summary>
        private const string publishOptionDefaultValue = "0";
        /// <summary>
        /// Format of the UTC timestamp put at the start of the log line written when the provider
        /// lookup fails.
        /// </summary>
        private const string FormatDate = "dd/MM/yyyy HH:mm"; 
        /// <summary>
        /// Static, so all instances share it; the logger is resolved through the service locator
        /// when Service is read.
        /// </summary>
        private static readonly Injected<ILogger<TranslationProject>> _logger;

        /// <summary>
        /// The value is an int, but the custom MultiSelectEditorDescriptor decides how the editor
        /// shows it.
        /// </summary>
        [EditorDescriptor(EditorDescriptorType = typeof(MultiSelectEditorDescriptor))]
        [Display(
           Name = "Pages to translate",
           Description = "Pages to translate",
           GroupName = "Lion Content",
           Order = 10)]
        public virtual int Pages { get; set; }

        [BackingType(typeof(PropertyLanguage))]
        [Required]
        [Display(
           Name = "Source Language",
           Description = "Language to translate from",
           GroupName = "Lion Content",
           Order = 20)]
        public virtual string SourceLanguage { get; set; }

        /// <summary>
        /// SelectMany keeps all chosen language IDs together in this one string property.
        /// </summary>
        [SelectMany(SelectionFactoryType = typeof(LanguageSelectionFactory))]
        [Display(
            Name = "Translate to",
            Description = "Language to translate to",
            GroupName = "Lion Content",
            Order = 30)]
        public virtual string TargetLanguages { get; set; }

        /// <summary>
        /// Seeded in SetDefaultValues from the workspace default provider or the first provider
        /// found.
        /// </summary>
        [Display(
            Name = "Translation providers",
            Description = "",
            GroupName = "Lion Content",
            Order = 40)]
        [SelectOneEx(SelectionFactoryType = typeof(AlowProviderSelectionFactory))]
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

        [Editable(true)]
        [Display(
            Name = "SEO Translation",
            Description = "Include SEO translation in this project",
            GroupName = "Lion Content",
            Order = 60)]
        public virtual bool SEOTranslation { get; set; }

        [Display(
            Name = "Copy source to target",
            Description = "",
            GroupName = "Lion Content",
            Order = 65)]
        public virtual bool IsCopySourceToTarget { get; set; }

        /// <summary>
        /// Culture specific, so each language branch of the project keeps its own list of reference
        /// media.
        /// </summary>
        [Display(
           GroupName = "Lion Content",
           Name = "Support Asset",
           Description = "Reference material for aiding translation.",
           Order = 70)]
        [CultureSpecific]
        [UIHint("mediafile")]
        [AllowedTypes(typeof(ImageData), typeof(MediaData))]
        public virtual IList<ContentReference> SupportAsset { get; set; }

        /// <summary>
        /// The option Value and Title are the full configuration name; only the display Text is
        /// shortened, by ClientSelectionFactory.GetMaskText.
        /// </summary>
        [Display(
           Name = "Project Configuration",
           Description = "",
           GroupName = "Lion Content",
           Order = 75)]
        [SelectOneEx(SelectionFactoryType = typeof(ClientSelectionFactory))]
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
        [UIHint("textarea")]
        [MaxLength(2000, ErrorMessage = "Max length of Special Instruction is 2000 characters")]
        public virtual string SpecialInstruction { get; set; }

        /// <summary>
        /// A radio group, so the editor picks one code from the workspace's AnalysisCodes list,
        /// even though the property type is a list.
        /// </summary>
        [SelectRadioGroup(SelectionFactoryType = typeof(AnalysisCodeSelectionFactory))]
        [Display(
                    Name = "Analysis Codes",
                    Description = "Analysis Codes to translate",
                    GroupName = "Lion Content",
                    Order = 100)]
        public virtual IList<AnalysisCode> AnalysisCode { get; set; }

        /// <summary>
        /// Rendered by SendJobDescriptor as the send control; the stored int is not read anywhere
        /// else here.
        /// </summary>
        [EditorDescriptor(EditorDescriptorType = typeof(SendJobDescriptor))]
        [Display(
                    Name = "Send Job for Translation",
                    Description = "",
                    GroupName = "Lion Content",
                    Order = 110)]
        public virtual int SendJob { get; set; }

        /// <summary>
        /// Set to -1 in SetDefaultValues for new projects.
        /// </summary>
        [Display(
                    Name = "CMS Project",
                    Description = "Use project mode from Optimizely",
                    GroupName = "Advanced",
                    Order = 35)]
        [SelectOneEx(SelectionFactoryType = typeof(ProjectsSelectionFactory))]
        public virtual int ProjectId { get; set; }

        [Display(
                    Name = "Auto import",
                    Description = "The job will import contents automatically after receiving the translation.",
                    GroupName = "Advanced",
                    Order = 53)]
        public virtual bool IsAutoImport { get; set; }

        [Display(
                    Name = "Scheduled publish date",
                    Description = "Scheduled publish date",
                    GroupName = "Advanced",
                    Order = 55)]
        public virtual DateTime? PublishDateLion { get; set; }

        /// <summary>
        /// The default text is written literally in SetDefaultValues, so it must match a value from
        /// AutoPublishSelectionFactory to show as selected.
        /// </summary>
        [SelectOne(SelectionFactoryType = typeof(AutoPublishSelectionFactory))]
        [Display(
                    Name = "Scheduled publish",
                    Description = "- When any language is imported: the translation job will publish the content based on the schedule after any language is imported.\r\n" +
                    "- When all languages are imported: the translation job will wait until all the contents in all languages are imported before publishing them based on the schedule.",
                    GroupName = "Advanced",
                    Order = 59)]
        public virtual string AutoPublish { get; set; }

        /// <summary>
        /// Read-only in the editor; the send process fills it.
        /// </summary>
        [Display(
                    Name = "Job Id",
                    Description = "",
                    GroupName = "Advanced",
                    Order = 100)]
        [Editable(false)]
        public virtual string JobId { get; set; }

        [Display
        (
            Name = "Error",
            Description = "",
            GroupName = "Advanced",
            Order = 105
        )]
        public virtual bool Error { get; set; }

        /// <summary>
        /// Hidden and read-only; holds the text that goes with Error and ToResult reports it.
        /// </summary>
        [Editable(false)]
        [Display(
            Name = "Error message",
            Description = "",
            GroupName = "Advanced",
            Order = 110)]
        [UIHint("textarea")]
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
            Description = "The job will ignore all the error fields, and error property types when importing.\r\n" +
                          "For the list of ignore fields, please check in the asset log.",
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
        /// The workspace settings in force when the project was sent, copied onto it by the send.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual bool UseGroupedAssetHandling { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool IsIncludeGetaContent { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool IsCopyMediaFiles { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool IsCopyDocumentFiles { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool SendCompletedJob { get; set; }

        [ScaffoldColumn(false)]
        public virtual IList<int> RestrictTranslatePropertyIds { get; set; }

        [ScaffoldColumn(false)]
        public virtual IList<int> RestrictCopyPropertyIds { get; set; }

        [ScaffoldColumn(false)]
        public virtual string CreatedBy { get; set; }

        /// <summary>
        /// Excluded from Newtonsoft JSON serialization of the project, so the log text never enters
        /// serialized copies.
        /// </summary>
        [Display(
            Name = "Log",
            Description = "",
            GroupName = "Advanced",
            Order = 150)]
        [UIHint("textarea")]
        [JsonIgnore]
        public virtual string Log { get; set; }

        /// <summary>
        /// Long string backing, so large payloads are not held to the short-string length limit.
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

        [ScaffoldColumn(false)]
        public virtual ContentArea Content { get; set; }

        [ScaffoldColumn(false)]
        public virtual string CommerceContentIds { get; set; }

        /// <summary>
        /// True only when a Property collection exists and holds no entries. When Property is null
        /// the comparison gives null, which is not 0, so the result is false.
        /// </summary>
        public bool IsNull => this.Property?.Count == 0;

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

        /// <summary>
        /// Hidden processing state kept as a string, separate from the numeric Status.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual string ProcessingStatus
        {
            get; set;
        }

        [ScaffoldColumn(false)]        
        public virtual ContentArea Assets { get; set; }

        /// <summary>
        /// Pending import time; when set, ToResult reports 100 percent. Its languages are listed in
        /// DoImportLanguage.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual DateTime? DoImport { get; set; }

        /// <summary>
        /// Comma-separated language list, read by GetImportLanguages.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual string DoImportLanguage { get; set; }

        /// <summary>
        /// Pending publish time, paired with DoPublishLanguage and read by GetPublishLanguages.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual DateTime? DoPublish { get; set; }

        [ScaffoldColumn(false)]
        public virtual string DoPublishLanguage { get; set; }

        [ScaffoldColumn(false)]
        public virtual string StatusStr { get; set; }

        /// <summary>
        /// Compared with SendJobStatus values; ToJsonModel lets the project be edited only while
        /// this equals SendJobStatus.None.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual int Status { get; set; }

        [ScaffoldColumn(false)]
        public virtual int OldVersionStatus { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool HasSameStatusAtLanguageLevel { get; set; }

        [ScaffoldColumn(false)]
        public virtual bool IsSending { get; set; }

        [ScaffoldColumn(false)]
        public virtual DateTime? SendDate { get; set; }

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
        /// The DefaultValue here is applied by the attribute loop in SetDefaultValues, so the
        /// option comes pre-selected on new projects.
        /// </summary>
        [SelectOne(SelectionFactoryType = typeof(ImportSettingSelectionFactory))]
        [DefaultValue(importOptionDefaultValue)]
        [Display(
            Name = "Import option",
            Description = "- Keep all from source translation: If this is selected, when importing translation project, all data from the translated version will overwrite the current version \n" +
                          "- Merge source translation and target: If this is selected, when importing translation project, system will: \n" +
                          "\t+ Overwrite the blocks that has same ID from the translated version to current version. \n" +
                          "\t+ Keep all blocks that available on current version but not in translated version. \n" +
                          "\t+ Keep all blocks that available on translated version but not in current version.",
            GroupName = "Advanced",
            Order = 80)]
        public virtual string ImportOption { get; set; }

        [SelectOne(SelectionFactoryType = typeof(PublishableSettingSelectionFactory))]
        [DefaultValue(publishOptionDefaultValue)]
        [Display(
                    Name = "Publish option",
                    Description = "- Publish if source is not Published: If this is selected then the target assets will publish even if the source assets are not yet published. \n" +
                                  "- Publish if source is Published: If this is selected then the target assets can only be published if the source assets are published.",
                    GroupName = "Advanced",
                    Order = 81
        )]
        public virtual string Publishable { get; set; }

        /// <summary>
        /// Fills a new project in three steps: the DefaultValue attributes, then the workspace
        /// provider, then fixed values for ProjectId, AutoPublish and IsCopyAssets. The fixed
        /// values come last, so they win over any attribute default for those fields.
        /// </summary>
        public override void SetDefaultValues(ContentType contentType)
        {
            // Attributes are read from the base of the runtime type. Defaults are therefore found
            // only when the instance's type derives from the class that declares them, and the
            // whole block is skipped if there is no base type.
            var baseType = GetType().BaseType;
            if (baseType != null)
            {
                PropertyInfo[] properties = baseType.GetProperties();
                foreach (var pro in properties)
                {
                    // Each property that has a DefaultValue gets that value through the string
                    // indexer, keyed by the property name.
                    var value = pro.GetAttribute<DefaultValueAttribute>();
                    if (value != null)
                        this[pro.Name] = value.Value;
                }

                // Uses the first Workspace child of the root page; this lookup is outside the try,
                // so its failures reach the caller.
                var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

                try
                {
                    // The async provider list is awaited with a blocking call. Reading
                    // DefaultProviderId then throws when no workspace was found, and that lands in
                    // the catch below.
                    var listProviders = workspace.GetTranslationProviders().GetAwaiter().GetResult();
                    // Picks the first non-null of three: the workspace default provider, the first
                    // LionProviders entry, or the first fetched provider. For example, with no
                    // default but LionProviders holding "A" and "B", ProviderId becomes "A".
                    this["ProviderId"] = workspace.DefaultProviderId ?? workspace.LionProviders?.FirstOrDefault()?.ProviderId ??
                                         listProviders.FirstOrDefault()?.ProviderId;
                }
                catch (Exception ex)
                {
                    // A failed lookup is only logged; ProviderId stays unset and the rest of the
                    // defaults still apply.
                    _logger.Service.LogErrorLion(ex,
                        $"{DateTime.UtcNow.ToString(FormatDate)}:Error get providers");
                }

                this["ProjectId"] = -1;
                this["AutoPublish"] = "When any language is imported";
                this["IsCopyAssets"] = false;
            }
            base.SetDefaultValues(contentType);
        }

        /// <summary>
        /// Flattens a content item into nested dictionaries. A block property becomes a child
        /// dictionary filled by a recursive call, and each other non-null value becomes its
        /// ToString text. For example, Heading "Hi" plus a block Teaser with Title "T" gives
        /// {"Heading":"Hi","Teaser":{"Title":"T"}}.
        /// </summary>
        public static Dictionary<string, object> GetAllContentProperties(IContentData content,
            Dictionary<string, object> result)
        {
            foreach (var property in content.Property)
            {
                // Only closed generic PropertyBlock<T> instances count as blocks. Their values are cast to
                // IContentData so their own Property collection can be walked.
                if (property.GetType().IsGenericType &&
                    property.GetType().GetGenericTypeDefinition() == typeof(PropertyBlock<>))
                {
                    // The child dictionary is added before it is filled, so the caller's tree
                    // holds it at once. Add throws if result already has a key with the same
                    // property name.
                    var subResult = new Dictionary<string, object>();
                    result.Add(property.Name, subResult);
                    GetAllContentProperties((IContentData)property.Value, subResult);
                }
                else if (property.Value != null)
                {
                    // Properties with null values are left out entirely, so a missing key means
                    // null, not an empty string.
                    result.Add(property.Name, property.Value.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the status model. Progress is forced to 100 as soon as any import or publish step
        /// is ready or scheduled. For example, with PercentageCompleted 40 and CanImport true, the
        /// result shows 100; with all four flags clear, it shows 40.
        /// </summary>
        public TranslationProjectResult ToResult(bool anyUnImportedContent, bool anyUnPublishedContent)
        {
            return new TranslationProjectResult()
            {
                Id = ContentLink.ID.ToString(),
                Status = Status,
                Error = Error,
                ErrorMessage = ErrorMessage,
                PercentageCompleted = !CanImport && !CanPublish && !DoImport.HasValue && !DoPublish.HasValue ? PercentageCompleted : 100,
                UnimportedContent = anyUnImportedContent,
                UnpublishedContent = anyUnPublishedContent,
                isSending = IsSending
            };
        }
        
        /// <summary>
        /// Lists each non-deleted item in Content, with the progress of its matching child
        /// TranslationProjectAsset. Blocks go to BlockAssets and all other content to Assets.
        /// </summary>
        public TranslationProjectJson ToJsonModel(IContentRepository cr, TranslationProject translationProject, bool displayCodeForCommerceNode)
        {
            // Child TranslationProjectAsset items of this project; each one records progress for
            // the content it sent.
            var assets = cr.GetChildren<TranslationProjectAsset>(ContentLink);
            var results = new TranslationProjectJson()
            {
                ID = ContentLink.ID,
            };
            // Entries with empty links are skipped. Each remaining link is loaded through the
            // repository before the loop, and a null Content area gives an empty list.
            foreach (var content in (Content == null
                    ? new List<IContent>()
                    : Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                        .Select(x => cr.Get<IContent>(x.ContentLink)).ToList()).AsEnumerable())
            {
                // Deleted content is left out of both lists.
                if (content.IsDeleted) continue;
                var result = new TranslationProjectAssetJson()
                {
                    Name = content.Name,
                };
                // Finds an asset by content ID only, either through its ItemRef or through its
                // SuccessSendContents list; the first match wins.
                var asset = assets.FirstOrDefault(x => (!ContentReference.IsNullOrEmpty(x.ItemRef) && x.ItemRef.ID == content.ContentLink.ID) || 
                                                        (x.SuccessSendContents != null && x.SuccessSendContents.Items.Any(i => i.ContentLink.ID == content.ContentLink.ID)));
                // An empty string when no asset matches, otherwise the number with a percent sign,
                // such as "75%".
                result.Status = asset == null ? "" : asset.PercentageComplete + "%";
                result.ID = content.ContentLink.ID.ToString();
                // Blocks are reported separately from pages and other content.
                if (content is BlockData)
                {
                    result.IsDeleted = (content as IContent).IsDeleted;
                    result.ProviderName = "";
                    result.ID = content.ContentLink.ID.ToString();
                    results.BlockAssets.Add(result);
                }
                else
                {
                    if (content is PageData page)
                    {
                        result.ProviderName = "";
                        result.ID = content.ContentLink.ID.ToString();
                        result.IsDeleted = page.IsDeleted;
                    }
                    else
                    {
                        // Content that is neither a block nor a page is reported under the
                        // "GetaCategories" provider name.
                        result.ProviderName = "GetaCategories";
                        result.ID = content.ContentLink.ID.ToString();
                        result.IsDeleted = content.IsDeleted;
                    }

                    results.Assets.Add(result);
                }
            }

            // Editing is allowed only before the job leaves the None status.
            results.Editable = Status == (int)SendJobStatus.None;
            return results;
        }

        /// <summary>
        /// Maps the languages waiting for import through the given mapping XML.
        /// </summary>
        public IList<string> GetImportLanguages(string languageMappingXml)
        {
            return MappingLanguage(DoImportLanguage, languageMappingXml);
        }

        /// <summary>
        /// Same mapping as GetImportLanguages, but for the languages waiting to be published.
        /// </summary>
        public IList<string> GetPublishLanguages(string languageMappingXml)
        {
            return MappingLanguage(DoPublishLanguage, languageMappingXml);
        }

        /// <summary>
        /// Splits a comma-separated list and maps each part with LanguageMapping.Get, keeping order
        /// and duplicates. For example, "sv,de" gives the mapped values of "sv" and "de". Parts are
        /// not trimmed, so "sv, de" passes " de". A null or empty list gives an empty result.
        /// </summary>
        private IList<string> MappingLanguage(string languages, string languageMappingXml)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(languages))
            {
                return result;
            }

            var languageList = languages.Split(',');
            result.AddRange(languageList
                .Select(language => LanguageMapping.Get(language, languageMappingXml)));

            return result;
        }
    }

    /// <summary>
    /// Offers the analysis codes of the first Workspace under the root page. If there is no
    /// workspace or it has no codes, the list is empty.
    /// </summary>
    public class AnalysisCodeSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var codes = new List<SelectItem>();
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (workspace?.AnalysisCodes != null)
            {
                foreach (AnalysisCode analysisCode in workspace.AnalysisCodes)
                {
                    codes.Add(new SelectItem()
                    {
                        Text = analysisCode.Name,
                        Value = analysisCode.Value
                    });
                }
            }

            return codes;
        }
    }

    /// <summary>
    /// Offers every enabled language branch, with its name as Text and its language ID as Value.
    /// The Select is deferred, so each enumeration queries the repository again.
    /// </summary>
    public class LanguageSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var result = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled().Select(x =>
                new EPiServer.Shell.ObjectEditing.SelectItem() { Text = x.Name, Value = x.LanguageID });
            return result;
        }
    }

    /// <summary>
    /// Adds Title so the full name can travel with an option whose Text may be shortened.
    /// </summary>
    public class SelectItemExtend : SelectItem{
        public string Title { get; set; }
    } 
    
    /// <summary>
    /// Offers one option per project configuration of the first Workspace under the root page, or
    /// none if there is none.
    /// </summary>
    public class ClientSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var codes = new List<SelectItemExtend>();
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (workspace?.ProjectConfiguration != null && workspace.ProjectConfiguration.Any())
            {
                codes = workspace.ProjectConfiguration.Select(x => new SelectItemExtend()
                {
                    Text = GetMaskText(x.Name,20),
                    Value = x.Name,
                    Title = x.Name
                }).ToList();
            }

            return codes;
        }

        /// <summary>
        /// Shortens a name to about the given length, breaking at the next space when that space is
        /// at most 10 characters past the limit. With position 20, "International product launch"
        /// becomes "International product..." because the space at index 21 is used. "Marketing
        /// campaign spring" has no later space, so it becomes "Marketing campaign s...".
        /// </summary>
        private string GetMaskText(string name,int position)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            // Names of at most the given length are returned whole.
            if (name.Length<=position)
            {
                return name;
            }

            // If the character at the limit is a space, the name is returned whole, without being
            // cut.
            if (name[position-1]==' ')
            {
                return name;
            }

            // Searches from the limit character onward for the next space.
            var pos = name.IndexOf(' ',position-1);
            // No later space, or one more than 10 characters past the limit, gives a hard cut at
            // the limit.
            if (pos<0 || pos>(position+10))
            {
                return name.Substring(0,position)+"...";
            }

            return name.Substring(0, pos) + "...";
        }
    }

    /// <summary>
    /// Status model built by TranslationProject.ToResult; the Id, Error and ErrorMessage it sets
    /// come from ResultModel.
    /// </summary>
    public class TranslationProjectResult : ResultModel
    {
        public int Status { get; set; }
        public int PercentageCompleted { get; set; }
        /// <summary>
        /// Lowercase name, filled from IsSending in ToResult.
        /// </summary>
        public bool isSending { get; set; }

        public bool UnimportedContent { get; set; }

        public bool UnpublishedContent { get; set; }
    }

    /// <summary>
    /// Offers the two import modes, each with its enum description as Text and its numeric value as
    /// a string Value, which is the form ImportOption stores.
    /// </summary>
    public class ImportSettingSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var importSettingEnum1 = new SelectItem()
            {
                Text = ImportSettingEnum.KeepAllFromDestination.GetEnumDescription(),
                Value = ((int)ImportSettingEnum.KeepAllFromDestination).ToString()
            };

            var importSettingEnum2 = new SelectItem()
            {
                Text = ImportSettingEnum.MergeDestinationAndSource.GetEnumDescription(),
                Value = ((int)ImportSettingEnum.MergeDestinationAndSource).ToString()
            };

            return new ISelectItem[] { importSettingEnum1, importSettingEnum2 };
        }
    }

    /// <summary>
    /// Offers the two publish conditions in the same numeric string form that the Publishable
    /// property stores.
    /// </summary>
    public class PublishableSettingSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var importSettingEnum1 = new SelectItem()
            {
                Text = PublishSettingEnum.Publishable.GetEnumDescription(),
                Value = ((int)PublishSettingEnum.Publishable).ToString()
            };

            var importSettingEnum2 = new SelectItem()
            {
                Text = PublishSettingEnum.NonPublishable.GetEnumDescription(),
                Value = ((int)PublishSettingEnum.NonPublishable).ToString()
            };

            return new ISelectItem[] { importSettingEnum1, importSettingEnum2 };
        }
    }
}
