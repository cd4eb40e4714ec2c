namespace FenbeRio.Optimizely.ContentApi.Models
{
    public class StatusUpdate
    {
    }
}
