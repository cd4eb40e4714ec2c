/*
 * Static shared token and API settings plus two relative paths. The {0} in PostRequest is filled
 * by string.Format.
 */
using FenbeRio.Optimizely.ContentApi.Models;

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
