/*
 * Process-wide static holder for the current token, the API settings and the relative paths used
 * for job requests, shared by every caller.
 */
using SyneRex.ContentApi.Models;

namespace Garveno.Translate
{
    public static class CapiApiConstant
    {
        public static Token Token { get; set; }
        public static ApiSetting ApiSettingGlobal { get; set; }
        public static readonly string PostJob = "jobs";
        public static readonly string PostRequest = "jobs/{0}/requests/add";
    }
}
