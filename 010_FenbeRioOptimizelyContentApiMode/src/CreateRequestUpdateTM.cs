using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create a TM request for requestUpdateTM
    /// </summary>
    [DataContract]
    public class CreateRequestUpdateTM
    { 
        /// <summary>
        /// The file storage ID for the Source content's File.
        /// </summary>
        /// <value>The file storage ID for the Source content's File.</value>
        [DataMember(Name="fileId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fileId")]
        public string FileId { get; set; }

        /// <summary>
        /// The native ID of the source language for the source content for this request as listed in the metadata.
        /// </summary>
        /// <value>The native ID of the source language for the source content for this request as listed in the metadata.</value>
        [DataMember(Name="sourceNativeLanguageCode", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "sourceNativeLanguageCode")]
        public string SourceNativeLanguageCode { get; set; }

        /// <summary>
        /// The target locale code for the translations to be provided in this request.
        /// </summary>
        /// <value>The target locale code for the translations to be provided in this request.</value>
        [DataMember(Name="targetNativeLanguageCode", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "targetNativeLanguageCode")]
        public string TargetNativeLanguageCode { get; set; }

    }

}
