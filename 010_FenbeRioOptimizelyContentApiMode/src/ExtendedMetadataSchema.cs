/*
 * Holds the connector's extended metadata schema as an open string-keyed dictionary, so any JSON
 * object can be read into it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// ExtendedMetadataSchema
    /// </summary>
    [DataContract]
    public class ExtendedMetadataSchema : Dictionary<string, object>
    {
        [Newtonsoft.Json.JsonConstructor]
        public ExtendedMetadataSchema() { }
    }
}
