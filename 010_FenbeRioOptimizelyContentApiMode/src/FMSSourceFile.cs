using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// FMSSourceFile
    /// </summary>
    [DataContract]
    public class FMSSourceFile
    {
        /// <summary>
        /// The generated ID of the file in file Storage
        /// </summary>
        /// <value>The generated ID of the file in file Storage</value>
        [DataMember(Name="fmsFileId", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fmsFileId")]
        public string FileId { get; set; }

        /// <summary>
        /// The generated SAS token to allow the client to upload the file to file Storage
        /// </summary>
        /// <value>The generated SAS token to allow the client to upload the file to file Storage</value>
        [DataMember(Name="fmsSASToken", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fmsSASToken")]
        public string FmsSASToken { get; set; }

        /// <summary>
        /// The generated URL that the client should use to upload the file to file Storage
        /// </summary>
        /// <value>The generated URL that the client should use to upload the file to file Storage</value>
        [DataMember(Name="fmsUploadUrl", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "fmsUploadUrl")]
        public string FmsUploadUrl { get; set; }

    }

}
