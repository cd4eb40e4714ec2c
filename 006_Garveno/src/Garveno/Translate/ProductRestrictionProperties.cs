/*
 * Defines one entry of a restriction list whose PropertyName is picked from a single-choice
 * dropdown. The dropdown's options come from ProductPropertySelectionFactory, which asks
 * CommerceHelper for the names that belong to the Product asset type.
 */
using EPiServer.Shell.ObjectEditing;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Workspace.Helpers;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Garveno.Translate
{
    public class ProductRestrictionProperties
    {
        [SelectOne(SelectionFactoryType = typeof(ProductPropertySelectionFactory))]
        [Display(Name = "Property Name")]
        public string PropertyName { get; set; }
    }

    public class ProductPropertySelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            // A new CommerceHelper is created on every call, so each time the editor loads the
            // options they are fetched again.
            return new CommerceHelper().GetSelections(CommerceAssetType.Product);
        }
    }
}
