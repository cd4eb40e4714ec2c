/*
 * Describes one source content field: a key, its value and optional ExtendedMetadata, each under
 * its lowercase JSON key. DataContract output leaves out null members. CreateSourceContent and
 * SourceContentKeyValue hold lists of these.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class SourceContent
    {
        [DataMember(Name = "key", EmitDefaultValue = false)]
        [JsonProperty("key")]
        public string Key { get; set; }


        [DataMember(Name = "value", EmitDefaultValue = false)]
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or Sets ExtendedMetadata
        /// </summary>
        [DataMember(Name = "extendedMetadata", EmitDefaultValue = false)]
        [JsonProperty("extendedMetadata")]
        public ExtendedMetadata ExtendedMetadata { get; set; }
    }
}
