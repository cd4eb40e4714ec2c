using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class CreateRequestUpdateTM
    {
        /// <summary>
        /// Gets or Sets FileId
        /// </summary>
        [DataMember(Name = "fileId", EmitDefaultValue = false)]
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeLanguageCode
        /// </summary>
        [DataMember(Name = "sourceNativeLanguageCode", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeLanguageCode")]
        public string SourceNativeLanguageCode { get; set; }

        /// <summary>
        /// Gets or Sets TargetNativeLanguageCode
        /// </summary>
        [DataMember(Name = "targetNativeLanguageCode", EmitDefaultValue = false)]
        [JsonProperty("targetNativeLanguageCode")]
        public string TargetNativeLanguageCode { get; set; }
    }
}
