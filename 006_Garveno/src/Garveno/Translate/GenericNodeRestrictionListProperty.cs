/*
 * Registers a CMS property type that stores an editable list of GenericNodeRestrictionProperties
 * entries.
 */
using System.Collections.Generic;
using EPiServer.PlugIn;
using EPiServer.Core;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(DisplayName = "Commerce Generic node restriction properties List")]
    public class GenericNodeRestrictionListProperty : PropertyList<GenericNodeRestrictionProperties>
    {
    }
}
