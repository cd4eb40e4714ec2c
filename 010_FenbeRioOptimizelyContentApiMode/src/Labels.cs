/*
 * Holds a job's custom labels as an open string-keyed dictionary, read and written as a JSON
 * object.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// Labels
    /// </summary>
    [DataContract]
    public class Labels : Dictionary<string, object>
    {
        [Newtonsoft.Json.JsonConstructor]
        public Labels() { }
    }
}
