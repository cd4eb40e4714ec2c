/*
 * Pairs a connector's name with its version string.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ConnectorInfo
    {
        public string ConnectorName { get; set; }
        public string ConnectorVersion { get; set; }
    }
}
