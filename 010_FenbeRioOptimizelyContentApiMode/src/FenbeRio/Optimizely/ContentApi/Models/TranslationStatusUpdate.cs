using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// The status updates of all jobs, as the translation server lists them.
    /// </summary>
    public class TranslationStatusUpdate
    {
        [JsonProperty("_embedded")]
        public EmbeddedStatusUpdate Embedded { get; set; }
    }

    public class EmbeddedStatusUpdate
    {
        [JsonProperty("statusUpdates")]
        public List<StatusUpdate> StatusUpdates { get; set; }
    }
}
