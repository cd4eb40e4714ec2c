/*
 * Property type, shown in the CMS as "List projects (Optimizely)", that stores a list of
 * ProjectsSelectionProperty entries.
 */
namespace Garveno.Translate
{
    using EPiServer.Core;
    using EPiServer.Framework.Serialization;
    using EPiServer.Framework.Serialization.Internal;
    using EPiServer.PlugIn;
    using EPiServer.ServiceLocation;

    [EPiServer.PlugIn.PropertyDefinitionTypePlugIn(DisplayName = "List projects (Optimizely)")]
    public class ProjectsSelectionListProperty : PropertyList<ProjectsSelectionProperty>
    {
        private readonly IObjectSerializer _objectSerializer;
        /// <summary>
        /// Injected resolves the factory through the service locator when Service is read, which
        /// here happens in the constructor.
        /// </summary>
        private Injected<ObjectSerializerFactory> _objectSerializerFactory;

        /// <summary>
        /// Initializes a new instance of the ProjectsSelectionListProperty class.
        /// </summary>
        public ProjectsSelectionListProperty()
        {
            this._objectSerializer = this._objectSerializerFactory.Service.GetSerializer("application/json");
        }
    }
}
