using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// SourceContent
    /// </summary>
    [DataContract]
    public class SourceContent
    {
        /// <summary>
        /// Translation field name
        /// </summary>
        /// <value>Translation field name</value>
        [DataMember(Name="key", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Field container to be translated
        /// </summary>
        /// <value>Field container to be translated</value>
        [DataMember(Name="value", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or Sets ExtendedMetadata
        /// </summary>
        [DataMember(Name="extendedMetadata", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "extendedMetadata")]
        public ExtendedMetadata ExtendedMetadata { get; set; }

    }

}
