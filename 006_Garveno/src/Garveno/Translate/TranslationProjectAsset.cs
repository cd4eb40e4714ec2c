/*
 * Defines the stored record for one page or block sent for translation. It holds the item it
 * refers to, its status, progress, target languages, request id, error details, logs, and content
 * areas listing items sent, imported or published. Most fields are read-only in the editor, and
 * the legacy ones are hidden and marked obsolete. New instances start with VersionLion set to 2. A
 * static helper flattens content properties into nested dictionaries, and ToJsonModel reads the
 * item in ItemRef to build a short summary.
 */
using System;
using System.Linq.Expressions;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;
using FenbeRio.Optimizely.Workspace.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Garveno.Translate
{
    /// <summary>
    /// The GUID ties this class to its stored content type, and the settings place it under the
    /// Garveno group in administration.
    /// </summary>
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    [ContentType(Description = "An individual asset (page or block) that is sent for translation to garveno",
        GUID = "F18CE385-F301-4312-A063-6E7310D40E2E")]
    public class TranslationProjectAsset : BasicContent
    {
        /// <summary>
        /// JsonIgnore keeps this potentially large text out of Json.NET serialization of the asset.
        /// Unlike most fields here, editors can change it.
        /// </summary>
        [UIHint("textarea")]
        [Display(Name = "DownloadedXML", Description = "", GroupName = "Lion Content", Order = 100)]
        [JsonIgnore]
        public virtual string DownloadedXML { get; set; }

        /// <summary>
        /// ToJsonModel loads the item through this reference, so it must point to existing content
        /// before a summary is built.
        /// </summary>
        [Display(Name = "ItemRef", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual ContentReference ItemRef { get; set; }

        /// <summary>
        /// ToJsonModel shows this value with a percent sign, so 40 becomes "40%".
        /// </summary>
        [Display(Name = "PercentageComplete", Description = "", GroupName = "Lion Content", Order = 100)]
        [Editable(false)]
        public virtual int PercentageComplete { get; set; }

        /// <summary>
        /// This field and the other legacy string fields below are hidden from editing. They stay
        /// only so that stored data still maps to them.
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
        /// Unlike the surrounding fields, the status is left editable. The numbering in the
        /// description runs from 0 (Draft) to 8 (Cancelled).
        /// </summary>
        [Display(Name = "Status", Description = "0-Draft, 1-Sending, 2-In Translation, 3-Ready for import, 4-Importing, 5-Imported, 6-Publishing, 7-Published, 8-Cancelled", GroupName = "Lion Content", Order = 100)]
        public virtual AssetEnum AssetStatus{ get; set; }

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
        /// Like DownloadedXML, the log text is excluded from JSON output.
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
        /// SetDefaultValues sets this to 2 on new instances.
        /// </summary>
        [Display(Name = "Version", Description = "", GroupName = "Lion Content", Order = 300)]
        [Editable(false)]
        public virtual int VersionLion { get; set; }

        #region Log differents updated types

        /// <summary>
        /// These areas each appear under a send, import or publish log tab. Order only sorts them
        /// within their own tab.
        /// </summary>
        [Display(Name = "Success send contents", Description = "", GroupName = "Lion Send Log", Order = 100)]
        [Editable(false)]
        public virtual ContentArea SuccessSendContents { get; set; }

        [Display(Name = "Failed imported contents", Description = "", GroupName = "Lion Import Log", Order = 101)]
        [Editable(false)]
        public virtual ContentArea FailedImportedContents { get; set; }

        [Display(Name = "Success imported contents", Description = "", GroupName = "Lion Import Log", Order = 201)]
        [Editable(false)]
        public virtual ContentArea SuccessImportedContents { get; set; }

        [Display(Name = "Success published contents", Description = "", GroupName = "Lion Publish Log", Order = 200)]
        [Editable(false)]
        public virtual ContentArea PublishedContents { get; set; }

        [Display(Name = "Failed published contents", Description = "", GroupName = "Lion Publish Log", Order = 100)]
        [Editable(false)]
        public virtual ContentArea FailedPublishContents { get; set; }

        #endregion

        /// <summary>
        /// This runs before base.SetDefaultValues. For this class and any subclass,
        /// GetType().BaseType is non-null, so new assets start with VersionLion 2.
        /// </summary>
        public override void SetDefaultValues(ContentType contentType)
        {
            var isPage = GetType().BaseType != null;
            if (isPage)
            {
                base["VersionLion"] = 2;
            }

            base.SetDefaultValues(contentType);
        }

        #region System property

        /// <summary>
        /// Exposes a private collection that is separate from the content's own Property
        /// collection.
        /// </summary>
        public PropertyDataCollection Properties => _properties;

        /// <summary>
        /// This checks only _properties, not the content's Property collection.
        /// </summary>
        public bool IsNull => _properties.Count == 0;

        private PropertyDataCollection _properties = new PropertyDataCollection();

        #endregion

        #region Helper function

        /// <summary>
        /// Fills result with one entry per property name and returns the same dictionary. A block
        /// property becomes a nested dictionary that is filled recursively, so a block named Hero
        /// holding Title becomes result["Hero"]["Title"]. Other properties are stored as their
        /// ToString text. Properties whose value is null are skipped. Add throws if result already
        /// holds a property's name.
        /// </summary>
        public static Dictionary<string, object> GetAllContentProperties(IContentData content, Dictionary<string, object> result)
        {
            foreach (var property in content.Property)
            {
                if (property.GetType().IsGenericType && property.GetType().GetGenericTypeDefinition() == typeof(EPiServer.SpecializedProperties.PropertyBlock<>))
                {
                    var cvalue = new Dictionary<string, object>();
                    // The nested dictionary is added before the recursion, so it appears even if
                    // the block has no non-null values.
                    result.Add(property.Name, cvalue);
                    GetAllContentProperties((IContentData)property.Value, cvalue);
                }
                else if (property.Value != null)
                {
                    result.Add(property.Name, property.Value.ToString());
                }
            }
            return result;
        }
        /// <summary>
        /// Builds the summary model for the item in ItemRef; the item must exist, otherwise this
        /// throws. The name comes from the content name, falling back to the PageName property.
        /// </summary>
        internal TranslationProjectAssetJson ToJsonModel(IContentRepository cr)
        {
            var item = cr.Get<IContentData>(ItemRef);
            // ID is the numeric id of ItemRef written as text, ignoring any version part.
            return new TranslationProjectAssetJson
            {
                ID = ItemRef.ID.ToString(),
                Name = (item as IContent)?.Name ?? item.Property["PageName"].Value.ToString(),
                Status = $"{PercentageComplete}%"
            };
        }

        #endregion
    }
}
