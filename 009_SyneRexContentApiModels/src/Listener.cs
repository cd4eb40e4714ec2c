using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class Listener
    {

        /// <summary>
        /// Defines Type
        /// </summary>
        /// <value>Defines Type</value>
        [DataMember(Name = "type", EmitDefaultValue = false)]
        [JsonProperty("type")]
        public ListenerTypeEnum Type { get; set; }

        /// <summary>
        /// Defines AuthType
        /// </summary>
        /// <value>Defines AuthType</value>
        [DataMember(Name = "authType", EmitDefaultValue = false)]
        [JsonProperty("authType")]
        public ListenerAuthEnum? AuthType { get; set; }

        [DataMember(Name = "listenerId", EmitDefaultValue = false)]
        [JsonProperty("listenerId")]
        public string ListenerId { get; set; }

        /// <summary>
        /// Gets or Sets JobId
        /// </summary>
        [DataMember(Name = "jobId", EmitDefaultValue = false)]
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        /// <summary>
        /// Gets or Sets Uri
        /// </summary>
        [DataMember(Name = "uri", EmitDefaultValue = false)]
        [JsonProperty("uri")]
        public string Uri { get; set; }

        /// <summary>
        /// Gets or Sets StatusCodes
        /// </summary>
        [DataMember(Name = "statusCodes", EmitDefaultValue = false)]
        [JsonProperty("statusCodes")]
        public List<RequestStatusCodeEnum> StatusCodes { get; set; }
    }
}
