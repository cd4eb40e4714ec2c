/*
 * Builds the relative API paths used by CapiService by inserting the job ID, unchanged, into fixed
 * templates. For example, GetPostRequestUrl("42") yields jobs/42/requests/add, and GetPostJobUrl
 * returns the constant jobs.
 */
namespace Garveno.Translate
{
    public class CapiUrlService : ICapiUrlService
    {
        public static readonly string PostJob = "jobs";
        public static readonly string PostRequest = "jobs/{0}/requests/add";
        public static readonly string PostSupportAsset = "jobs/{0}/supportassets";
        public static readonly string PutSubmitJob = "jobs/{0}/submit";
        public static readonly string PutApproveReques = "jobs/{0}/requests/approve";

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
            return string.Format(PutSubmitJob, jobId);
        }

        public string GetPutApproveRequestUrl(string jobId)
        {
            return string.Format(PutApproveReques, jobId);
        }

        /// <summary>
        /// Returns the REST URL last stored by CapiService.GetWorkspaceSetting, or null if that
        /// method has not run yet.
        /// </summary>
        private static string GetBaseUrl()
        {
            return CapiApiConstant.ApiSettingGlobal?.RestUrl;
        }
    }
}
