using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Providers
    /// </summary>
    [DataContract]
    public class Provider
    { 
        /// <summary>
        /// The full ID of this provider. Must be 42 characters long in the format XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX
        /// </summary>
        /// <value>The full ID of this provider. Must be 42 characters long in the format XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX</value>
        [DataMember(Name="providerId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "providerId")]
        public string ProviderId { get; set; }


        /// <summary>
        /// The name of the provider
        /// </summary>
        /// <value>The name of the provider</value>
        [DataMember(Name="providerName", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "providerName")]
        public string ProviderName { get; set; }


        /// <summary>
        /// Gets or Sets Capabilities
        /// </summary>
        [DataMember(Name="capabilities", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "capabilities")]
        public Capabilities Capabilities { get; set; }

    }
}
