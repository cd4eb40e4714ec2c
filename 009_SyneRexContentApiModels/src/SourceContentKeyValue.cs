/*
 * Pairs a source content id with its list of SourceContent fields. The id is read from and written
 * to the key "sourcecontentId", spelled with a lowercase c.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    [DataContract]
    public class SourceContentKeyValue
    {
        [DataMember(Name = "sourcecontentId", EmitDefaultValue = false)]
        [JsonProperty("sourcecontentId")]
        public string SourceContentId { get; set; }

        [DataMember(Name = "fields", EmitDefaultValue = false)]
        [JsonProperty("fields")]
        public List<SourceContent> Fields { get; set; }
    }
}
