/*
 * Data carrier pairing an item id with a requested archive flag.
 */
namespace Garveno.Translate
{
    public class ArchiveParam
    {
        public string id { get; set; }
        public bool archive { get; set; }
    }
}
