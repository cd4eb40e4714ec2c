/*
 * Holds the text for each translation project status in static string fields, so callers compare
 * statuses by these shared values.
 */
namespace FenbeRio.EPiServer.Constants
{
    public class ProjectStatus
    {
        public ProjectStatus() { }
        public static string InTranslation = "In Translation";
        public static string ReadyToImport = "Ready for Import";
        public static string Imported = "Imported";
        public static string Draft = "Draft";
        public static string Cancelled = "Cancelled";
        /// <summary>
        /// Has the same text as InTranslation, so a status matching either field matches both.
        /// </summary>
        public static string TranslationInProgress = "In Translation";
        public static string Published = "Published";
        public static string Sending = "Sending";
    }
}
