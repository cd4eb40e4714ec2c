/*
 * A string-to-object dictionary that is serialized as free-form extended metadata.
 * AddAnalysisCodeValue flattens a list of analysis code names into numbered name/value entries. It
 * takes each value from the matching CapiAnalysisCode pair, and it returns the same instance so
 * calls can be chained.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class ExtendedMetadata : Dictionary<string, object>
    {
        [JsonConstructorAttribute]
        public ExtendedMetadata() : base() { }
        
        public ExtendedMetadata AddAnalysisCodeValue(IEnumerable<string> analysisCodeNames, IList<CapiAnalysisCode> sendingAnalysisCodes)
        {
            if (analysisCodeNames == null || !analysisCodeNames.Any())
            {
                return this; // No analysis codes found to be added to extendedMetadata
            }
            
            // Numbering starts at 1. For the names ["Dept","Region"], the method adds
            // AnalysisCode1_name = "Dept", AnalysisCode1_value, AnalysisCode2_name = "Region" and
            // AnalysisCode2_value.
            int index = 0;
            foreach (var analysisCodeName in analysisCodeNames)
            {
                index++;
                // The name match is exact and case-sensitive, and the first match wins. A null
                // list, no match or a null Value all produce an empty string.
                var analysisCodeValue = sendingAnalysisCodes?.FirstOrDefault(a => a.Name == analysisCodeName)?.Value;
                if (analysisCodeValue == null)
                {
                    analysisCodeValue = string.Empty;
                }
                // Dictionary.Add throws ArgumentException when a key already exists. Calling this
                // method a second time with names on the same instance therefore throws.
                this.Add(string.Format("AnalysisCode{0}_name", index), analysisCodeName);
                this.Add(string.Format("AnalysisCode{0}_value", index), analysisCodeValue);
            }
            return this;
        }
    }

    //A class to store the Analysis Codes and Values as embedded in the SOAP CAPI request. 
    public class CapiAnalysisCode
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
