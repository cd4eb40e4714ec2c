using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create a Supporting Asset
    /// </summary>
    [DataContract]
    public class CreateSupportAsset
    { 
        /// <summary>
        /// The file storage ID for the Source content&#39;s File. Must be present for each request.
        /// </summary>
        /// <value>The file storage ID for the Source content&#39;s File. Must be present for each request.</value>
        [DataMember(Name="fmsFileId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fmsFileId")]
        public string FmsFileId { get; set; }

        /// <summary>
        /// Description of supporting asset
        /// </summary>
        /// <value>Description of supporting asset</value>
        [DataMember(Name="description", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// A list of one or more content record IDs to which the file is dedicated
        /// </summary>
        /// <value>A list of one or more content record IDs to which the file is dedicated</value>
        [DataMember(Name="sourceNativeIds", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "sourceNativeIds")]
        public List<string> SourceNativeIds { get; set; }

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
        [DataMember(Name="targetNativeLanguageCodes", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "targetNativeLanguageCodes")]
        public List<string> TargetNativeLanguageCodes { get; set; }
    }

}
