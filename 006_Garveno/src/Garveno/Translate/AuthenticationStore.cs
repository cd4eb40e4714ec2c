/*
 * REST store reporting whether the current principal is authenticated.
 */
using EPiServer.Shell.Services.Rest;

namespace Garveno.Translate
{
    [RestStore("authenticationstore")]
    [CamelFilter]
    public class AuthenticationStore : RestControllerBase
    {
        public RestResult Get(string id)
        {
            // Result is true only when an identity exists and reports itself authenticated; a null
            // identity gives false.
            ResultModel result = new ResultModel()
            {
                Id = "0",
                Result = EPiServer.Security.PrincipalInfo.CurrentPrincipal.Identity?.IsAuthenticated == true
            };

            return Rest(result);
        }
    }
}
