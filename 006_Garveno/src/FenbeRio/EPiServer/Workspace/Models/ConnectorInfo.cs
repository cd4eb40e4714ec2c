/*
 * Plain pair of connector name and version strings, the same two fields PostJobRequestDto carries.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ConnectorInfo
    {
        public string ConnectorName { get; set; }
        public string ConnectorVersion { get; set; }
    }
}
