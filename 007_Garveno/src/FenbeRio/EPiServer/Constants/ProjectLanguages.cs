/*
 * Groups the project's fixed text into static classes: content-kind labels, job status labels,
 * project option keys, a workspace link base and shared message strings. The values are static
 * fields rather than constants, so they are read at run time and any caller could reassign them.
 */
namespace FenbeRio.EPiServer.Constants
{
    /// <summary>
    /// Each class here has only an empty public constructor and static members, so an instance
    /// carries no state.
    /// </summary>
    public class ProjectLanguage
    {
        public ProjectLanguage() { }

        public static string Assets = "Assets";
        public static string Page = "Page";
        public static string Block = "Block";
        public static string GroupContents = "Group Contents";
        public static string Category = "Category";
        public static string Product = "Product";
        public static string Variant = "Variant";
        public static string Bundle = "Bundle";
        public static string Package = "Package";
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
        /// Holds the same text as InTranslation, so a status string alone cannot tell these two
        /// apart.
        /// </summary>
        public static string TranslationInProgress = "In Translation";

        public static string Published = "Published";
        public static string Sending = "Sending";
    }

    public class ProjectOptionSetting
    {
        public ProjectOptionSetting() { }
        public static string Publishable = "Publishable";
        public static string ImportOption = "ImportOption";
    }

    public class Workspace
    {
        public Workspace() { }

        public static string FreewayURL = "https://orders.staging.example/Bundles/Details/";
    }

    public class Common
    {
        public Common() { }
        /// <summary>
        /// A fixed run of hyphens for dividing blocks of text.
        /// </summary>
        public static string SeparateChars = "----------------------------------------------------------------------------------------";
        public static string ImportedSuccess = "Imported success";
        public static string PublishedSuccess = "Published success";
    }

}
