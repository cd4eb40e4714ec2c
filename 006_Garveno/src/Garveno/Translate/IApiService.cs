/*
 * Declares generic HTTP helpers in which T is the response type and E the body type; each call can
 * be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate;

public interface IApiService
{
    Task<T> SendPostRequestAsync<T, E>(string apiUrl, E apiDto, CancellationToken cancellationToken = default);
    Task SendDeleteRequestAsync(string apiUrl, CancellationToken cancellationToken = default);
    Task<T> SendPutRequestAsync<T, E>(string apiUrl, E apiDto, CancellationToken cancellationToken = default);
    /// <summary>
    /// SetClient's baseUrl defaults to null when it is left out.
    /// </summary>
    void SetClient(string baseUrl = null);
}
