using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Text;

namespace SyneRex.ContentApi.Models
{
    public class CreateJob
    {
        /// <summary>
        /// Gets or Sets JobName
        /// </summary>
        [JsonProperty("jobName")]
        public string JobName { get; set; }

        /// <summary>
        /// Gets or Sets Description
        /// </summary>
        [DataMember(Name = "description", EmitDefaultValue = false)]
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets PoReference
        /// </summary>
        [DataMember(Name = "poReference", EmitDefaultValue = false)]
        [JsonProperty("poReference")]
        public string PoReference { get; set; }

        /// <summary>
        /// Gets or Sets DueDate
        /// </summary>
        [DataMember(Name = "dueDate", EmitDefaultValue = false)]
        [JsonProperty("dueDate")]
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Gets or Sets CustomData
        /// </summary>
        [DataMember(Name = "customData", EmitDefaultValue = false)]
        [JsonProperty("customData")]
        public string CustomData { get; set; }

        /// <summary>
        /// Gets or Sets ShouldQuote
        /// </summary>
        [DataMember(Name = "shouldQuote", EmitDefaultValue = false)]
        [JsonProperty("shouldQuote")]
        public bool? ShouldQuote { get; set; }

        /// <summary>
        /// Gets or Sets ProviderId
        /// </summary>
        [DataMember(Name = "providerId", EmitDefaultValue = false)]
        [JsonProperty("providerId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// Gets or Sets ConnectorName
        /// </summary>
        [DataMember(Name = "connectorName", EmitDefaultValue = false)]
        [JsonProperty("connectorName")]
        public string ConnectorName { get; set; }

        /// <summary>
        /// Gets or Sets ConnectorVersion
        /// </summary>
        [DataMember(Name = "connectorVersion", EmitDefaultValue = false)]
        [JsonProperty("connectorVersion")]
        public string ConnectorVersion { get; set; }

        /// <summary>
        /// Gets or Sets ServiceType
        /// </summary>
        [DataMember(Name = "serviceType", EmitDefaultValue = false)]
        [JsonProperty("serviceType")]
        public string ServiceType { get; set; }

        /// <summary>
        /// Gets or Sets ExtendedMetadata
        /// </summary>
        [DataMember(Name = "extendedMetadata", EmitDefaultValue = false)]
        [JsonProperty("extendedMetadata")]
        public ExtendedMetadata ExtendedMetadata { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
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
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
