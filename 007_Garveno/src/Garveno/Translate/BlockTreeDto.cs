/*
 * Plain data holder pairing an Ids string with a ProjectId string.
 */
namespace Garveno.Translate
{
    public class BlockTreeDto
    {
        public string Ids { get; set; }
        public string ProjectId { get; set; }
    }
}
