using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// ListenerRequest
    /// </summary>
    [DataContract]
    public class ListenerRequest
    { 
        /// <summary>
        /// Is the status of a single specific request (&#60;---requestid). Status will only be returned if is the only or the last RequestId of an array of RequestIds that has completed.   Will return \&quot;Completed\&quot; as default if requestId contentType is not the last to complete in its batch of RequestIds, or all RequestsIds are not in a Completed status.  If all RequestIds are not completed Translations will stay in a pending status until all RequestIds in that batch have completed as indicated by the last RequestId to complete.
        /// </summary>
        /// <value>Is the status of a single specific request (&#60;---requestid). Status will only be returned if is the only or the last RequestId of an array of RequestIds that has completed.   Will return \&quot;Completed\&quot; as default if requestId contentType is not the last to complete in its batch of RequestIds, or all RequestsIds are not in a Completed status.  If all RequestIds are not completed Translations will stay in a pending status until all RequestIds in that batch have completed as indicated by the last RequestId to complete.</value>
        [DataMember(Name="statusCode", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "statusCode")]
        public RequestStatusCodeEnum? StatusCode { get; set; }

        /// <summary>
        /// The ID of the listener. If type is Webhook value remains null. Will return the ListenerId of a job set to WebHook; default or no attached job to the WebHook will return null.
        /// </summary>
        /// <value>The ID of the listener. If type is Webhook value remains null. Will return the ListenerId of a job set to WebHook; default or no attached job to the WebHook will return null.</value>
        [DataMember(Name="listenerId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "listenerId")]
        public string ListenerId { get; set; }

        /// <summary>
        /// The ID of the Job.
        /// </summary>
        /// <value>The ID of the Job.</value>
        [DataMember(Name="jobId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "jobId")]
        public string JobId { get; set; }

        /// <summary>
        /// A list of ids for individual requests.
        /// </summary>
        /// <value>A list of ids for individual requests.</value>
        [DataMember(Name="requestIds", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "requestIds")]
        public List<string> RequestIds { get; set; }

        /// <summary>
        /// Get or Sets UpdateTime
        /// </summary>
        [DataMember(Name="updateTime", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "updateTime")]
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Indicates if the request had an error true == failed false == success
        /// </summary>
        /// <value>Indicates if the request had an error true == failed false == success</value>
        [DataMember(Name="hasError", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "hasError")]
        public bool? HasError { get; set; }

        /// <summary>
        /// If there was an error, that error message in a human readable format will be here.
        /// </summary>
        /// <value>If there was an error, that error message in a human readable format will be here.</value>
        [DataMember(Name="errorMessage", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "errorMessage")]
        public string ErrorMessage { get; set; }
    }

}
