/*
 * Registers a property-definition type so content can store a list of
 * ContentDataRestrictionProperty items.
 */
using EPiServer.Core;
using EPiServer.PlugIn;

namespace Garveno.Translate
{
    [PropertyDefinitionTypePlugIn(DisplayName = "CMS Content data restriction properties List")]
	public class CatalogRestrictionContentDataRestrictionProperties : PropertyList<ContentDataRestrictionProperty>
	{
	}
}
