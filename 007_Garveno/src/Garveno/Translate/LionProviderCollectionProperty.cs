/*
 * Registers an EPiServer property type whose value is a list of LionProvider rows. The grid editor
 * for that list comes from ProvidersTableNEditorDescriptor, which targets IList<LionProvider>. The
 * constructor resolves a JSON serializer through the injected factory and keeps it on the
 * instance.
 */
using EPiServer.Shell.ObjectEditing;
using FenbeRio.Common.WordCountCalculator;


using System.Linq.Expressions;
using System.Web.Mvc;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Core;
using EPiServer.Framework.Serialization;
using EPiServer.Framework.Serialization.Internal;
using EPiServer.PlugIn;
using EPiServer.Shell;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.Web.Mvc.Html;
using FenbeRio.ContentApi.Core.Utilities;
using EPiServer.ServiceLocation;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn]
    public class LionProviderCollectionProperty
        : PropertyList<LionProvider>
    {

        private readonly IObjectSerializer _objectSerializer;
        private Injected<ObjectSerializerFactory> _objectSerializerFactory;

        public LionProviderCollectionProperty()
        {
            // The factory is resolved lazily via Injected on first use. That requires the service
            // locator to be ready before any instance of this property is constructed.
            _objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
        }
    }
}
