/*
 * Validation attribute that limits how many distinct analysis code names a collection property
 * holds. The plain IsValid keeps only the AnalysisCode items and compares the count of their
 * distinct names with the limit. The context-aware overload calls it through the base class and
 * puts the property's display name before any error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenbeRio.EPiServer.Workspace.Models;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxAnalysisCodeItemsAttribute : ValidationAttribute
    {
        private readonly int _max;

        public MaxAnalysisCodeItemsAttribute(int max)
        {
            _max = max;
        }

        public override bool IsValid(object value)
        {
            var message = $"The list is restricted to {_max} Analysis Codes, please remove the redundant items before adding the new one.";
            // Null and any value that is not an ICollection pass.
            if (!(value is ICollection collection)) return true;
            var analysisCodeList = new List<AnalysisCode>();
            foreach (var t in collection)
            {
                if (t is AnalysisCode code)
                {
                    analysisCodeList.Add(code);
                }
            }

            // Names are counted, not items: with max 2, codes named A, A and B give 2 and pass.
            var numberOfDistinctCodes = analysisCodeList.Select(c => c.Name).Distinct().Count();
            if (numberOfDistinctCodes <= _max) return true;
            ErrorMessage = message;
            return false;

        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var result = base.IsValid(value, validationContext);
            if (!string.IsNullOrWhiteSpace(result?.ErrorMessage))
            {
                result.ErrorMessage = validationContext.DisplayName + " " + ErrorMessage;
            }

            return result;
        }
    }
}
