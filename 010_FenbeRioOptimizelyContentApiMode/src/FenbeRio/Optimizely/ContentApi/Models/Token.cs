/*
 * Newtonsoft.Json binds the snake_case fields of a token response to these properties; ExpiresIn
 * is a whole number, which OAuth2 defines as seconds.
 */
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Models
{
    /// <summary>
    /// An OAuth2 access token.
    /// </summary>
    public class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
