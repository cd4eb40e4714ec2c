/*
 * Holds the Next link and has no attributes, so its key matches the property name.
 */
namespace SyneRex.ContentApi.Models
{
    public class Links
    {
        public Next Next { get; set; }

    }
}
