/*
 * A plain model carrying only a configuration name.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ProjectConfiguration
    {
        public string Name { get; set; }
    }
}
