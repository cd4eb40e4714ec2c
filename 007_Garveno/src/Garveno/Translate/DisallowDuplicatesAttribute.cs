/*
 * Validation attribute that fails when a list of ProjectsSelectionProperty holds two entries with
 * the same ProjectId, and names the property in the error message. A null or empty list passes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Garveno.Translate
{
    using EPiServer;

    internal class DisallowDuplicatesAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A value of any other type becomes null here and so passes validation.
            var list = value as IList<ProjectsSelectionProperty>;

            if (HasDuplicateItems(list))
            {
                return new ValidationResult(string.Format("Duplicate items are not allowed in {0} Property", validationContext.DisplayName));
            }

            return ValidationResult.Success;
        }

        private bool HasDuplicateItems(IList<ProjectsSelectionProperty> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            // Each item is compared with all earlier ones, and the first repeated ProjectId ends
            // the scan.
            var itemsChecked = new List<ProjectsSelectionProperty>();

            foreach (var item in list)
            {
                if (itemsChecked.Any(i => i.ProjectId == item.ProjectId))
                {
                    return true;
                }
                itemsChecked.Add(item);
            }

            return false;
        }
    }
}
