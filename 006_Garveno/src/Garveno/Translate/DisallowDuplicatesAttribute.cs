/*
 * Validation attribute that rejects a list of project selections when two entries share a
 * ProjectId, naming the property in the error message.
 */
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Garveno.Translate
{
    class DisallowDuplicatesAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A value that is not such a list becomes null here, and a null or empty list passes
            // validation.
            var values = value as System.Collections.Generic.IList<ProjectsSelectionProperty>;
            if (HasDuplicateItems(values))
                return new ValidationResult(string.Format("Duplicate items are not allowed in {0} Property", validationContext.DisplayName));

            return ValidationResult.Success;
        }

        private bool HasDuplicateItems(System.Collections.Generic.IList<ProjectsSelectionProperty> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            var uniqueItems = new System.Collections.Generic.List<ProjectsSelectionProperty>();

            foreach (var item in list)
            {
                // Each item is checked against all earlier ones, so [3, 5, 3] fails when the third
                // entry is reached.
                if (uniqueItems.Any(i => i.ProjectId == item.ProjectId))
                {
                    return true;
                }

                uniqueItems.Add(item);
            }

            return false;
        }
    }
}
