using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// Create a Request Object using a File. Is this the external Id of a Work File  uploaded by uploadFile. Also you can use sourceContent to create an external Id (who will be HitID).
    /// </summary>
    [DataContract]
    public class CreateRequestFile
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
        /// The file storage ID for the Source content's File. Must be present for each request.
        /// </summary>
        /// <value>The file storage ID for the Source content's File. Must be present for each request.</value>
        [DataMember(Name="fmsFileId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fmsFileId")]
        public string FmsFileId { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("class CreateRequestFile {\n");
            sb.Append("  RequestName: ").Append(RequestName).Append("\n");
            sb.Append("  SourceNativeId: ").Append(SourceNativeId).Append("\n");
            sb.Append("  SourceNativeLanguageCode: ").Append(SourceNativeLanguageCode).Append("\n");
            sb.Append("  TargetNativeIds: ").Append(TargetNativeIds != null ? String.Join(", ", TargetNativeIds) : null).Append("\n");
            if (TargetNativeLanguageCodes != null)
                sb.Append("  TargetNativeLanguageCodes: ").Append(String.Join(", ", TargetNativeLanguageCodes)).Append("\n");
            sb.Append("  WordCount: ").Append(WordCount).Append("\n");
            sb.Append("  FmsFileId: ").Append(FmsFileId).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }

}
