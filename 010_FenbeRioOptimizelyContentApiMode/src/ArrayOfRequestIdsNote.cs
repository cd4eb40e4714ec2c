/*
 * Request body pairing request ids with a free-text note, each named identically for Json.NET and
 * data-contract serializers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    [DataContract]
    public class ArrayOfRequestIdsNote
    {
        [JsonProperty("requestIds")]
        [DataMember(Name = "requestIds", EmitDefaultValue = false)]
        public List<string> RequestIds { get; set; }
        /// <summary>
        /// EmitDefaultValue false drops a null note from data-contract output.
        /// </summary>
        [JsonProperty("note")]
        [DataMember(Name = "note", EmitDefaultValue = false)]
        public string Note { get; set; }
    }
}
