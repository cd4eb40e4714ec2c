/*
 * Registers a CMS property type that stores an editable list of ProductRestrictionProperties
 * entries.
 */
using System.Collections.Generic;
using EPiServer.PlugIn;
using EPiServer.Core;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(DisplayName = "Commerce product restriction properties List")]
    public class ProductRestrictionListProperty : PropertyList<ProductRestrictionProperties>
    {
    }
}
