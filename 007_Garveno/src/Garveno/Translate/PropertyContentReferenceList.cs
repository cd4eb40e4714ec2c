/*
 * Registers a "Garveno String List" property type. It adds nothing to PropertyLongString, so its
 * value is stored and handled as one long string.
 */
using EPiServer.Core;
using System.Collections.Generic;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Serialization;
using EPiServer.Packaging.DeveloperTools;
using EPiServer.PlugIn;
using EPiServer.Search.Submission;

namespace Garveno.Translate
{
	[PropertyDefinitionTypePlugIn(Description = "A property for list of strings", DisplayName = "Garveno String List")]
	public class PropertyContentReferenceList : PropertyLongString
	{
	}
}
