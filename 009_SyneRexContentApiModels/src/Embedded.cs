/*
 * Holds a Provider list and has no attributes, so its JSON key follows the property name.
 */
using System.Collections.Generic;

namespace SyneRex.ContentApi.Models
{
    public class Embedded
    {
        public List<Provider> Providers { get; set; }

    }
}
