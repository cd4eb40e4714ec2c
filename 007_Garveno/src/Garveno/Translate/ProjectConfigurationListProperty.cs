/*
 * Registers an EPiServer property type, shown as "Project Configuration", whose value is a list of
 * ProjectConfiguration items. The constructor obtains a JSON serializer from the injected factory.
 */
using FenbeRio.EPiServer.Workspace.Models;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Serialization;
using EPiServer.Framework.Serialization.Internal;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(DisplayName = "Project Configuration")]
    public class ProjectConfigurationListProperty
        : PropertyList<ProjectConfiguration>
    {
        private readonly IObjectSerializer _objectSerializer;
        private Injected<ObjectSerializerFactory> _objectSerializerFactory;
        public ProjectConfigurationListProperty()
        {
            // The "application/json" media type selects the serializer the factory returns.
            _objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
        }
    }
}
