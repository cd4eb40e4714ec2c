/*
 * Describes translation projects for listing: display fields, created and deadline dates as
 * TypeDateTime pairs, status, progress and error details. A wrapper adds draw and record counts.
 * Several permission flags are computed from ProjectStatus rather than stored, so setting
 * ProjectStatus changes what the project allows.
 */
using System.Collections.Generic;
using Garveno.Translate;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class TranslationProjectListModel
    {
        public IList<TranslationProjectModel> data { get; set; }
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
    }

    public class TypeDateTime
    {
        public string Display { get; set; }
        /// <summary>
        /// Numeric form of the same moment that Display shows as text.
        /// </summary>
        public long Timestamp { get; set; }
    }

    public class TranslationProjectModel
    {
        public string Id { get; set; }
        public string ProjectName { get; set; }
        public string Status { get; set; }
        public string FreewayID { get; set; }
        public int Languages { get; set; }
        public int Assets { get; set; }
        public string Creator { get; set; }
        public TypeDateTime Created { get; set; }
        public TypeDateTime Deadline { get; set; }
        public bool DeliveryAvailable { get; set; }
        public int ProjectStatus { get; set; }
        /// <summary>
        /// True only while ProjectStatus equals Draft.
        /// </summary>
        public bool CanTranslate { get { return ProjectStatus == (int) TranslateProjectStatus.Draft && ProjectStatus != (int) TranslateProjectStatus.ImportFailed; } }
        public bool CanImport { get; set; }
        public bool CanPublish { get; set; }
        /// <summary>
        /// True while translating, or whenever IsSending is set, whatever the status.
        /// </summary>
        public bool CanCancel { get { return ProjectStatus == (int) TranslateProjectStatus.Translating || IsSending; } }
        /// <summary>
        /// False only during Translating; every other status allows removal.
        /// </summary>
        public bool CanRemove { get { return ProjectStatus != (int)TranslateProjectStatus.Translating; } }
        public bool CanArchive { get; set; }
        /// <summary>
        /// Editing, like CanTranslate, requires Draft status.
        /// </summary>
        public bool CanEdit { get { return ProjectStatus == (int)TranslateProjectStatus.Draft; } }
        public string ItemLink { get; set; }
        public bool OverDue { get; set; }
        public bool HasSameStatusAtLanguageLevel { get; set; }
        public bool IsSending { get; set; }
        public string TranslationServiceStatus { get; set; }
        public int PercentageCompleted { get; set; }
        public bool Error { get; set; }
        public string ErrorMessage { get;  set; }
        public bool Archive { get; set; }
        public string FreewayLink { get; set; }
        public string AssetLogs { get; set; }
        public List<TranslationActionEnum> AllowActions { get; set; }
        public string GlobalTrackingId { get; set; }
    }
}
