/*
 * Validates a collection property by counting how many distinct AnalysisCode names it holds. Items
 * that are not AnalysisCode are ignored, and a null or non-collection value always passes. With a
 * limit of 3, names A, A, B, C, D give 4 distinct names and fail, while A, A, A, B pass with 2.
 * The context overload puts the member's display name in front of the stored message.
 */
using Garveno.Translate;
using FenbeRio.EPiServer.Workspace.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{    
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxAnalysisCodeItemsAttribute : ValidationAttribute
    {
        int _max;

        public MaxAnalysisCodeItemsAttribute(int max)
        {
            _max = max;
        }

        public override bool IsValid(object value)
        {
            // Built on every call; it only reaches ErrorMessage when validation fails.
            string error = string.Format("The list is restricted to {0} Analysis Codes, please remove the redundant items before adding the new one.", _max);
                       

            var valueAsCollection = value as ICollection;
            if (valueAsCollection != null)
            {
                List<AnalysisCode> clone = new List<AnalysisCode>();
                foreach (var item in valueAsCollection)
                {
                    var acItem = item as AnalysisCode;
                    if (acItem != null)
                    {
                        clone.Add(acItem);
                    }                                        
                }
                // Duplicate names count once, and all null names together count as one value.
                var repetitiveCount = clone.Select(c => c.Name).Distinct().Count();
                if (repetitiveCount > _max)
                {
                    // Written to the attribute instance's own ErrorMessage, which the context
                    // overload below reads back.
                    ErrorMessage = error;
                    return false;
                }
            }            
            return true;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The base overload calls IsValid(object); on success it returns
            // ValidationResult.Success, which is null, hence the ?. check.
            var result = base.IsValid(value, validationContext);
            if (!string.IsNullOrWhiteSpace(result?.ErrorMessage))
            {
                // Replaces the base message with the display name, a space and the stored text.
                result.ErrorMessage = validationContext.DisplayName + " " + ErrorMessage;
            }
            return result;            
        }

    }
}
