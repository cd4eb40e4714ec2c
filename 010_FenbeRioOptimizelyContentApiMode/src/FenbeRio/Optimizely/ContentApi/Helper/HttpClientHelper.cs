/*
 * Sends requests through one injected HttpClient and turns their bodies into typed objects with
 * Newtonsoft.Json. Every call except the file download goes through Send, which builds the
 * request, checks the status with EnsureSuccess and returns the body as text. Read then
 * deserializes that text, giving default for an empty or whitespace body. Request bodies are
 * serialized to UTF-8 JSON, except in PostRequestFormUrl, which sends form fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FenbeRio.Optimizely.ContentApi.Helper
{
    /// <summary>
    /// JSON requests to the content API on the client's base address; a status other than 2xx
    /// throws an HttpRequestException that names the status code and the response.
    /// </summary>
    public interface IHttpClientHelper
    {
        Task<T> GetSingleItemRequest<T>(string url, CancellationToken cancellationToken);
        Task<T[]> GetMultipleItemsRequest<T>(string url, CancellationToken cancellationToken);
        Task<T> GetFileStreamRequest<T>(string url, CancellationToken cancellationToken) where T : Stream;
        Task<T> PostRequest<T>(string url, object body, CancellationToken cancellationToken);
        Task<T> PostRequestFormUrl<T>(string url, IEnumerable<KeyValuePair<string, string>> form, CancellationToken cancellationToken);
        Task<T> PutRequest<T>(string url, object body, CancellationToken cancellationToken);
        Task<bool> DeleteRequest(string url, CancellationToken cancellationToken);
        Task<T> DeleteRequest<T>(string url, CancellationToken cancellationToken);
    }

    public class HttpClientHelper : IHttpClientHelper
    {
        /// <summary>
        /// Shared by all calls and never disposed by this class, so its lifetime belongs to whoever
        /// passed it in.
        /// </summary>
        private readonly HttpClient _client;

        public HttpClientHelper(HttpClient client)
        {
            _client = client;
        }

        public async Task<T> GetSingleItemRequest<T>(string url, CancellationToken cancellationToken)
            => Read<T>(await Send(HttpMethod.Get, url, null, cancellationToken));

        public async Task<T[]> GetMultipleItemsRequest<T>(string url, CancellationToken cancellationToken)
            => Read<T[]>(await Send(HttpMethod.Get, url, null, cancellationToken));

        public async Task<T> GetFileStreamRequest<T>(string url, CancellationToken cancellationToken) where T : Stream
        {
            // Calls GetAsync directly instead of Send, because this body is read as bytes rather
            // than as text.
            var response = await _client.GetAsync(url, cancellationToken);
            await EnsureSuccess(response, url);
            // The whole response body is buffered in memory before the stream is returned.
            var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken));
            // The cast compiles for any Stream type T, but it succeeds only when T is MemoryStream
            // or one of its base types, such as Stream.
            return (T)(Stream)stream;
        }

        public async Task<T> PostRequest<T>(string url, object body, CancellationToken cancellationToken)
            => Read<T>(await Send(HttpMethod.Post, url, Json(body), cancellationToken));

        public async Task<T> PostRequestFormUrl<T>(string url, IEnumerable<KeyValuePair<string, string>> form, CancellationToken cancellationToken)
            => Read<T>(await Send(HttpMethod.Post, url, new FormUrlEncodedContent(form), cancellationToken));

        public async Task<T> PutRequest<T>(string url, object body, CancellationToken cancellationToken)
            => Read<T>(await Send(HttpMethod.Put, url, Json(body), cancellationToken));

        public async Task<bool> DeleteRequest(string url, CancellationToken cancellationToken)
        {
            await Send(HttpMethod.Delete, url, null, cancellationToken);
            // True means only that Send did not throw; a failure arrives as an exception, never as
            // false.
            return true;
        }

        public async Task<T> DeleteRequest<T>(string url, CancellationToken cancellationToken)
            => Read<T>(await Send(HttpMethod.Delete, url, null, cancellationToken));

        private static HttpContent Json(object body)
            => body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private static T Read<T>(string json)
            => string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json);

        private async Task<string> Send(HttpMethod method, string url, HttpContent content, CancellationToken cancellationToken)
        {
            // Disposing the request also disposes its content.
            using var request = new HttpRequestMessage(method, url) { Content = content };
            using var response = await _client.SendAsync(request, cancellationToken);
            // Checked before the body is read, so an error status throws with the body text in its
            // message.
            await EnsureSuccess(response, url);
            // Read inside the using block, before the response is disposed.
            return await response.Content.ReadAsStringAsync(cancellationToken);
        }

        private static async Task EnsureSuccess(HttpResponseMessage response, string url)
        {
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read without the cancellation token.
                throw new HttpRequestException($"{url} failed with a status code : {(int)response.StatusCode} and response content: {await response.Content.ReadAsStringAsync()}");
            }
        }
    }
}
