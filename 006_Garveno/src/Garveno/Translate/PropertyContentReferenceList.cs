/*
 * Registers a property type that keeps the storage of PropertyLongString unchanged and is offered
 * to editors as a string list.
 */
using EPiServer.Core;
using EPiServer.PlugIn;
using System;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(Description = "A property for list of strings", DisplayName = "Garveno String List")]
    public class PropertyContentReferenceList : PropertyLongString
    {
    }
}
