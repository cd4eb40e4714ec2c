namespace FenbeRio.Optimizely.ContentApi.Models
{
    public class Request
    {
    }
}
