/*
 * Holds the list of Request objects under the "requests" key. TranslationRequest nests this list
 * inside its "_embedded" object.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class EmbeddedRequest
    {
        /// <summary>
        /// Gets or Sets Requests
        /// </summary>
        [DataMember(Name = "requests", EmitDefaultValue = false)]
        [JsonProperty("requests")]
        public List<Request> Requests { get; set; }
    }
}
