/*
 * Holds a username, a password and an auth provider name under lowercase JSON keys. DataContract
 * output leaves out null members.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class CreateToken
    {
        [DataMember(Name = "username", EmitDefaultValue = false)]
        [JsonProperty("username")]
        public string Username { get; set; }


        [DataMember(Name = "password", EmitDefaultValue = false)]
        [JsonProperty("password")]
        public string Password { get; set; }

        [DataMember(Name = "authProvider", EmitDefaultValue = false)]
        [JsonProperty("authProvider")]
        public string AuthProvider { get; set; }
    }
}
