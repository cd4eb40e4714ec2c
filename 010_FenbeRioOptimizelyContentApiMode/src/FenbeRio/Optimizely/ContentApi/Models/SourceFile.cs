using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// A source file registered on a job, with where and how its content is uploaded.
    /// </summary>
    public class SourceFile
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("filetype")]
        public string Filetype { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("fmsUploadUrl")]
        public string FmsUploadUrl { get; set; }

        [JsonProperty("fmsSASToken")]
        public string FmsSASToken { get; set; }

        [JsonProperty("fmsPostMultipartUrl")]
        public string FmsPostMultipartUrl { get; set; }
    }
}
