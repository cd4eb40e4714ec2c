/*
 * An untyped string-to-object dictionary. Newtonsoft uses the marked parameterless constructor
 * when deserializing into it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class ExtendedMetadataSchema : Dictionary<string, object>
    {
        [JsonConstructorAttribute]
        public ExtendedMetadataSchema() : base() { }
    }
}
