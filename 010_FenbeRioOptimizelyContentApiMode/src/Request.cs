using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// TranslationRequest object.
    /// </summary>
    [DataContract]
    public class TranslationRequest
    {

        /// <summary>
        /// Property Embedded TranslationResult
        /// </summary>
        [DataMember(Name="_embedded", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "_embedded")]
        public EmbeddedRequest Embedded { get; set; }
    }

    /// <summary>
    /// EmbeddedRequest
    /// </summary>
    [DataContract]
    public class EmbeddedRequest
    {
        /// <summary>
        /// Gets or Sets RequestList
        /// </summary>
        [DataMember(Name="requests", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "requests")]
        public List<Request> Requests { get; set; }
    }

}
