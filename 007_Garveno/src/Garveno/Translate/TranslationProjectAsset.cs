/*
 * Defines a stored content type for one item sent out for translation. It points at the source
 * content through ItemRef and records progress, the downloaded translated XML, import and publish
 * dates, service identifiers and error state. Content areas log what was sent, imported and
 * published. Status is computed from those fields rather than stored, and is separate from the
 * editable AssetStatus. ToJsonModel loads the referenced content to build a short summary, and
 * GetAllContentProperties flattens any content's properties into nested dictionaries.
 */
namespace Garveno.Translate
{
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.DataAnnotations;
    using EPiServer.SpecializedProperties;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    [ContentType(GUID = "F18CE385-F301-4312-A063-6E7310D40E2E", Description = "An individual asset (page or block) that is sent for translation to garveno")]
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    public class TranslationProjectAsset : BasicContent
    {
        /// <summary>
        /// A property collection separate from the content's own Property storage; IsNull is true
        /// while it holds no entries.
        /// </summary>
        private readonly PropertyDataCollection _properties = new PropertyDataCollection();
        
        /// <summary>
        /// Kept out of JSON output by JsonIgnore; an empty value keeps the computed Status at
        /// InTranslation whatever the percentage.
        /// </summary>
        [UIHint("textarea")]
        [Display(Name = "DownloadedXML", Description = "", GroupName = "Lion Content", Order = 100)]
        [JsonIgnore]
        public virtual string DownloadedXML { get; set; }

        [Display(Name = "ItemRef", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual ContentReference ItemRef { get; set; }
        
        /// <summary>
        /// The computed Status only leaves InTranslation when this is exactly 100 and DownloadedXML
        /// is non-empty.
        /// </summary>
        [Display(Name = "PercentageComplete", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual int PercentageComplete { get; set; }

        /// <summary>
        /// This and the other Obsolete string and bool fields below are hidden from the editing UI
        /// by ScaffoldColumn(false).
        /// </summary>
        [Display(Name = "PendingReferredAssetsCompletion", Description = "legacy", GroupName = "Lion Content", Order = 100)]
        [ScaffoldColumn(false)]
        [Obsolete]
        public virtual bool PendingReferredAssetsCompletion { get; set; }

        [Display(Name = "AssetID", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual string AssetID { get; set; }

        [Display(Name = "ReferencedAssets", Description = "legacy", GroupName = "Lion Content", Order = 100)]
        [ScaffoldColumn(false)]
        [Obsolete]
        public virtual string ReferencedAssets { get; set; }

        [Display(Name = "ReferencingContent", Description = "legacy", GroupName = "Lion Content", Order = 100)]
        [ScaffoldColumn(false)]
        [Obsolete]
        public virtual string ReferencingContent { get; set; }

        [Display(Name = "ReferencedContent", Description = "legacy", GroupName = "Lion Content", Order = 100)]
        [ScaffoldColumn(false)]
        [Obsolete]
        public virtual string ReferencedContent { get; set; }

        [Display(Name = "ImportedDate", Description = "", GroupName = "Lion Content", Order = 100)]
        [UIHint("ExactTime")]
        [Editable(false)]
        public virtual DateTime? ImportedDate { get; set; }

        [Display(Name = "PublishedDate", Description = "", GroupName = "Lion Content", Order = 100)]
        [UIHint("ExactTime")]
        [Editable(false)]
        public virtual DateTime? PublishedDate { get; set; }

        /// <summary>
        /// Stored and editable, and independent of the read-only Status property further down,
        /// which is derived from other fields.
        /// </summary>
        [Display(Name = "Status", Description = "0-Draft, 1-Sending, 2-In Translation, 3-Ready for import, 4-Importing, 5-Imported, 6-Publishing, 7-Published, 8-Cancelled", GroupName = "Lion Content", Order = 100)]
        public virtual AssetEnum AssetStatus { get; set; }

        [Display(Name = "Target language", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual string TargetLanguage { get; set; }

        [Display(Name = "EPi Language", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual string EPiServerTargetLanguage { get; set; }
        
        [Display(Name = "RequestId", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual string RequestId { get; set; }
       
        [Display(Name = "ServiceErrorMessage", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual string ServiceErrorMessage { get; set; }

        /// <summary>
        /// Like DownloadedXML, excluded from JSON serialization.
        /// </summary>
        [Display(Name = "Log", Description = "", GroupName = "Lion Content", Order = 100)]
        [UIHint("textarea")]
        [Editable(false)]
        [JsonIgnore]
        public virtual string Log { get; set; }

        [Display(Name = "IsError", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual bool IsError { get; set; }

        /// <summary>
        /// New instances start at 2 through SetDefaultValues.
        /// </summary>
        [Display(Name = "Version", Description = "", GroupName = "Lion Content", Order = 300)]
        [Editable(false)]
        public virtual int VersionLion { get; set; }

        /// <summary>
        /// These content areas record, per stage, which contents succeeded or failed; all are
        /// read-only in the editor.
        /// </summary>
        [Display(Name = "Success send contents", Description = "", GroupName = "Lion Send Log", Order = 100)]
        [Editable(false)]
        public virtual ContentArea SuccessSendContents { get; set; }

        [Display(Name = "Failed imported contents", Description = "", GroupName = "Lion Import Log", Order = 100)]
        [Editable(false)]
        public virtual ContentArea FailedImportedContents { get; set; }

        [Display(Name = "Success imported contents", Description = "", GroupName = "Lion Import Log", Order = 200)]
        [Editable(false)]
        public virtual ContentArea SuccessImportedContents { get; set; }

        [Display(Name = "Success published contents", Description = "", GroupName = "Lion Publish Log", Order = 200)]
        [Editable(false)]
        public virtual ContentArea PublishedContents { get; set; }

        [Display(Name = "Failed published contents", Description = "", GroupName = "Lion Publish Log", Order = 100)]
        [Editable(false)]
        public virtual ContentArea FailedPublishContents { get; set; }

        /// <summary>
        /// IgnoreAttribute keeps this out of the content type's stored properties. Checks run in
        /// order: no XML or under 100% gives InTranslation, then no ImportedDate gives
        /// ReadyForImport, then no PublishedDate gives Imported, else Published. Example: XML
        /// present, 100%, ImportedDate set and PublishedDate null returns Imported.
        /// </summary>
        [IgnoreAttribute]
        public AssetEnum Status
        {
            get
            {
                if (string.IsNullOrEmpty(DownloadedXML) || PercentageComplete != 100)
                {
                    return AssetEnum.InTranslation;
                }
                if (PercentageComplete == 100)
                    if (!ImportedDate.HasValue)
                    {
                        return AssetEnum.ReadyForImport;
                    }

                if (ImportedDate.HasValue)
                    if (!PublishedDate.HasValue)
                    {
                        return AssetEnum.Imported;
                    }

                return AssetEnum.Published;
            }
        }

        /// <summary>
        /// Writes VersionLion through the property indexer before the base defaults run, guarded on
        /// the runtime type having a base type.
        /// </summary>
        public override void SetDefaultValues(ContentType contentType)
        {
            if (GetType().BaseType != null)
            {
                this["VersionLion"] = 2;
            }
            base.SetDefaultValues(contentType);
        }

        public PropertyDataCollection Properties => _properties;

        public bool IsNull => _properties.Count == 0;

        /// <summary>
        /// Walks content.Property recursively. A PropertyBlock&lt;T&gt; gets a nested dictionary
        /// added under its name before its own properties are read into it. Any other property with
        /// a non-null value is stored as its ToString text, and null values are skipped. A page
        /// with Title "Home" and a block Teaser holding Heading "Hi" gives {Title: "Home", Teaser:
        /// {Heading: "Hi"}}. Dictionary.Add throws on a name already present, and the same result
        /// instance is returned.
        /// </summary>
        public static Dictionary<string, object> GetAllContentProperties(IContentData content, Dictionary<string, object> result)
        {
            foreach (PropertyData prop in content.Property)
            {
                if (prop.GetType().IsGenericType && (prop.GetType().GetGenericTypeDefinition() == typeof(PropertyBlock<>)))
                {
                    var node = new Dictionary<string, object>();
                    result.Add(prop.Name, node);
                    GetAllContentProperties((IContentData)prop.Value, node);
                }
                else
                {
                    if (prop.Value != null)
                    {
                        result.Add(prop.Name, prop.Value.ToString());
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Loads the content that ItemRef points to. The name prefers a PageName property value and
        /// falls back to IContent.Name, and the status is the percentage as text, e.g. 45 becomes
        /// "45%".
        /// </summary>
        internal TranslationProjectAssetJson ToJsonModel(EPiServer.IContentRepository cr)
        {
            var content = cr.Get<IContentData>(ItemRef);
            return new TranslationProjectAssetJson()
            {
                ID = ItemRef.ID.ToString(),
                Name = content.Property["PageName"]?.Value?.ToString() ?? (content as IContent)?.Name,
                Status = (PercentageComplete.ToString() + "%")
            };
        }
    }
}
