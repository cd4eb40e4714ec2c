/*
 * Holds only a string ID and has no logic.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class CancelProjectModel
    {
        public string ID { get; set; }
    }
}
