/*
 * Holds lists of source and target language strings under the keys "sources" and "targets". Either
 * list may be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class LanguagePairs
    {
        [DataMember(Name = "sources", EmitDefaultValue = false)]
        [JsonProperty("sources")]
        public List<string> Sources { get; set; }

        [DataMember(Name = "targets", EmitDefaultValue = false)]
        [JsonProperty("targets")]
        public List<string> Targets { get; set; }
    }
}
