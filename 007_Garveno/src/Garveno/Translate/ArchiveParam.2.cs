/*
 * Carries one job's id and archive flag for an archive request.
 */
namespace Garveno.Translate
{
    public class ArchiveParam
    {
        public string id { get; set; }
        public bool archive { get; set; }
    }
}
