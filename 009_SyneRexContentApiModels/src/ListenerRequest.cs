using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class ListenerRequest
    {
        /// <summary>
        /// Gets or Sets StatusCode
        /// </summary>
        [DataMember(Name = "statusCode", EmitDefaultValue = false)]
        [JsonProperty("statusCode")]
        public RequestStatusCodeEnum? StatusCode { get; set; }

        /// <summary>
        /// Gets or Sets ListenerId
        /// </summary>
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
        /// Gets or Sets RequestIds
        /// </summary>
        [DataMember(Name = "requestIds", EmitDefaultValue = false)]
        [JsonProperty("requestIds")]
        public List<string> RequestIds { get; set; }

        /// <summary>
        /// Gets or Sets UpdateTime
        /// </summary>
        [DataMember(Name = "updateTime", EmitDefaultValue = false)]
        [JsonProperty("updateTime")]
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Gets or Sets HasError
        /// </summary>
        [DataMember(Name = "hasError", EmitDefaultValue = false)]
        [JsonProperty("hasError")]
        public bool? HasError { get; set; }

        /// <summary>
        /// Gets or Sets ErrorMessage
        /// </summary>
        [DataMember(Name = "errorMessage", EmitDefaultValue = false)]
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
