/*
 * Declares CMS editing tab groups. Each constant is the group key that properties refer to, while
 * its Display attribute gives the name editors see and the tab order, which rises in steps of ten.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.DataAnnotations;

namespace Garveno.Translate
{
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

        [Display(Name = "Provider Setting", Order = 50)]
        public const string ProviderSetting = "Lion Provider Setting";
    }
}
