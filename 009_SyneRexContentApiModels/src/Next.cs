/*
 * Holds one Href string and has no attributes, so its key matches the property name.
 */
namespace SyneRex.ContentApi.Models
{
    public class Next
    {
        public string Href { get; set; }
    }
}
