/*
 * Declares an EPiServer block with two string properties edited in the CMS: Country through a
 * single-select list from ProviderSelectionFactory, and Region through the custom client editor
 * workspace/editors/ProviderSelection, whose options come from ProviderLanguageSelectionFactory.
 */
using Garveno.Translate;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Shell.ObjectEditing;
using FenbeRio.EPiServer.Workspace.Models;

namespace FenbeRio.EPiServer.Workspace.ContentTypes
{
    [ContentType(DisplayName = "ProviderBlock", GUID = "d41fd42c-e087-4498-a721-9ea4c9c43c78", Description = "")]
    public class ProviderBlock : BlockData
    {
        /// <summary>
        /// The stored value is the option value picked in the editor.
        /// </summary>
        [SelectOne(SelectionFactoryType = typeof(ProviderSelectionFactory))]
        public virtual string Country { get; set; }

        [ClientEditor(ClientEditingClass = "workspace/editors/ProviderSelection",
                 SelectionFactoryType = typeof(ProviderLanguageSelectionFactory))]
        public virtual string Region { get; set; }
    }
}
