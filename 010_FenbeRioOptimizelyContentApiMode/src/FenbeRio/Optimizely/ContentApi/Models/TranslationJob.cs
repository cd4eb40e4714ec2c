/*
 * Newtonsoft.Json fills these properties from a job's camelCase JSON. StatusCode is a plain string
 * rather than JobStatusCodeEnum, so any code value is kept.
 */
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// A job on the translation server.
    /// </summary>
    public class TranslationJob
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("providerReference")]
        public string ProviderReference { get; set; }

        [JsonProperty("globalTrackingId")]
        public string GlobalTrackingId { get; set; }
    }
}
