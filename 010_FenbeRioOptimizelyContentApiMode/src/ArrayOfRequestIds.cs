/*
 * Request body listing request ids, named "requestIds" for both Json.NET and data-contract
 * serialization; a null list is omitted by the latter.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    [DataContract]
    public class ArrayOfRequestIds
    {
        [JsonProperty("requestIds")]
        [DataMember(Name = "requestIds", EmitDefaultValue = false)]
        public List<string> RequestIds { get; set; }
    }
}
