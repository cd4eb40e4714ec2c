/*
 * Property type holding a list of project selections, registered so editors can choose it as a
 * property definition.
 */
using EPiServer.PlugIn;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(DisplayName = "List projects (Optimizely)")]
    public class ProjectsSelectionListProperty : EPiServer.Core.PropertyList<ProjectsSelectionProperty>
    {
        
    }
}
