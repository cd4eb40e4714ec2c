using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class CreateSupportAsset
    {
        /// <summary>
        /// Gets or Sets FmsFileId
        /// </summary>
        [DataMember(Name = "fmsFileId", EmitDefaultValue = false)]
        [JsonProperty("fmsFileId")]
        public string FmsFileId { get; set; }

        /// <summary>
        /// Gets or Sets Description
        /// </summary>
        [DataMember(Name = "description", EmitDefaultValue = false)]
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeIds
        /// </summary>
        [DataMember(Name = "sourceNativeIds", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeIds")]
        public List<string> SourceNativeIds { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeLanguageCode
        /// </summary>
        [DataMember(Name = "sourceNativeLanguageCode", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeLanguageCode")]
        public string SourceNativeLanguageCode { get; set; }

        /// <summary>
        /// Gets or Sets TargetNativeLanguageCodes
        /// </summary>
        [DataMember(Name = "targetNativeLanguageCodes", EmitDefaultValue = false)]
        [JsonProperty("targetNativeLanguageCodes")]
        public List<string> TargetNativeLanguageCodes { get; set; }
    }
}
