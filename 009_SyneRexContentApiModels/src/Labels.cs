/*
 * A string-to-object dictionary. Its JSON constructor gives Newtonsoft an empty instance to fill.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class Labels : Dictionary<string, object>
    {
        [JsonConstructorAttribute]
        public Labels() { }
    }
}
