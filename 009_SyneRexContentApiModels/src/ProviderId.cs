/*
 * Wraps one string under the key "providerId". The property is named _ProviderId because C#
 * forbids a member from sharing its class's name.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class ProviderId
    {
        [DataMember(Name = "providerId", EmitDefaultValue = false)]
        [JsonProperty("providerId")]
        public string _ProviderId { get; set; }
    }
}
