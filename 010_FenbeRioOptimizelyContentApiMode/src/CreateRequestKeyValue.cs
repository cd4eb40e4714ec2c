using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create a Request Object using a Key/Value pair. 
    /// </summary>
    [DataContract]
    public class CreateRequestKeyValue
    { 
        /// <summary>
        /// The name of the request defined by the client.
        /// </summary>
        /// <value>The name of the request defined by the client.</value>
        [DataMember(Name="requestName", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "requestName")]
        public string RequestName { get; set; }

        /// <summary>
        /// The unique identifier for the source content for this request.  Must be 100 characters or less.  Should be unique per createRequest call with a single source, but must be unique per job.
        /// </summary>
        /// <value>The unique identifier for the source content for this request.  Must be 100 characters or less.  Should be unique per createRequest call with a single source, but must be unique per job.</value>
        [DataMember(Name="sourceNativeId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "sourceNativeId")]
        public string SourceNativeId { get; set; }

        /// <summary>
        /// The native ID of the source language for the source content for this request as listed in the metadata.
        /// </summary>
        /// <value>The native ID of the source language for the source content for this request as listed in the metadata.</value>
        [DataMember(Name="sourceNativeLanguageCode", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "sourceNativeLanguageCode")]
        public string SourceNativeLanguageCode { get; set; }

        /// <summary>
        /// The target language ID(s) as listed in the languages endpoint that the request is for translations into
        /// </summary>
        /// <value>The target language ID(s) as listed in the languages endpoint that the request is for translations into</value>
        [DataMember(Name="targetNativeIds", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "targetNativeIds")]
        public List<string> TargetNativeIds { get; set; }

        /// <summary>
        /// The target locale code(s) for the translations to be provided in this request.
        /// </summary>
        /// <value>The target locale code(s) for the translations to be provided in this request.</value>
        [DataMember(Name="targetNativeLanguageCodes", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "targetNativeLanguageCodes")]
        public List<string> TargetNativeLanguageCodes { get; set; }

        /// <summary>
        /// Word count of the source content of this request.  The connector is responsible for calculating word count.
        /// </summary>
        /// <value>Word count of the source content of this request.  The connector is responsible for calculating word count.</value>
        [DataMember(Name="wordCount", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "wordCount")]
        public int? WordCount { get; set; }

        /// <summary>
        /// Field names sent to translate
        /// </summary>
        /// <value>Field names sent to translate</value>
        [DataMember(Name="fieldNames", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fieldNames")]
        public List<string> FieldNames { get; set; }

        /// <summary>
        /// Field values sent to translate
        /// </summary>
        /// <value>Field values sent to translate</value>
        [DataMember(Name="fieldValues", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fieldValues")]
        public List<string> FieldValues { get; set; }

        /// <summary>
        /// General Instructions to the translator
        /// </summary>
        /// <value>General Instructions to the translator</value>
        [DataMember(Name="fieldComments", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fieldComments")]
        public List<string> FieldComments { get; set; }

    }

}
