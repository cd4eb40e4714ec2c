/*
 * Holds job metadata as a string-keyed dictionary; AddAnalysisCodeValue fills it with numbered
 * name/value entries, pairing each code name with its value from the supplied list.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// ExtendedMetadata
    /// </summary>
    [DataContract]
    public class ExtendedMetadata : Dictionary<string, object>
    {
        [Newtonsoft.Json.JsonConstructor]
        public ExtendedMetadata() { }

        public ExtendedMetadata AddAnalysisCodeValue(IEnumerable<string> analysisCodeNames, IList<CapiAnalysisCode> sendingAnalysisCodes)
        {
            if (analysisCodeNames == null || !analysisCodeNames.Any())
            {
                return this;
            }

            var i = 0;
            foreach (var analysisCodeName in analysisCodeNames)
            {
                i++;

                // A null list or no matching name gives an empty value; with duplicate names the
                // first match wins.
                var analysisCodeValue = sendingAnalysisCodes?.FirstOrDefault(a => a.Name == analysisCodeName)?.Value ?? string.Empty;

                // Numbering starts at 1; Dictionary.Add throws on an existing key, so a second
                // call on the same instance fails.
                Add($"AnalysisCode{i}_name", analysisCodeName);
                Add($"AnalysisCode{i}_value", analysisCodeValue);
            }

            return this;
        }
    }

    public class CapiAnalysisCode
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
