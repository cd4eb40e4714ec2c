using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenbeRio.Optimizely.ContentApi.Models
{ 
    /// <summary>
    /// KeyValuePair
    /// </summary>
    [DataContract]
    public class KeyValuePair
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyValuePair" /> class.
        /// </summary>
        /// <param name="key">A Key to include in the Pair.</param>
        /// <param name="value">The Value to include in the Pair.</param>
        public KeyValuePair(string key = default, string value = default)
        {
            this.Key = key;
            this.Value = value;
        }

        /// <summary>
        /// An Key to include in the Pair.
        /// </summary>
        /// <value>An Key to include in the Pair.</value>
        [DataMember(Name="key", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// A Value to include in the Pair.
        /// </summary>
        /// <value>A Value to include in the Pair.</value>
        [DataMember(Name="value", EmitDefaultValue=false)]
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

}
