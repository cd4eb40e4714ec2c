/*
 * Lists asset states from Draft through sending, translation, import and publishing, followed by
 * Cancelled and special states. Each member has a fixed integer from 0 to 14 and a Description
 * label. None is 14, so a default AssetEnum is Draft, not None.
 */
using System.ComponentModel;

namespace Garveno.Translate;

public enum AssetEnum
{
    [Description("Draft")]
    Draft = 0,

    [Description("Sending")]
    Sending = 1,

    [Description("In Translation")]
    InTranslation = 2,

    [Description("Ready for import")]
    ReadyForImport = 3,

    [Description("Importing")]
    Importing = 4,

    [Description("Imported")]
    Imported = 5,

    [Description("Publishing")]
    Publishing = 6,

    [Description("Published")]
    Published = 7,

    [Description("Cancelled")]
    Cancelled = 8,

    [Description("Pending")]
    Pending = 9,

    [Description("Created")]
    Created = 10,

    [Description("Check")]
    Check = 11,

    [Description("Unchanged content")]
    UnchangedContent = 12,

    [Description("Provider not accepted")]
    ProviderNotAccepted = 13,

    [Description("None")]
    None = 14
}
