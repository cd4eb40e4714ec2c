/*
 * Makes a property editable in the CMS editing UI by reading the extended metadata stored under
 * "epi:extendedmetadata" and clearing its IsReadOnly flag. Validation always succeeds, so the
 * attribute never blocks saving, and nothing changes when that entry is not ExtendedMetadata.
 */
using EPiServer.Shell.ObjectEditing;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using System.ComponentModel.DataAnnotations;

namespace Garveno.Translate
{
    /// <summary>
    /// A custom ReadOnly attribute used to override read only attribute on properties.
    /// </summary>
    public class SetDataFieldAttribute
        : ValidationAttribute,
            IDisplayMetadataProvider
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {

            return ValidationResult.Success;
        }

        public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
        {
            var metadata = context.DisplayMetadata.AdditionalValues["epi:extendedmetadata"] as ExtendedMetadata;

            if (metadata == null)
            {
                return;
            }
            metadata.IsReadOnly = false;
        }
    }
}
