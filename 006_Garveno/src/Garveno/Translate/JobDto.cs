/*
 * Plain data holder with a job id string and an Archive flag.
 */
namespace Garveno.Translate
{
    public class JobDto
    {
        public string Id { get; set; }
        public bool Archive { get; set; }
    }
}
