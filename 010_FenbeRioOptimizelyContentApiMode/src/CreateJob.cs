using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create a Job
    /// </summary>
    public class CreateJob
    {
        /// <summary>
        /// Name of the translation job that is specified by the client.
        /// </summary>
        /// <value>Name of the translation job that is specified by the client.</value>
        [JsonProperty(PropertyName = "jobName")]
        public string JobName { get; set; }

        /// <summary>
        /// Description of the translation job that is specified by the client.
        /// </summary>
        /// <value>Description of the translation job that is specified by the client.</value>
        [DataMember(Name="description", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Purchase Order Reference
        /// </summary>
        /// <value>Purchase Order Reference</value>
        [DataMember(Name="poReference", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "poReference")]
        public string PoReference { get; set; }


        /// <summary>
        /// Get or Sets DueDate
        /// </summary>
        [DataMember(Name="dueDate", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "dueDate")]
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Optional extra information about a job in JSON format.
        /// </summary>
        /// <value>Optional extra information about a job in JSON format.</value>
        [DataMember(Name="customData", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "customData")]
        public string CustomData { get; set; }

        /// <summary>
        /// If the connectors supports a quote process before creating requests for a job, this value indicates whether the job requires a quote. <br> If TRUE, a quote is determined and the job status set to &#39;Quote provided&#39;, for the client to accept and then confirm creation of the request. <br> If FALSE, this job is ready to proceed with request creation immediately, and can participate in a job submission <br> If NULL, considered as false
        /// </summary>
        /// <value>If the connectors supports a quote process before creating requests for a job, this value indicates whether the job requires a quote. <br> If TRUE, a quote is determined and the job status set to &#39;Quote provided&#39;, for the client to accept and then confirm creation of the request. <br> If FALSE, this job is ready to proceed with request creation immediately, and can participate in a job submission <br> If NULL, considered as false </value>
        [DataMember(Name="shouldQuote", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "shouldQuote")]
        public bool? ShouldQuote { get; set; }

        /// <summary>
        /// The providerId passed when creating the Job, this must match the ProviderId returned when the CreateJob request has been raised
        /// </summary>
        /// <value>The providerId passed when creating the Job, this must match the ProviderId returned when the CreateJob request has been raised</value>
        [DataMember(Name="providerId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "providerId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// The name of the connector
        /// </summary>
        /// <value>The name of the connector</value>
        [DataMember(Name="connectorName", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "connectorName")]
        public string ConnectorName { get; set; }

        /// <summary>
        /// The version number for the connector that the client has installed
        /// </summary>
        /// <value>The version number for the connector that the client has installed</value>
        [DataMember(Name="connectorVersion", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "connectorVersion")]
        public string ConnectorVersion { get; set; }

        /// <summary>
        /// The type of service that is being requested for this translation job. Possible values are the values of serviceTypes returned from the GET Provider(s) request.
        /// </summary>
        /// <value>The type of service that is being requested for this translation job. Possible values are the values of serviceTypes returned from the GET Provider(s) request.</value>
        [DataMember(Name="serviceType", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "serviceType")]
        public string ServiceType { get; set; }

        /// <summary>
        /// Additional metadata for the job that is supplied based on values expected by the connector. The connector will specify what is expected in it&#39;s capabilities extendedMetadataSchema. In addition, &#39;analysisCodeN_name&#39;: &#39;the name of the Nth analysis code supplied&#39;, &#39;analysisCodeN_value&#39;: &#39;the value of the field&#39; <br/> If the connector does not require this metadata, clients can pass along an empty object &#39;{}&#39;.
        /// </summary>
        /// <value>Additional metadata for the job that is supplied based on values expected by the connector. The connector will specify what is expected in it&#39;s capabilities extendedMetadataSchema. In addition, &#39;analysisCodeN_name&#39;: &#39;the name of the Nth analysis code supplied&#39;, &#39;analysisCodeN_value&#39;: &#39;the value of the field&#39; <br/> If the connector does not require this metadata, clients can pass along an empty object &#39;{}&#39;.</value>
        [DataMember(Name="extendedMetadata", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "extendedMetadata")]
        public ExtendedMetadata ExtendedMetadata { get; set; }

        /// <summary>
        /// Key-value pair object that allows users to add custom metadata to assets and requests created with the connector and pass along to providers. Key must not contain spaces.
        /// </summary>
        /// <value>Key-value pair object that allows users to add custom metadata to assets and requests created with the connector and pass along to providers. Key must not contain spaces.</value>
        [DataMember(Name="labels", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "labels")]
        public Labels Labels { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class CreateJob {\n");
            sb.Append("  JobName: ").Append(JobName).Append("\n");
            sb.Append("  Description: ").Append(Description).Append("\n");
            sb.Append("  PoReference: ").Append(PoReference).Append("\n");
            sb.Append("  DueDate: ").Append(DueDate).Append("\n");
            sb.Append("  CustomData: ").Append(CustomData).Append("\n");
            sb.Append("  ShouldQuote: ").Append(ShouldQuote).Append("\n");
            sb.Append("  ProviderId: ").Append(ProviderId).Append("\n");
            sb.Append("  ConnectorName: ").Append(ConnectorName).Append("\n");
            sb.Append("  ConnectorVersion: ").Append(ConnectorVersion).Append("\n");
            sb.Append("  ServiceType: ").Append(ServiceType).Append("\n");
            sb.Append("  ExtendedMetadata: ").Append(ExtendedMetadata).Append("\n");
            sb.Append("  Labels: ").Append(Labels).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }

}
