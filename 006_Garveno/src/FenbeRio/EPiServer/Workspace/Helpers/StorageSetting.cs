/*
 * Lists the two upload methods, numbered 0 and 1, each with a Description label.
 */
using System.ComponentModel;

namespace FenbeRio.EPiServer.Workspace.Helpers;

public enum StorageSetting
{
    [Description("FMS TUS client upload")]
    TusClient = 0,

    [Description("Direct Multipart File Upload")]
    FmsUpload = 1
}
