using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create generateExternalIdForRequest object
    /// </summary>
    [DataContract]
    public class CreateSourceContent
    { 
        /// <summary>
        /// Fields collections
        /// </summary>
        /// <value>Fields collections</value>
        [DataMember(Name="fields", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fields")]
        public List<SourceContent> Fields { get; set; }

    }

}
