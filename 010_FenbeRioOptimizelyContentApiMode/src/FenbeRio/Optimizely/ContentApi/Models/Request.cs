using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// A request of a job: one source asset to one target language.
    /// </summary>
    public class Request
    {
        [JsonProperty("requestId")]
        public string RequestId { get; set; }

        [JsonProperty("targetNativeId")]
        public string TargetNativeId { get; set; }
    }
}
