using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// ProviderId
    /// </summary>
    [DataContract]
    public class ProviderId
    { 
        /// <summary>
        /// The full ID of this provider. Must be 42 characters long in the format XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX
        /// </summary>
        /// <value>The full ID of this provider. Must be 42 characters long in the format XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX</value>
        [DataMember(Name="providerId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "providerId")]
        public string _ProviderId { get; set; }
    }
}
