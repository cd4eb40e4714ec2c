using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// Capabilities
    /// </summary>
    [DataContract]
    public class Capabilities
    {

        /// <summary>
        /// Indicates Whether the connector supports updating of local translation memory or terminology lists such as glossaries
        /// </summary>
        /// <value>Indicates Whether the connector supports updating of local translation memory or terminology lists such as glossaries</value>
        [DataMember(Name="supportUpdateTM", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "supportUpdateTM")]
        public bool? SupportUpdateTM { get; set; }

        /// <summary>
        /// Indicates Whether the connector will use the 'quote' process before creating requests for translation<br> Clients using this option will first receive a translation quote from the provider, before being asked to accept and then confirm the creation of the request
        /// </summary>
        /// <value>Indicates Whether the connector will use the 'quote' process before creating requests for translation<br> Clients using this option will first receive a translation quote from the provider, before being asked to accept and then confirm the creation of the request</value>
        [DataMember(Name="supportQuote", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "supportQuote")]
        public bool? SupportQuote { get; set; }

        /// <summary>
        /// Get or Sets SupportedLanguages
        /// </summary>
        [DataMember(Name="supportedLanguages", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "supportedLanguages")]
        public List<LanguagePairs> SupportedLanguages { get; set; }

        /// <summary>
        /// Get or Sets SupportedServiceTypes
        /// </summary>
        [DataMember(Name="supportedServiceTypes", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "supportedServiceTypes")]
        public List<string> SupportedServiceTypes { get; set; }

        /// <summary>
        /// Get or Sets SupportedFileExtensions
        /// </summary>
        [DataMember(Name="supportedFileExtensions", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "supportedFileExtensions")]
        public List<string> SupportedFileExtensions { get; set; }

        /// <summary>
        /// Get or Sets RequiredJobFields
        /// </summary>
        [DataMember(Name="requiredJobFields", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "requiredJobFields")]
        public List<string> RequiredJobFields { get; set; }

        /// <summary>
        /// Get or Sets ExtendedMetadataSchema
        /// </summary>
        [DataMember(Name="extendedMetadataSchema", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "extendedMetadataSchema")]
        public ExtendedMetadataSchema ExtendedMetadataSchema { get; set; }

    }

}
