/*
 * Input to SendProject: job and project metadata, the source language, target languages and the
 * assets to send. It also declares the name/value pair type that read results use.
 */
using System;
using System.Collections.Generic;

namespace GarnoNex.Model
{
    public class ReadProjectPropertyModel
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    public class SendProjectModel : ProjectModel
    {
        public SendProjectModel()
        {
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
        /// <summary>
        /// SendProject loops over this array, so it must be non-null even though each asset carries
        /// its own languages.
        /// </summary>
        public string[] TargetLanguages { get; set; }

        /// <summary>
        /// Formats job start and due dates as year-month-day with a 24-hour, zero-padded time.
        /// </summary>
        public static string DateFormat { get { return "yyyy-MM-dd HH:mm:ss"; } }
        public string ProjectTags
        {
            get
            {
                // Fixed tags sent with every SubmitProject; the property has no setter.
                return "project, submission, test";
            }
        }

        public string PoReference { get; set; }

        public string SEOTranslation { get; set; }

        public string SpecialInstruction { get; set; }

        /// <summary>
        /// Copied into the job metadata as given; SendProject does not compare it with
        /// Assets.Count.
        /// </summary>
        public int AssetTaskCount { get; set; }

        /// <summary>
        /// For storing project-specific data needed to add project analysis codes
        /// </summary>
        public IList<AnalysisCode> AnalysisCodes { get; set; }
    }
}
