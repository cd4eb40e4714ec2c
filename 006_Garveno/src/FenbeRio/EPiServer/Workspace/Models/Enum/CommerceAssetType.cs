/*
 * Lists catalog content kinds from Catalog to Bundle. Values are implicit, 0 through 5, so
 * inserting or reordering members changes them.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Models.Enum;

public enum CommerceAssetType
{
    [Description("Catalog")]
    Catalog,

    [Description("NodeContent")]
    NodeContent,

    [Description("Product")]
    Product,

    [Description("Package")]
    Package,

    [Description("Variant")]
    Variant,

    [Description("Bundle")]
    Bundle,
}
