using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// LanguagePairs
    /// </summary>
    [DataContract]
    public class LanguagePairs
    {
        /// <summary>
        /// Gets or Sets Sources
        /// </summary>
        [DataMember(Name="sources", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "sources")]
        public List<string> Sources { get; set; }

        /// <summary>
        /// Gets or Sets Targets
        /// </summary>
        [DataMember(Name="targets", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "targets")]
        public List<string> Targets { get; set; }

    }

}
