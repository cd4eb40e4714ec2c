using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    [DataContract]
    public class SupportAsset
    {

        /// <summary>
        /// Gets or Sets SupportAssetId
        /// </summary>
        [DataMember(Name = "supportassetId", EmitDefaultValue = false)]
        [JsonProperty("supportassetId")]
        public string SupportAssetId { get; set; }

        /// <summary>
        /// Gets or Sets FileId
        /// </summary>
        [DataMember(Name = "fileId", EmitDefaultValue = false)]
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        /// <summary>
        /// Gets or Sets JobId
        /// </summary>
        [DataMember(Name = "jobId", EmitDefaultValue = false)]
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        /// <summary>
        /// Gets or Sets Filename
        /// </summary>
        [DataMember(Name = "filename", EmitDefaultValue = false)]
        [JsonProperty("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or Sets Filetype
        /// </summary>
        [DataMember(Name = "filetype", EmitDefaultValue = false)]
        [JsonProperty("filetype")]
        public string FileType { get; set; }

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

        /// <summary>
        /// Gets or Sets CreatedDate
        /// </summary>
        [DataMember(Name = "createdDate", EmitDefaultValue = false)]
        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }
    }
}
