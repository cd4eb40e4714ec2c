using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Listener
    /// </summary>
    [DataContract]
    public class Listener
    {
        /// <summary>
        /// Type of Listnener.
        /// </summary>
        /// <value>Type of Listnener.</value>
        [DataMember(Name="type", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "type")]
        public ListenerTypeEnum Type { get; set; }
        /// <summary>
        /// Authentication type for the listener. If type is &#39;Webhook&#39; must be specified Will validate authentication. null, 0:none, 1: Basic Auth, 2:Header, 3:OAuth
        /// </summary>
        /// <value>Authentication type for the listener. If type is &#39;Webhook&#39; must be specified Will validate authentication. null, 0:none, 1: Basic Auth, 2:Header, 3:OAuth</value>
        [DataMember(Name="authType", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "authType")]
        public ListenerAuthEnum? AuthType { get; set; }
        /// <summary>
        /// The ID of the listener if exists
        /// </summary>
        /// <value>The ID of the listener if exists</value>
        [DataMember(Name="listenerId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "listenerId")]
        public string ListenerId { get; set; }

        /// <summary>
        /// The jobId (if QueryApi or Webhook) to attach the listener to
        /// </summary>
        /// <value>The jobId (if QueryApi or Webhook) to attach the listener to</value>
        [DataMember(Name="jobId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "jobId")]
        public string JobId { get; set; }


        /// <summary>
        /// The URI to the client callback if Webhook is specified
        /// </summary>
        /// <value>The URI to the client callback if Webhook is specified</value>
        [DataMember(Name="uri", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "uri")]
        public string Uri { get; set; }

        /// <summary>
        /// An array of Request Status codes that this listener will respond to  null or empty list - Only report Completed RequestStatusCodes
        /// </summary>
        /// <value>An array of Request Status codes that this listener will respond to  null or empty list - Only report Completed RequestStatusCodes</value>
        [DataMember(Name="statusCodes", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "statusCodes")]
        public List<RequestStatusCodeEnum> StatusCodes { get; set; }
    }

}
