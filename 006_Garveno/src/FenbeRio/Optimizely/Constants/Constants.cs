/*
 * Named string values for the translation code: content kind labels, job status texts, project
 * option keys, a workspace link base and log and result texts. Each is a public static field on
 * its own class and is read through the class name.
 */
namespace FenbeRio.Optimizely.Constants
{
    public class ProjectLanguage
    {
        public ProjectLanguage() { }

        public static string Assets = nameof(Assets);
        public static string Page = nameof(Page);
        public static string Block = nameof(Block);
        public static string GroupContents = "Group Contents";
        public static string Category = nameof(Category);
        public static string Product = nameof(Product);
        public static string Variant = nameof(Variant);
        public static string Bundle = nameof(Bundle);
        public static string Package = nameof(Package);
        public static string GenericNode = "Generic Node";
        public static string GetaCategory = "Geta Category";
    }
    public class LionJobStatus
    {
        public LionJobStatus() { }

        public static string InTranslation = "In Translation";
        public static string ReadyToImport = "Ready for Import";
        public static string Imported = "Imported";
        public static string Draft = "Draft";
        public static string Cancelled = "Cancelled";
        /// <summary>
        /// Holds the same text as InTranslation, so a status stored under either name matches both.
        /// </summary>
        public static string TranslationInProgress = "In Translation";
        public static string Published = "Published";
        public static string Sending = "Sending";
    }

    public class ProjectOptionSetting
    {
        public ProjectOptionSetting() { }

        /// <summary>
        /// Key names for project option settings, compared as plain text.
        /// </summary>
        public static string Publishable = "Publishable";
        public static string ImportOption = "ImportOption";
    }
    public class Workspace
    {
        public Workspace() { }

        public static string FreewayURL = "https://fworders.staging.example/Bundles/Details/";
    }

    public class Common
    {
        public Common() { }
        /// <summary>
        /// CommonHelper.GetLatestAssetLog splits log text on this exact line. Changing it stops
        /// older logs written with the old line from splitting.
        /// </summary>
        public static string SeparateChars = "----------------------------------------------------------------------------------------";
        public static string ImportedSuccess = "Imported success";

        public static string PublishedSuccess = "Published success";
    }
}
