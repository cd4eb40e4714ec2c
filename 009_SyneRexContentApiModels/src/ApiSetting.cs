/*
 * Plain settings object holding the API and OAuth URLs, the auth provider name and the client
 * credentials that the repository validates and reads.
 */
namespace SyneRex.ContentApi.Models
{
    public class ApiSetting
    {
        public string RestUrl { get; set; }

        public string AuthProvider { get; set; }

        public string OAuthRestUrl { get; set; }

        public string Client_Id { get; set; }

        public string Client_Secret { get; set; }

        public string Grant_Type { get; set; }
    }
}
