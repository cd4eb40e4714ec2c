/*
 * Builds the relative paths of the translation service endpoints from fixed templates, filling in
 * the job id where a template needs one. CapiService passes these paths to the API service, while
 * the base address is kept separately in the static settings.
 */

namespace Garveno.Translate
{
    public class CapiUrlService : ICapiUrlService
    {
        public static readonly string PostJob = "jobs";
        /// <summary>
        /// Templates with {0} are filled by string.Format, so a job id of 42 yields
        /// jobs/42/requests/add, and a null job id leaves that segment empty.
        /// </summary>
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
        /// Returns null until GetWorkspaceSetting has stored the global settings.
        /// </summary>
        private static string GetBaseUrl()
        {
            return CapiApiConstant.ApiSettingGlobal?.RestUrl;
        }

    }
}
