using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    public class Embedded
    {
        /// <summary>
        /// Gets or Sets Providers
        /// </summary>
        public List<Provider> Providers { get; set; }
    }

}
