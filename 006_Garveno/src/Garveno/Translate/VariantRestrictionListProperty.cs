/*
 * Registers a CMS property type that stores an editable list of VariantRestrictionProperties
 * entries.
 */
using System.Collections.Generic;
using EPiServer.PlugIn;
using EPiServer.Core;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(DisplayName = "Commerce catalog restriction properties List")]
    public class VariantRestrictionListProperty : PropertyList<VariantRestrictionProperties>
    {
    }
}
