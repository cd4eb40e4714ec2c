/*
 * Wraps one HttpClient for JSON calls to a REST service whose base address comes from
 * CapiApiConstant.ApiSettingGlobal. The constructor's client gets at most a base address. Only
 * SetClient replaces the client and adds the Accept header and the bearer Authorization header
 * from CapiApiConstant.Token, so authenticated calls need it first. Each Send method reads the
 * response body as a string, throws it as the message of a plain Exception on a non-success
 * status, and otherwise deserializes it into T. Request bodies are serialized with camel-case
 * property names.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Garveno.Translate
{
    public class ApiService : IApiService
    {
        private readonly Log4NetLogger _logger;
        private HttpClient _client;
        /// <summary>
        /// Used only for outgoing request bodies; responses are read with default Json.NET
        /// settings.
        /// </summary>
        private readonly JsonSerializerSettings _serializerJsonSettings;

        public ApiService()
        {
            _logger = new Log4NetLogger("garveno");

            _serializerJsonSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            _client = new HttpClient();
            // With no RestUrl the client has no base address, so a relative apiUrl passed to a
            // Send method cannot be resolved by HttpClient.
            if (!string.IsNullOrEmpty(CapiApiConstant.ApiSettingGlobal?.RestUrl))
                _client.BaseAddress = new Uri(CapiApiConstant.ApiSettingGlobal.RestUrl);
        }

        public void SetClient(string baseUrl = null)
        {
            // An explicit baseUrl wins, and a blank one falls back to the global RestUrl. If both
            // are blank the method returns and leaves the current client and its headers as they
            // were.
            if (string.IsNullOrWhiteSpace(baseUrl))
                baseUrl = CapiApiConstant.ApiSettingGlobal?.RestUrl;
            if (string.IsNullOrWhiteSpace(baseUrl))
                return;
            _client = new HttpClient {BaseAddress = new Uri(baseUrl)};
            SetAuthentication(CapiApiConstant.Token?.AccessToken);
        }

        private void SetAuthentication(string accessToken)
        {
            // A blank token throws a message-less Exception, but only after SetClient has already
            // swapped in the new client, so that client is left without headers.
            if (string.IsNullOrWhiteSpace(accessToken)) throw new Exception();
            // Removing before adding keeps repeated calls from stacking a second Accept or
            // Authorization value on the same client.
            _client.DefaultRequestHeaders.Remove("Accept");
            _client.DefaultRequestHeaders.Add("Accept", new[] { "application/json" });

            _client.DefaultRequestHeaders.Remove("Authorization");
            _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
        }

        public async Task<T> SendGetRequestAsync<T>(string apiUrl,
            CancellationToken cancellationToken = default)
        {
            var response = await _client.GetAsync(apiUrl, cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so that its text can become the exception
            // message on failure.
            var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (IsFailedResponse(response)) throw new Exception(resultContent);
            // Deserialization uses default settings, not the camel-case ones; Json.NET still
            // matches camel-case JSON names to Pascal-case properties because its matching ignores
            // case.
            return JsonConvert.DeserializeObject<T>(resultContent);
        }


        public async Task<T> SendPostRequestAsync<T, E>(string apiUrl, E apiDto,
            CancellationToken cancellationToken = default)
        {
            var stringContent = new StringContent(
                JsonConvert.SerializeObject(apiDto, _serializerJsonSettings),
                Encoding.UTF8, "application/json");
            var response = await _client.PostAsync(apiUrl, stringContent, cancellationToken).ConfigureAwait(false);
            var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (IsFailedResponse(response)) throw new Exception(resultContent);
            return JsonConvert.DeserializeObject<T>(resultContent);
        }

        public async Task SendDeleteRequestAsync(string apiUrl, CancellationToken cancellationToken = default)
        {
            var response = await _client.DeleteAsync(apiUrl, cancellationToken).ConfigureAwait(false);
            var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // On success the body read above is discarded; the only result is whether an exception
            // is thrown.
            if (IsFailedResponse(response)) throw new Exception(resultContent);
        }

        public async Task<T> SendPutRequestAsync<T, E>(string apiUrl, E apiDto,
            CancellationToken cancellationToken = default)
        {
            var stringContent = new StringContent(
                JsonConvert.SerializeObject(apiDto, _serializerJsonSettings),
                Encoding.UTF8, "application/json");
            var response = await _client.PutAsync(apiUrl, stringContent, cancellationToken).ConfigureAwait(false);
            var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (IsFailedResponse(response)) throw new Exception(resultContent);
            return JsonConvert.DeserializeObject<T>(resultContent);
        }

        private static bool IsFailedResponse(HttpResponseMessage response)
        {
            // A null response counts as not failed, so callers go on to deserialize in that case.
            return response != null && !response.IsSuccessStatusCode;
        }

    }
}
