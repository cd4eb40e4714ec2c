/*
 * Describes one project message: the IDs tying it to an asset, task and target language, a type, a
 * delete flag, an ordering number and an XML payload.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ProjectMessageModel
    {
        public ProjectMessageModel()
        {
            // Starts at -1, so a value that was never assigned can be told apart from a real 0.
            TranslationPercentage = -1;
        }

        public string GarnoNexId { get; set; }
        public string AssetId { get; set; }
        public int TranslationPercentage { get; set; }
        public ProjectMessageModelType Type { get; set; }
        public bool Delete { get; set; }
        public int Order { get; set; }
        public string XML { get; set; }
        public string AssetNativeId { get; set; }
        public string AssetTaskId { get; set; }
        public string TargetLanguageCode { get; set; }

        public string FreewayID { get; set; }
    }
}
