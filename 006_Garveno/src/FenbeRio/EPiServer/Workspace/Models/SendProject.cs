/*
 * Carries everything needed to submit a project: SendProjectModel adds job details, start and due
 * dates, source and target languages, PO reference, provider, flags and analysis codes to
 * ProjectModel. SendProjectAssetModel describes one asset with its bytes, asset DTO and target
 * languages. The asset class keeps its single TargetLanguage and its TargetLanguages array in
 * step, so whichever of the two is set last decides both values.
 */
using System;
using System.Collections.Generic;
using Garveno.Translate.Xml;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class SendProjectModel : ProjectModel
    {
        public SendProjectModel()
        {
            // Only Assets is created here; TargetLanguages and AnalysisCodes stay null until they
            // are assigned.
            Assets = new List<SendProjectAssetModel>();
        }

        public string Xml { get; set; }
        public string JobName { get; set; }
        public string JobProducerId { get; set; }
        public string JobDescription { get; set; }
        public string JobClient { get; set; }
        public string JobCreator { get; set; }
        public string JobCreatorContactEmail { get; set; }
        public DateTime JobStartDate { get; set; }
        public DateTime JobDueDate { get; set; }
        public List<SendProjectAssetModel> Assets { get; set; }

        public string SourceLanguage { get; set; }
        public string[] TargetLanguages { get; set; }
        /// <summary>
        /// Static format string: four-digit year, 24-hour hours (HH) and seconds.
        /// </summary>
        public static string DateFormat => "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Fixed text, the same for every instance; it cannot be set.
        /// </summary>
        public string ProjectTags => "project, submission, test";

        public string PoReference { get; set; }
        public string SEOTranslation { get; set; }
        public string SpecialInstruction { get; set; }
        public int AssetTaskCount { get; set; }
        public string ProviderId { get; set; }
        public bool IsTranslatePageName { get; set; }

        public bool IsTranslateUrl { get; set; }

        public IList<AnalysisCode> AnalysisCodes { get; set; }
    }

    public class SendProjectAssetModel
    {
        private string _targetLanguage;
        private string[] _targetLanguages;

        public string CmsJobId { get; set; }
        public int CmsAssetId { get; set; }
        public string Name { get; set; }
        public byte[] FileBytes { get; set; }
        public IAssetDtoType Asset { get; set; }
        public string TargetNativeAssetID { get; set; }

        /// <summary>
        /// Setting { "de", "fr" } also sets TargetLanguage to "de". A null or empty array leaves
        /// the previous TargetLanguage in place.
        /// </summary>
        public string[] TargetLanguages
        {
            get { return _targetLanguages; }
            set
            {
                _targetLanguages = value;
                if (value != null & value?.Length > 0)
                    _targetLanguage = value[0];
            }
        }

        /// <summary>
        /// Setting a single language replaces the array with a one-element array; setting null
        /// gives an array holding one null.
        /// </summary>
        public string TargetLanguage
        {
            get { return _targetLanguage; }
            set
            {
                _targetLanguage = value;
                _targetLanguages = new[] { _targetLanguage };
            }
        }
    }
}
