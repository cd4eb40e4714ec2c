/*
 * Describes what a translation provider supports: translation-memory updates, quotes, language
 * pairs, service types, file extensions, required job fields and an extended metadata schema. Each
 * member is mapped to the same camelCase key for both the DataContract and Json.NET serializers,
 * so either serializer reads and writes the same payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class Capabilities
    {
        /// <summary>
        /// Nullable, so a flag the payload leaves out stays null instead of reading as false; with
        /// EmitDefaultValue=false, a null flag is also left out of DataContract output.
        /// </summary>
        [DataMember(Name = "supportUpdateTM", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "supportUpdateTM")]
        public bool? SupportUpdateTM { get; set; }

        [DataMember(Name = "supportQuote", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "supportQuote")]
        public bool? SupportQuote { get; set; }

        [DataMember(Name = "supportedLanguages", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "supportedLanguages")]
        public List<LanguagePairs> SupportedLanguages { get; set; }

        [DataMember(Name = "supportedServiceTypes", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "supportedServiceTypes")]
        public List<string> SupportedServiceTypes { get; set; }

        [DataMember(Name = "supportedFileExtensions", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "supportedFileExtensions")]
        public List<string> SupportedFileExtensions { get; set; }

        /// <summary>
        /// When the JSON has no requiredJobFields key, this list is null rather than empty, so
        /// callers must check for null before they iterate.
        /// </summary>
        [DataMember(Name = "requiredJobFields", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "requiredJobFields")]
        public List<string> RequiredJobFields { get; set; }

        [DataMember(Name = "extendedMetadataSchema", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "extendedMetadataSchema")]
        public ExtendedMetadataSchema ExtendedMetadataSchema { get; set; }
    }
}
