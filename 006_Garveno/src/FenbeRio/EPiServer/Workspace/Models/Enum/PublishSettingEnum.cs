/*
 * Lists two publish modes, numbered 0 and 1, each with a Description label.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Models.Enum;

public enum PublishSettingEnum
{
    [Description("Publish if source is not Published")]
    Publishable = 0,

    [Description("Publish if source is Published")]
    NonPublishable = 1
}
