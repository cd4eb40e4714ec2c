/*
 * Maps the many status names used across the add-on onto one integer scale, so that values from
 * different classes compare directly. StatusScale builds that scale from the workspace library's
 * AssetEnum and adds four fixed numbers, and every other status class only aliases StatusScale
 * members. Because these are const ints, several names share one number: ProjectStatus.New,
 * Created and NotYetActivated are equal, so a switch cannot list two of them as separate cases.
 * TranslateOptions ties the import and publish choices to the library's ImportSettingEnum and
 * PublishSettingEnum values.
 */
using FenbeRio.EPiServer.Workspace.Models.Enum;

namespace Garveno.Translate
{
    /// <summary>
    /// The values of a translation project's Status. The classes below name them for each part of
    /// the add-on; all of them share one scale, the AssetEnum scale, because the job service sets a
    /// project's Status to the lowest AssetStatus of its assets: new, sending, in translation (sent),
    /// delivered (ready for import), importing, imported, processed (publishing), completed
    /// (published), cancelled, then the states no asset has: closed, inactive, failed and no file.
    /// </summary>
    internal static class StatusScale
    {
        /// <summary>
        /// Each AssetEnum member is cast to int at compile time, so renumbering AssetEnum shifts
        /// every alias below it after a rebuild.
        /// </summary>
        public const int New = (int)AssetEnum.Draft;
        public const int Sending = (int)AssetEnum.Sending;
        /// <summary>
        /// Sent and InTranslation have the same value, so Status alone cannot tell a sent project
        /// from one that is in translation.
        /// </summary>
        public const int Sent = (int)AssetEnum.InTranslation;
        public const int InTranslation = (int)AssetEnum.InTranslation;
        public const int Delivered = (int)AssetEnum.ReadyForImport;
        public const int Importing = (int)AssetEnum.Importing;
        public const int Imported = (int)AssetEnum.Imported;
        public const int ComplexProccessed = (int)AssetEnum.Publishing;
        /// <summary>
        /// Completed and Published are the same value.
        /// </summary>
        public const int Completed = (int)AssetEnum.Published;
        public const int Published = (int)AssetEnum.Published;
        public const int Cancelled = (int)AssetEnum.Cancelled;
        /// <summary>
        /// These four numbers do not come from AssetEnum. If one of them equals an AssetEnum value,
        /// the two states become indistinguishable.
        /// </summary>
        public const int Closed = 15;
        public const int InActive = 16;
        public const int TranslationFailed = 17;
        public const int NoFile = 18;
    }

    public static class TranslationStatusEnum
    {
        /// <summary>
        /// None and New are the same number, the value of AssetEnum.Draft.
        /// </summary>
        public const int None = StatusScale.New;
        public const int New = StatusScale.New;
        public const int Sending = StatusScale.Sending;
        public const int SendingLaunch = StatusScale.Sending;
        public const int RequestSending = StatusScale.Sending;
        public const int SendingComplete = StatusScale.Sent;
        public const int Sent = StatusScale.Sent;
        /// <summary>
        /// InProgress maps to Sending, not to InTranslation, and ProjectStatusEnum.InProgress does
        /// the same.
        /// </summary>
        public const int InProgress = StatusScale.Sending;
        /// <summary>
        /// Done is the Delivered value, which is AssetEnum.ReadyForImport.
        /// </summary>
        public const int Done = StatusScale.Delivered;
        public const int Cancelled = StatusScale.Cancelled;
        public const int InActive = StatusScale.InActive;
        public const int TranslationFailed = StatusScale.TranslationFailed;
    }

    public static class TranslationStatus
    {
        public const int Sending = StatusScale.Sending;
        public const int Sent = StatusScale.Sent;
        public const int WaitingForTranslation = StatusScale.InTranslation;
        /// <summary>
        /// PARTIALLY_COMPLETED is the Delivered value as well, the same number as ReadyForImport.
        /// </summary>
        public const int PARTIALLY_COMPLETED = StatusScale.Delivered;
        public const int Cancelled = StatusScale.Cancelled;
    }

    public static class StatusEnum
    {
        public const int Imported = StatusScale.Imported;
        public const int ComplexProccessed = StatusScale.ComplexProccessed;
        public const int Completed = StatusScale.Completed;
        public const int Cancelled = StatusScale.Cancelled;
    }

    public static class ProjectStatusEnum
    {
        public const int Sent = StatusScale.Sent;
        public const int InProgress = StatusScale.Sending;
        public const int Completed = StatusScale.Completed;
        public const int Cancelled = StatusScale.Cancelled;
    }

    public static class ProjectStatus
    {
        public const int New = StatusScale.New;
        public const int Created = StatusScale.New;
        public const int NotYetActivated = StatusScale.New;
        public const int SendToTranslation = StatusScale.Sending;
        public const int InTranslation = StatusScale.InTranslation;
        /// <summary>
        /// ReadyForGarveno, PostReadyForReview and DoneReadyForDelivery are three names for the
        /// Delivered value.
        /// </summary>
        public const int ReadyForGarveno = StatusScale.Delivered;
        public const int PostReadyForReview = StatusScale.Delivered;
        public const int DoneReadyForDelivery = StatusScale.Delivered;
        public const int Importing = StatusScale.Importing;
        public const int Imported = StatusScale.Imported;
        /// <summary>
        /// Publishing, Complete and PostPublishing all equal AssetEnum.Published, whereas
        /// StatusEnum.ComplexProccessed holds AssetEnum.Publishing.
        /// </summary>
        public const int Publishing = StatusScale.Completed;
        public const int Complete = StatusScale.Completed;
        public const int PostPublishing = StatusScale.Published;
        /// <summary>
        /// Both spellings share one value.
        /// </summary>
        public const int Canceled = StatusScale.Cancelled;
        public const int Cancelled = StatusScale.Cancelled;
        public const int NoFile = StatusScale.NoFile;
    }

    public static class LionStatus
    {
        public const int Created = StatusScale.New;
        public const int Published = StatusScale.Published;
    }

    public static class LionJobStatus
    {
        public const int Draft = StatusScale.New;
        public const int Created = StatusScale.New;
        public const int Cancelled = StatusScale.Cancelled;
    }

    public static class EnumGarnoNexStatus
    {
        public const int Created = StatusScale.New;
        public const int DeliveryByTranslationServices = StatusScale.Delivered;
    }

    public static class TranslationJobStatus
    {
        public const int Processing = StatusScale.InTranslation;
        public const int Delivered = StatusScale.Delivered;
        public const int Completed = StatusScale.Completed;
        /// <summary>
        /// Closed is one of the four fixed numbers outside AssetEnum, the same one that
        /// StatusScale.Closed holds.
        /// </summary>
        public const int Closed = StatusScale.Closed;
    }

    public static class SendJobStatus
    {
        public const int None = StatusScale.New;
    }

    /// <summary>
    /// The import and publish choices of a project, as its ImportOption and Publishable store them.
    /// </summary>
    public static class TranslateOptions
    {
        /// <summary>
        /// Each member takes its number from ImportSettingEnum, so a cast between DoImport and
        /// ImportSettingEnum keeps the chosen option.
        /// </summary>
        public enum DoImport
        {
            KeepAll = ImportSettingEnum.KeepAllFromDestination,
            Merge = ImportSettingEnum.MergeDestinationAndSource
        }

        public enum Publish
        {
            /// <summary>
            /// Each member takes its number from PublishSettingEnum, so a cast between the two
            /// enums keeps the choice.
            /// </summary>
            PublishAll = PublishSettingEnum.Publishable,
            None = PublishSettingEnum.NonPublishable
        }
    }
}
