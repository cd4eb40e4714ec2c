using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    public class Links
    {
        /// <summary>
        /// Gets or Sets Next
        /// </summary>
        public Next Next { get; set; }
    }

}
