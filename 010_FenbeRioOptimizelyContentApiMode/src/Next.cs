using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    public class Next
    {
        /// <summary>
        /// Gets or Sets Href
        /// </summary>
        public string Href { get; set; }

    }

}
