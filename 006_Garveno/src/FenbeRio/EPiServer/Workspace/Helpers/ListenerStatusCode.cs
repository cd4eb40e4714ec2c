/*
 * Lists listener statuses, including the review, approved and rejected stages that JobStatusCode
 * lacks. Each member has a fixed integer from 0 to 8 and a Description label, so reordering
 * members keeps their numbers.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Helpers;

public enum ListenerStatusCode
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

    [Description("Completed")]
    COMPLETED = 7,

    [Description("Cancelled")]
    CANCELLED = 8
}
