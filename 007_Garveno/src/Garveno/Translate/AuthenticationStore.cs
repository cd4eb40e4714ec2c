/*
 * Answers the editor UI's admin check. Get ignores its id and returns a result with Id fixed to
 * "0". Its Result is whether the current user has admin access.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using EPiServer.Security;
using FenbeRio.Common.Models.Constants;
using SyneRex.ContentApi.Services;

namespace Garveno.Translate
{
    [RestStore("authenticationstore")]
    public class AuthenticationStore : RestControllerBase
    {
        #region get method

        public RestResult Get(string id)
        {
            ResultModel result = new ResultModel() {
                Id = "0",
                Result = PrincipalInfo.HasAdminAccess
            };

            return Rest(result);
        }

        #endregion get method
    }
}
