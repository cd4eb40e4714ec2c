/*
 * Separates page assets from block assets; with no explicit numbers they are 0 and 1 by
 * declaration order.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Models.Enum;

public enum AssetType
{
    [Description("Page")]
    AssetPage,

    [Description("Block")]
    AssetBlock
}
