/*
 * Plain pair of property name and value strings.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ReadProjectPropertyModel
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }
}
