/*
 * Lists request statuses. The set matches ListenerStatusCode except that it has no Completed, so
 * Cancelled is 7 here rather than 8; the same name can carry different integers in the two enums.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Helpers;

public enum RequestStatusCode
{
    [Description("Created")]
    CREATED = 0,

    [Description("Sending")]
    SENDING = 1,

    [Description("Sent to provider")]
    SENT_TO_PROVIDER = 2,

    [Description("In translation")]
    IN_TRANSLATION = 3,

    [Description("Review translation")]
    REVIEW_TRANSLATION = 4,

    [Description("Translation appoved")]
    TRANSLATION_APPROVED = 5,

    [Description("Translation rejected")]
    TRANSLATION_REJECTED = 6,

    [Description("Cancelled")]
    CANCELLED = 7
}
