/*
 * Holds a file id, an upload URL and a token from the keys fmsFileId, fmsUploadUrl and
 * fmsSASToken. The property FileId is read from the key "fmsFileId".
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
   public class FMSSourceFile
    {
        [DataMember(Name = "fmsFileId", EmitDefaultValue = false)]
        [JsonProperty("fmsFileId")]
        public string FileId { get; set; }

        [DataMember(Name = "fmsSASToken", EmitDefaultValue = false)]
        [JsonProperty("fmsSASToken")]
        public string FmsSASToken { get; set; }


        [DataMember(Name = "fmsUploadUrl", EmitDefaultValue = false)]
        [JsonProperty("fmsUploadUrl")]
        public string FmsUploadUrl { get; set; }
    }
}
