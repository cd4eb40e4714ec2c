/*
 * Defines one entry of a restriction list whose PropertyName is picked from a single-choice
 * dropdown. The dropdown's options come from CatalogPropertySelectionFactory, which asks
 * CommerceHelper for the names that belong to the Catalog asset type.
 */
using EPiServer.Shell.ObjectEditing;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Workspace.Helpers;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Garveno.Translate
{
    public class CatalogRestrictionProperties
    {
        [SelectOne(SelectionFactoryType = typeof(CatalogPropertySelectionFactory))]
        [Display(Name = "Property Name")]
        public string PropertyName { get; set; }
    }


    public class CatalogPropertySelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            // A new CommerceHelper is created on every call, so each time the editor loads the
            // options they are fetched again.
            return new CommerceHelper().GetSelections(CommerceAssetType.Catalog);
        }
    }
}
