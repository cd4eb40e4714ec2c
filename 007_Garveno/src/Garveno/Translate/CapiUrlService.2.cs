/*
 * Supplies relative API paths for job operations. Paths that contain {0} get the job id inserted
 * by string.Format: jobId "42" gives "jobs/42/requests/approve", and a null jobId formats as
 * empty, giving "jobs//submit". GetBaseUrl reads the RestUrl that CapiService.SetTokenCapiApiAsync
 * stores in the static settings.
 */
using SyneRex.ContentApi.Models;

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
            // This path has no placeholder, so it is returned as is.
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

        private static string GetBaseUrl()
        {
            return CapiApiConstant.ApiSettingGlobal.RestUrl;
        }
    }
}
