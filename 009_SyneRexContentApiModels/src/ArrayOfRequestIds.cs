/*
 * Request bodies that list request IDs under the JSON key requestIds. The repository sends the
 * plain form to approve translated assets and the form with a note to reject them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class ArrayOfRequestIds
    {
        [DataMember(Name = "requestIds", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "requestIds")]
        public List<string> RequestIds { get; set; }
    }

    [DataContract]
    public class ArrayOfRequestIdsNote
    {
        [DataMember(Name = "requestIds", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "requestIds")]
        public List<string> RequestIds { get; set; }

        /// <summary>
        /// With EmitDefaultValue=false, a null note is left out of DataContract output.
        /// </summary>
        [DataMember(Name = "note", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "note")]
        public string Note { get; set; }
    }
}
