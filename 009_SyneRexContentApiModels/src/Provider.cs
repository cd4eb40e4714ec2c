using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class Provider
    {
        /// <summary>
        /// Gets or Sets ProviderId
        /// </summary>
        [DataMember(Name = "providerId", EmitDefaultValue = false)]
        [JsonProperty("providerId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// Gets or Sets ProviderName
        /// </summary>
        [DataMember(Name = "providerName", EmitDefaultValue = false)]
        [JsonProperty("providerName")]
        public string ProviderName { get; set; }

        /// <summary>
        /// Gets or Sets Capabilities
        /// </summary>
        [DataMember(Name = "capabilities", EmitDefaultValue = false)]
        [JsonProperty("capabilities")]
        public Capabilities Capabilities { get; set; }
    }
}
