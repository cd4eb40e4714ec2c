/*
 * Plain data holder for an operation outcome: id, error flag with message, result object and item
 * link.
 */
namespace Garveno.Translate
{
    public class ResultModel
    {
        public string Id { get; set; }
        public bool Error { get; set; }
        public string ErrorMessage { get; set; }
        public object Result { get; set; }
        public string ItemLink { get; set; }
    }
}
