using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create a Token Object
    /// </summary>
    [DataContract]
    public class CreateToken
    { 
        /// <summary>
        /// Username
        /// </summary>
        /// <value>Username</value>
        [DataMember(Name="username", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        /// <value>Password</value>
        [DataMember(Name="password", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Name of the Provider
        /// </summary>
        /// <value>Name of the Provider</value>
        [DataMember(Name="authProvider", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "authProvider")]
        public string AuthProvider { get; set; }

    }

}
