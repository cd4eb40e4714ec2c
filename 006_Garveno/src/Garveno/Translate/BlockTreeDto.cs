/*
 * Plain data holder with two string properties, Ids and ProjectId.
 */
namespace Garveno.Translate
{
    public class BlockTreeDto
    {
        public string Ids { get; set; }
        public string ProjectId { get; set; }
    }
}
