/*
 * Answers a REST GET with whether the current user has admin access. The id argument is ignored,
 * and the result id is always "0".
 */
using EPiServer.Security;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate;

namespace Garveno.Translate
{
    [RestStore("authenticationstore")]
    public class AuthenticationStore : RestControllerBase
    {
        public RestResult Get(string id)
        {
            var result = new ResultModel
            {
                Id = "0",
                Result = PrincipalInfo.HasAdminAccess
            };

            return Rest(result);
        }
    }
}
