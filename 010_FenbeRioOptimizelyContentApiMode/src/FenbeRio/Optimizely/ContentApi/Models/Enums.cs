using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// Status of a translation job as the content API writes it (statusCode).
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobStatusCodeEnum
    {
        [EnumMember(Value = "NOT_STARTED")] NotStarted,
        [EnumMember(Value = "READY_TO_SUBMIT")] ReadyToSubmit,
        [EnumMember(Value = "PENDING_DELIVERY")] PendingDelivery,
        [EnumMember(Value = "DELIVERY_IN_PROGRESS")] DeliveryInProgress,
        [EnumMember(Value = "DELIVERED")] Delivered,
        [EnumMember(Value = "CANCELLED")] Cancelled
    }

    /// <summary>
    /// Status of a single request.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestStatusCodeEnum
    {
        [EnumMember(Value = "STARTED")] Started,
        [EnumMember(Value = "BRING_ITEMS_REQUESTED")] BringItemsRequested,
        [EnumMember(Value = "IMPORT_IN_PROGRESS")] ImportInProgress,
        [EnumMember(Value = "INTERNAL_IMPORT_COMPLETE")] LionInternalImportComplete,
        [EnumMember(Value = "FINISHED")] Finished,
        [EnumMember(Value = "STARTED2")] Started2,
        [EnumMember(Value = "PUBLISH_REQUEST_ENDED")] PublishRequestEnded,
        [EnumMember(Value = "ERROR")] Error
    }

    /// <summary>
    /// How a listener is told of updates.
    /// </summary>
    public enum ListenerTypeEnum
    {
        [EnumMember(Value = "QUERYAPI")] QueryApi,
        [EnumMember(Value = "WEBHOOK")] Webhook
    }

    /// <summary>
    /// 0:none, 1: Basic Auth, 2:Header, 3:OAuth
    /// </summary>
    public enum ListenerAuthEnum
    {
        None = 0,
        BasicAuth = 1,
        Header = 2,
        OAuth = 3
    }
}
