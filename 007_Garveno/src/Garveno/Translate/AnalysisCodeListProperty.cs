/*
 * Registers an EPiServer property type whose value is a list of AnalysisCode items. The
 * constructor resolves a JSON serializer from the injected factory and keeps it for the instance.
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
    [PropertyDefinitionTypePlugIn(DisplayName = "Analysis Code List")]
    public class AnalysisCodeListProperty
        : PropertyList<AnalysisCode>
    {
        private readonly IObjectSerializer _objectSerializer;
        private Injected<ObjectSerializerFactory> _objectSerializerFactory;
        public AnalysisCodeListProperty()
        {
            // The Injected field resolves the factory from the service locator on first access, so
            // no constructor parameter is needed.
            _objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
        }
    }
}
