/*
 * Uploads a byte array to a tus server in two steps. CreateAsync posts the total length and
 * base64-encoded metadata, then returns the upload URL taken from Location. UploadStreamAsync
 * PATCHes consecutive slices, each starting at the offset the server last reported. Every request
 * carries Tus-Resumable and AdditionalHeaders, all calls share one static HttpClient, and a
 * non-2xx status throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FenbeRio.Optimizely.ContentApi.Helper.TusClient
{
    /// <summary>
    /// Resumable upload over the tus protocol (1.0.0): CreateAsync makes the upload and gives its
    /// URL, UploadStreamAsync sends the bytes in chunks of the given size in MB with PATCH.
    /// </summary>
    public class TusClient
    {
        private const string TusVersion = "1.0.0";
        /// <summary>
        /// Static, so every TusClient instance shares one HttpClient; per-instance headers are
        /// added to each request instead of to the client.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public Dictionary<string, string> AdditionalHeaders { get; } = new Dictionary<string, string>();

        public Task<string> CreateAsync(string url, long uploadLength, params (string key, string value)[] metadata)
            => CreateAsync(url, uploadLength, CancellationToken.None, metadata);

        public async Task<string> CreateAsync(string url, long uploadLength, CancellationToken cancellationToken, params (string key, string value)[] metadata)
        {
            using var request = NewRequest(HttpMethod.Post, url);
            request.Headers.Add("Upload-Length", uploadLength.ToString());
            if (metadata.Length > 0)
            {
                // Each pair is the key, a space and the base64 of the value's UTF-8 bytes, and
                // pairs are joined by commas; with no metadata the header is left out.
                request.Headers.Add("Upload-Metadata", string.Join(",", metadata.Select(m => $"{m.key} {Convert.ToBase64String(Encoding.UTF8.GetBytes(m.value))}")));
            }
            using var response = await Send(request, cancellationToken);
            var location = response.Headers.Location ?? throw new HttpRequestException($"{url}: the upload was created without a Location");
            // A relative Location, such as a bare path, is combined with the creation url's scheme
            // and host.
            return location.IsAbsoluteUri ? location.ToString() : new Uri(new Uri(url), location).ToString();
        }

        /// <returns>The ETag of the last chunk, if the server gives one.</returns>
        public async Task<object> UploadStreamAsync(string url, byte[] data, double chunkSize = 5, CancellationToken cancellationToken = default)
        {
            // Converts MB to bytes, e.g. 5 gives 5,242,880. The floor of 1 byte keeps a tiny size
            // from producing zero-length chunks that would never advance.
            var chunk = Math.Max(1, (int)(chunkSize * 1024 * 1024));
            string etag = null;
            long offset = 0;
            // Because this is a do-while loop, an empty array still sends one PATCH of zero bytes.
            do
            {
                // The last chunk is whatever remains: 12 MB sent in 5 MB chunks goes out as 5, 5
                // and 2 MB.
                var length = (int)Math.Min(chunk, data.Length - offset);
                using var request = NewRequest(new HttpMethod("PATCH"), url);
                request.Headers.Add("Upload-Offset", offset.ToString());
                request.Content = new ByteArrayContent(data, (int)offset, length);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/offset+octet-stream");
                using var response = await Send(request, cancellationToken);
                // The server's Upload-Offset takes priority, so a partly accepted chunk resumes
                // where the server stopped; without that header the offset advances by the full
                // chunk.
                offset = response.Headers.TryGetValues("Upload-Offset", out var values) ? long.Parse(values.First()) : offset + length;
                // Keeps the last ETag seen; a response without one leaves the earlier value in
                // place.
                etag = response.Headers.ETag?.Tag ?? etag;
            }
            while (offset < data.Length);
            // Null when no response carried an ETag.
            return etag;
        }

        private HttpRequestMessage NewRequest(HttpMethod method, string url)
        {
            var request = new HttpRequestMessage(method, url);
            request.Headers.Add("Tus-Resumable", TusVersion);
            foreach (var header in AdditionalHeaders)
            {
                // TryAddWithoutValidation accepts values the typed header collection would reject;
                // if a header still cannot be added, its false result is ignored.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return request;
        }

        private static async Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await Client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // Unlike HttpClientHelper, this message carries only the URI and status code, not
                // the response body.
                throw new HttpRequestException($"{request.RequestUri} failed with a status code : {(int)response.StatusCode}");
            }
            return response;
        }
    }
}
