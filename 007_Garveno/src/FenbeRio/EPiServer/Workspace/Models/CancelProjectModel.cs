/*
 * Holds the single ID that identifies a project to cancel.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class CancelProjectModel
    {
        public string ID { get; set; }
    }
}
