using System.Runtime.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class CreateRequestKeyValue
    {
        /// <summary>
        /// Gets or Sets RequestName
        /// </summary>
        [DataMember(Name = "requestName", EmitDefaultValue = false)]
        [JsonProperty("requestName")]
        public string RequestName { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeId
        /// </summary>
        [DataMember(Name = "sourceNativeId", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeId")]
        public string SourceNativeId { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeLanguageCode
        /// </summary>
        [DataMember(Name = "sourceNativeLanguageCode", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeLanguageCode")]
        public string SourceNativeLanguageCode { get; set; }

        /// <summary>
        /// Gets or Sets TargetNativeIds
        /// </summary>
        [DataMember(Name = "targetNativeIds", EmitDefaultValue = false)]
        [JsonProperty("targetNativeIds")]
        public List<string> TargetNativeIds { get; set; }

        /// <summary>
        /// Gets or Sets TargetNativeLanguageCodes
        /// </summary>
        [DataMember(Name = "targetNativeLanguageCodes", EmitDefaultValue = false)]
        [JsonProperty("targetNativeLanguageCodes")]
        public List<string> TargetNativeLanguageCodes { get; set; }

        /// <summary>
        /// Gets or Sets WordCount
        /// </summary>
        [DataMember(Name = "wordCount", EmitDefaultValue = false)]
        [JsonProperty("wordCount")]
        public int? WordCount { get; set; }

        /// <summary>
        /// Gets or Sets FieldNames
        /// </summary>
        [DataMember(Name = "fieldNames", EmitDefaultValue = false)]
        [JsonProperty("fieldNames")]
        public List<string> FieldNames { get; set; }

        /// <summary>
        /// Gets or Sets FieldValues
        /// </summary>
        [DataMember(Name = "fieldValues", EmitDefaultValue = false)]
        [JsonProperty("fieldValues")]
        public List<string> FieldValues { get; set; }

        /// <summary>
        /// Gets or Sets FieldComments
        /// </summary>
        [DataMember(Name = "fieldComments", EmitDefaultValue = false)]
        [JsonProperty("fieldComments")]
        public List<string> FieldComments { get; set; }
    }
}
