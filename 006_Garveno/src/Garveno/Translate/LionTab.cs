/*
 * Declares the tab names used to group content properties. Each constant's value is the group key,
 * while the Display attribute gives the shown name and the sort order.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.DataAnnotations;

namespace Garveno.Translate;

[GroupDefinitions]
public static class LionTab
{
    [Display(Name = "Content", Order = 10)]
    public const string Content = "Lion Content";

    [Display(Name = "Send Contents", Order = 20)]
    public const string SendLog = "Lion Send Log";

    [Display(Name = "Import Contents", Order = 30)]
    public const string ImportLog = "Lion Import Log";

    [Display(Name = "Publish Contents", Order = 40)]
    public const string PublishLog = "Lion Publish Log";

    /// <summary>
    /// Order 40 is the same value used by PublishLog.
    /// </summary>
    [Display(Name = "Provider Setting", Order = 40)]
    public const string ProviderSetting = "Lion Provider Setting";
}
