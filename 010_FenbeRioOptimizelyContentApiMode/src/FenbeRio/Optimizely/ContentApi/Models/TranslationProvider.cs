using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// The providers the translation server offers.
    /// </summary>
    public class TranslationProvider
    {
        [JsonProperty("_embedded")]
        public Embedded Embedded { get; set; }
    }
}
