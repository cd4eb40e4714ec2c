/*
 * Wraps a list of SourceContent key/value entries under the JSON key "fields".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class CreateSourceContent
    {
        [DataMember(Name = "fields", EmitDefaultValue = false)]
        [JsonProperty("fields")]
        public List<SourceContent> Fields { get; set; }
    }
}
