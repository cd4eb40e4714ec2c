/*
 * Outcome record with status flags, messages, type, translation percentage and status, and XML
 * text.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class HandleResult
    {
        /// <summary>
        /// Sets both flags to false explicitly; the text fields start null and
        /// TranslationPercentage starts at 0.
        /// </summary>
        public HandleResult()
        {
            CanDeleteMessage = false;
            Success = false;
        }

        public bool Success { get; set; }
        public bool CanDeleteMessage { get; set; }
        public string ErrorMessage { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public int TranslationPercentage { get; set; }
        public string TranslationStatus { get; set; }
        public string XML { get; set; }
    }
}
