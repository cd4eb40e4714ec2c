
/*
 * Builds the relative paths of the translation API endpoints by inserting a job id into fixed
 * templates.
 */
namespace Garveno.Translate
{
    public class CapiUrlService : ICapiUrlService
    {
        public static readonly string PostJob = $"jobs";
        /// <summary>
        /// In the interpolated string, {{0}} escapes the braces, so the stored text is
        /// jobs/{0}/requests/add with a string.Format placeholder.
        /// </summary>
        public static readonly string PostRequest = $"jobs/{{0}}/requests/add";
        public static readonly string PostSupportAsset = $"jobs/{{0}}/supportassets";
        public static readonly string PutSubmitJob = $"jobs/{{0}}/submit";
        public static readonly string PutApproveReques = $"jobs/{{0}}/requests/approve";

        public string GetPostJobUrl()
        {
            return PostJob;
        }
        public string GetPostRequestUrl(string jobId)
        {
            return string.Format(PostRequest, jobId);
        }
        public string GetPostSupportAssetUrl(string jobId)
        {
            return string.Format(PostSupportAsset, jobId);
        }
        public string GetPutSubmitJobUrl(string jobId)
        {
            // For example, jobId "42" gives jobs/42/submit, and a null jobId gives jobs//submit.
            return string.Format(PutSubmitJob, jobId);
        }
        public string GetPutApproveRequestUrl(string jobId)
        {
            return string.Format(PutApproveReques, jobId);
        }
        private static string GetBaseUrl()
        {
            // Reads the RestUrl that SetTokenCapiApiAsync stores globally and throws if
            // ApiSettingGlobal has not been set yet.
            return CapiApiConstant.ApiSettingGlobal.RestUrl;
        }
    }
}
