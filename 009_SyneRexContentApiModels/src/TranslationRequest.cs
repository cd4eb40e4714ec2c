/*
 * Holds an "_embedded" object, an EmbeddedRequest, whose "requests" key carries the list of
 * Request objects.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class TranslationRequest
    {

        /// <summary>
        /// Gets or Sets Embedded
        /// </summary>
        [DataMember(Name = "_embedded", EmitDefaultValue = false)]
        [JsonProperty("_embedded")]
        public EmbeddedRequest Embedded { get; set; }
    }
}
