/*
 * Wraps one HttpClient for JSON calls to a REST server whose base URL comes from the global
 * CapiApiConstant setting. The constructor builds a client without auth headers. SetClient later
 * replaces it with a fresh client that carries Accept and Bearer headers from the global token, so
 * requests sent before SetClient go out unauthenticated. Each Send method serializes any body as
 * camel-case JSON and reads the response text. On a non-success status it throws that text as an
 * Exception; otherwise it deserializes the text into the caller's type.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate
{

	/// <summary>
	/// ApiService is used to request to Garveno Server.
	/// </summary>
	public class ApiService : IApiService
	{
		private readonly ILogger _logger;
		private HttpClient _client;
		/// <summary>
		/// One handler is shared by every client this instance creates. Clients are built with
		/// disposeHandler false, so replacing _client leaves the handler usable.
		/// </summary>
		private readonly HttpClientHandler _handler = new HttpClientHandler();
		/// <summary>
		/// Used only for outgoing request bodies; responses are read with Json.NET defaults.
		/// </summary>
		private readonly JsonSerializerSettings _serializerJsonSettings;

		public ApiService(ILogger<ApiService> logger)
		{
			_logger = logger;

			_serializerJsonSettings = new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			};

			_client = new HttpClient(_handler, false);

			// With no configured URL the client has no BaseAddress, so only absolute apiUrl values
			// work until SetClient succeeds.
			if(!string.IsNullOrEmpty(CapiApiConstant.ApiSettingGlobal?.RestUrl))
			{
				_client.BaseAddress = new Uri(CapiApiConstant.ApiSettingGlobal.RestUrl);
			}
		}

		public void SetClient(string baseUrl = null)
		{
			// The URL is always read from the global setting, replacing whatever was passed; a
			// blank setting leaves the current client untouched.
			baseUrl = CapiApiConstant.ApiSettingGlobal?.RestUrl;
			if (string.IsNullOrWhiteSpace(baseUrl))
			{
				return;
			}

			_client = new HttpClient(_handler, false)
			{
				BaseAddress = new Uri(baseUrl)
			};

			// Throws when no access token is stored, after _client has already been replaced with
			// the new headerless client.
			SetAuthentication(CapiApiConstant.Token?.AccessToken);
		}
		private void SetAuthentication(string accessToken)
		{
			if (string.IsNullOrWhiteSpace(accessToken))
			{
				throw new Exception();
			}
			_client.DefaultRequestHeaders.Remove("Accept");
			_client.DefaultRequestHeaders.Add("Accept", new string[] { "application/json" });
			_client.DefaultRequestHeaders.Remove("Authorization");
			_client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
		}

		public async Task<T> SendGetRequestAsync<T>(string apiUrl, CancellationToken cancellationToken = default)
		{
			var response = await _client.GetAsync(apiUrl, cancellationToken);
			var responseString = await response.Content.ReadAsStringAsync(cancellationToken);

			if (IsFailedResponse(response))
			{
				throw new Exception(responseString);
			}
			return JsonConvert.DeserializeObject<T>(responseString);
		}

		public async Task<T> SendPostRequestAsync<T, E>(string apiUrl, E apiDto, CancellationToken cancellationToken = default)
		{
			var content = new StringContent(JsonConvert.SerializeObject(apiDto, _serializerJsonSettings), Encoding.UTF8, "application/json");

			var response = await _client.PostAsync(apiUrl, content, cancellationToken);
			var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
			if (IsFailedResponse(response))
			{
				throw new Exception(responseString);
			}
			return JsonConvert.DeserializeObject<T>(responseString);
		}

		public async Task SendDeleteRequestAsync(string apiUrl, CancellationToken cancellationToken = default)
		{
			var response = await _client.DeleteAsync(apiUrl, cancellationToken);
			var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
			if (IsFailedResponse(response))
			{
				throw new Exception(responseString);
			}
		}
		public async Task<T> SendPutRequestAsync<T, E>(string apiUrl, E apiDto, CancellationToken cancellationToken = default)
		{
			var content = new StringContent(JsonConvert.SerializeObject(apiDto, _serializerJsonSettings), Encoding.UTF8, "application/json");

			var response = await _client.PutAsync(apiUrl, content, cancellationToken);
			var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
			if (IsFailedResponse(response))
			{
				throw new Exception(responseString);
			}
			return JsonConvert.DeserializeObject<T>(responseString);
		}

		private static bool IsFailedResponse(HttpResponseMessage response)
		{
			return response != null && !response.IsSuccessStatusCode;
		}
	}
}
