using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// A change of state of a job or a request, reported by the translation server.
    /// </summary>
    public class StatusUpdate
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("updateTime")]
        public System.DateTime UpdateTime { get; set; }
    }
}
