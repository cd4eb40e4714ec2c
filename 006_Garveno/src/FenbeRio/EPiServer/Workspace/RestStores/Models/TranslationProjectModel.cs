/*
 * Project list row. TypeDateTime pairs display text with a numeric timestamp. CanTranslate,
 * CanCancel, CanRemove and CanEdit are computed on each read from the int ProjectStatus, compared
 * with TranslationStatusEnum values cast to int, so changing ProjectStatus changes them at once;
 * every other flag is set directly.
 */
using Garveno.Translate;
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    /// <summary>
    /// Keeps the text to show together with a long timestamp.
    /// </summary>
    public class TypeDateTime
    {
        public string Display { get; set; }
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
        /// True when ProjectStatus equals New and does not equal TranslationFailed.
        /// </summary>
        public bool CanTranslate => ProjectStatus == (int)TranslationStatusEnum.New && ProjectStatus != (int)TranslationStatusEnum.TranslationFailed;
        public bool CanImport { get; set; }
        public bool CanPublish { get; set; }
        /// <summary>
        /// True for Sent, or whenever IsSending is set, whatever the status.
        /// </summary>
        public bool CanCancel => ProjectStatus == (int)TranslationStatusEnum.Sent || IsSending;
        /// <summary>
        /// True for every status except Sent, including while IsSending is set.
        /// </summary>
        public bool CanRemove => ProjectStatus != (int)TranslationStatusEnum.Sent;
        public bool CanArchive { get; set; }
        public bool CanEdit => ProjectStatus == (int)TranslationStatusEnum.New;
        public string ItemLink { get; set; }
        public bool OverDue { get; set; }
        public bool HasSameStatusAtLanguageLevel { get; set; }
        public bool IsSending { get; set; }
        public string TranslationServiceStatus { get; set; }
        public int PercentageCompleted { get; set; }
        public bool Error { get; set; }
        public string ErrorMessage { get; set; }
        public bool Archive { get; set; }
        public string FreewayLink { get; set; }
        public string AssetLogs { get; set; }
        public List<TranslationActionEnum> AllowActions { get; set; }
        public string GlobalTrackingId { get; set; }
    }
}
