/*
 * Extends ProjectModel with the data for submitting a translation job. This covers job details and
 * dates, the assets to send, source and target languages, references, instructions, provider id,
 * translation switches and analysis codes.
 */
using System;
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class SendProjectModel : ProjectModel
    {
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

        /// <summary>
        /// Separate from each asset's TargetLanguages; nothing here keeps the two in step.
        /// </summary>
        public string[] TargetLanguages { get; set; }

        /// <summary>
        /// Date and 24-hour time to the second, in year-month-day order.
        /// </summary>
        public static string DateFormat => "yyyy-MM-dd HH:mm:ss";

        public string ProjectTags => "project, submission, test";

        public string PoReference { get; set; }

        public string SEOTranslation { get; set; }

        public string SpecialInstruction { get; set; }

        public int AssetTaskCount { get; set; }

        public string ProviderId { get; set; }

        public bool IsTranslatePageName { get; set; }

        public bool IsTranslateUrl { get; set; }

        public IList<AnalysisCode> AnalysisCodes { get; set; }

        public SendProjectModel()
        {
            // Assets starts empty, so callers can add to it at once; the list and array properties
            // not set here start as null.
            Assets = new List<SendProjectAssetModel>();
        }
    }
}
