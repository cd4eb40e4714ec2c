/*
 * Lists the statuses a job moves through, from Draft to Completed or Cancelled. Each member has a
 * fixed integer and a Description label.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Helpers;

public enum JobStatusCode
{
    /// <summary>
    /// Draft is 0, so it is also the default value of an uninitialized JobStatusCode.
    /// </summary>
    [Description("Draft")]
    Draft = 0,

    [Description("Created")]
    CREATED = 1,

    [Description("Sending")]
    SENDING = 2,

    [Description("Sent to provider")]
    SENT_TO_PROVIDER = 3,

    [Description("In translation")]
    IN_TRANSLATION = 4,

    [Description("Completed")]
    COMPLETED = 5,

    [Description("Cancelled")]
    CANCELLED = 6
}
