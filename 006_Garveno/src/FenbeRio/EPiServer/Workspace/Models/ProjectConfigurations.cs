/*
 * ProjectConfiguration holds only a name, and ProjectConfigurations registers a list of them as a
 * custom EPiServer property type.
 */
using EPiServer.Core;
using EPiServer.PlugIn;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ProjectConfiguration
    {
        public string Name { get; set; }
    }

    [PropertyDefinitionTypePlugIn]
    public class ProjectConfigurations : PropertyList<ProjectConfiguration>
    {
    }
}
