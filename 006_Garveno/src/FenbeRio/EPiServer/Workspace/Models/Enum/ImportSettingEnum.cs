/*
 * Lists two import modes, numbered 0 and 1, each with a Description label.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Models.Enum;

public enum ImportSettingEnum
{
    [Description("Keep all from source translation")]
    KeepAllFromDestination = 0,

    [Description("Merge source translation and target")]
    MergeDestinationAndSource = 1
}
