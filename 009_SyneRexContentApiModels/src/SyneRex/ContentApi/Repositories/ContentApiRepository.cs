/*
 * Client for a content translation REST API covering jobs, requests, source files, status updates,
 * listeners and providers. Most methods build a relative path under the HttpClient base address,
 * pass the call to IHttpClientHelper and rethrow any failure as an ArgumentException whose message
 * starts with the method name. The shared HttpClient carries state through its default headers.
 * SetCredentialsAsync must run before either token method, because both read the stored settings,
 * and SetAuthentication then installs the bearer header for later calls. Source files are uploaded
 * either by PostSourceFile followed by PostUploadTusClientFile, or in one multipart request by
 * FmsPostSourceFile, each sending a sastoken header on its own client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SyneRex.ContentApi.Helper;
using FenbeRio.Common.Services;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Helper.TusClient;
using RestSharp;
using Newtonsoft.Json;
using System.Linq;

namespace SyneRex.ContentApi.Repositories
{
    public class ContentApiRepository : IContentApiRepository
    {
        internal const string RestUrl = @"https://content-api.connector.example/v1/";

        /// <summary>
        /// One client per repository instance. Its BaseAddress is the root for every relative path,
        /// and the setup and download methods change its DefaultRequestHeaders (Accept,
        /// AuthProvider, Authorization), so each change applies to every later request from this
        /// instance, including requests already running on other threads.
        /// </summary>
        private HttpClient _client;
        private IHttpClientHelper _httpClientHelper;
        /// <summary>
        /// Null when the one-argument constructor is used.
        /// </summary>
        private IGarvenoLogService _garvenoLogService;
        /// <summary>
        /// Set by SetCredentialsAsync. GetAccessToken and GetAccessTokenAuthor2 dereference it, so
        /// calling either of them first throws NullReferenceException, which their catch blocks
        /// turn into an ArgumentException.
        /// </summary>
        private ApiSetting _credentialsInfo;

        public ContentApiRepository(string restUrl)
        {
            _client = new HttpClient { BaseAddress = new Uri(restUrl) };
            _httpClientHelper = new HttpClientHelper(_client);
        }

        public ContentApiRepository(string restUrl, IGarvenoLogService garvenoLogService)
        {
            // Same setup as the one-argument constructor, with the log service stored as well.
            _client = new HttpClient { BaseAddress = new Uri(restUrl) };
            _httpClientHelper = new HttpClientHelper(_client);
            _garvenoLogService = garvenoLogService;
        }

        /// <summary>
        /// Despite its name, this runs synchronously. It checks that both URLs, the client ID and
        /// the client secret are non-blank, stores the settings and resets the Accept and
        /// AuthProvider headers. AuthProvider and Grant_Type are not checked. Each failure,
        /// including the two validation errors, is rethrown with a second prefix, so a message
        /// reads "SetCredentialsAsync: SetCredentialsAsync: Invalid credentials".
        /// </summary>
        public void SetCredentialsAsync(ApiSetting credentialsInfo)
        {
            try
            {
                if (credentialsInfo == null || string.IsNullOrWhiteSpace(credentialsInfo.OAuthRestUrl) || string.IsNullOrWhiteSpace(credentialsInfo.RestUrl))
                {
                    throw new ArgumentException("SetCredentialsAsync: OAuth and API urls can not be null or empty");
                }

                if (string.IsNullOrWhiteSpace(credentialsInfo.Client_Id) || string.IsNullOrWhiteSpace(credentialsInfo.Client_Secret))
                {
                    throw new ArgumentException("SetCredentialsAsync: Invalid credentials");
                }

                _credentialsInfo = credentialsInfo;

                // Each header is removed before it is added, because DefaultRequestHeaders.Add
                // appends a value rather than replacing it; a second call would otherwise send
                // both values.
                _client.DefaultRequestHeaders.Remove("AuthProvider");
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new[] { "application/json" });
                _client.DefaultRequestHeaders.Add("AuthProvider", credentialsInfo.AuthProvider);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("SetCredentialsAsync: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces any earlier Authorization header with "Bearer &lt;token&gt;" for all later
        /// requests on this instance. A blank token throws before any header is changed.
        /// </summary>
        public void SetAuthentication(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException();
            }

            _client.DefaultRequestHeaders.Remove("Accept");
            _client.DefaultRequestHeaders.Add("Accept", new[] { "application/json" });
            _client.DefaultRequestHeaders.Remove("Authorization");
            _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
        }

        /// <summary>
        /// Posts to oauth2/token with a single entry, "authprovider" (ToLower gives the lowercase
        /// key), set to the stored AuthProvider. The path resolves against the client's base
        /// address, not against OAuthRestUrl. The returned token is not installed; pass it to
        /// SetAuthentication.
        /// </summary>
        public async Task<Token> GetAccessToken()
        {
            try
            {
                var queryParams = new Dictionary<string, string>
                {
                    { "AuthProvider".ToLower() , _credentialsInfo.AuthProvider}
                };

                return await _httpClientHelper.PostRequest<Token>("oauth2/token", queryParams)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetAccessToken: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends grant_type, client_id and client_secret as form-URL-encoded pairs to the relative
        /// path "token", with each key lowercased by ToLower. Like GetAccessToken, it resolves
        /// against the constructor's base address and leaves installing the token to
        /// SetAuthentication.
        /// </summary>
        public async Task<Token> GetAccessTokenAuthor2()
        {
            try
            {
                var queryParams = new List<KeyValuePair<string, string>>()
                {
                    { new KeyValuePair<string,string>("Grant_Type".ToLower() , _credentialsInfo.Grant_Type) },
                    { new KeyValuePair<string,string>("Client_Id".ToLower() , _credentialsInfo.Client_Id) },
                    { new KeyValuePair<string,string>("Client_Secret".ToLower() , _credentialsInfo.Client_Secret) },
                };
                return await _httpClientHelper.PostRequestFormUrl<Token>("token", queryParams)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetAccessTokenAuthor2: " + ex.Message);
            }
        }

        /// <summary>
        /// The content specified as a JSON object. It defines the details of job, do not contains translated contents
        /// </summary>
        public async Task<TranslationJob> PostTransactionJob(CreateJob createJob)
        {
            try
            {
                return await _httpClientHelper.PostRequest<TranslationJob>("jobs", createJob)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PostTransactionJob: " + ex.Message);
            }
        }

        /// <summary>
        /// The PUT body holds only the provider ID. jobId goes into the path without escaping, so
        /// it must already be safe to use as a URL segment.
        /// </summary>
        public async Task<TranslationJob> SubmitTransactionJob(string jobId, string providerId)
        {
            try
            {
                var bodyContent = new Provider
                {
                    ProviderId = providerId,
                };

                return await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/submit", bodyContent)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("SubmitTransactionJob: " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the job complete with a PUT that passes null as its body, and returns the job as
        /// the server then reports it.
        /// </summary>
        public async Task<TranslationJob> SubmitCompleteTransactionJob(string jobId)
        {
            try
            {
                return await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/complete", null)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("SubmitCompleteTransactionJob: " + ex.Message);
            }
        }

        public async Task<TranslationJob> GetTransactionJob(string jobId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<TranslationJob>($"jobs/{jobId}")
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetTransactionJob {jobId}: " + ex.Message);
            }
        }

        public async Task<TranslationJob[]> GetTransactionJobs()
        {
            try
            {
                // ConfigureAwait(true) here, in GetRequests and in the three provider calls
                // resumes on the captured context; the other methods pass false.
                return await _httpClientHelper.GetMultipleItemsRequest<TranslationJob>($"jobs")
                        .ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetTransactionJobs: " + ex.Message);
            }
        }

        /// <summary>
        /// CancellationToken.None means the caller cannot cancel this call. The bool is passed
        /// through unchanged from the helper's DeleteRequest.
        /// </summary>
        public async Task<bool> DeleteTransactionJob(string jobId)
        {
            try
            {
                return await _httpClientHelper.DeleteRequest($"jobs/{jobId}", CancellationToken.None)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"DeleteTransactionJob {jobId}: " + ex.Message);
            }
        }

        public async Task<SourceContentKeyValue> PostSourceContent(string accessToken, string jobId, CreateSourceContent sourceContent)
        {
            try
            {
                return await _httpClientHelper.PostRequest<SourceContentKeyValue>($"jobs/{jobId}/sourcecontent", sourceContent)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PostSourceContent: " + ex.Message);
            }
        }

        public async Task<TranslationJob> PutJobArchive(string jobId)
        {
            try
            {
                return await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/archive", null)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                // The 404 case is found by a plain substring test on the exception message, since
                // the status code is not available here. A match gets the "not found on the
                // provider" message; any other failure gets the generic prefix.
                if (ex.Message.Contains("404"))
                {
                    throw new ArgumentException($"The job {jobId} has been archive on Garveno connector side, but it isn't archived on the translation provider due to the jobId not found!");
                }
                else
                {
                    throw new ArgumentException($"PutJobArchive jobId {jobId}: " + ex.Message);
                }
            }
        }

        public async Task<TranslationJob> PutJobUnArchive(string jobId)
        {
            try
            {
                return await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/unarchive", null)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                // Uses the same "404" message test as PutJobArchive, with un-archive wording.
                if (ex.Message.Contains("404"))
                {
                    throw new ArgumentException($"The job {jobId} has been un-archive on Garveno connector side, but it isn't un-archived on the translation provider due to the jobId not found!");
                }
                else
                {
                    throw new ArgumentException($"PutJobUnArchive jobId {jobId}: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads all requests of a job as one TranslationRequest object rather than as an array.
        /// </summary>
        public async Task<TranslationRequest> GetRequests(string jobId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<TranslationRequest>($"jobs/{jobId}/requests")
                        .ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetRequests of jobId {jobId}: " + ex.Message);
            }
        }

        public async Task<Request> GetRequest(string jobId, string requestId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<Request>($"jobs/{jobId}/requests/{requestId}")
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetRequest jobId/requestId {jobId}/{requestId}: " + ex.Message);
            }
        }

        public async Task<TranslationRequest> PostRequestAdd(string jobId, CreateRequestKeyValue requestContent)
        {
            try
            {
                return await _httpClientHelper.PostRequest<TranslationRequest>($"jobs/{jobId}/requests/add", requestContent)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAdd jobId {jobId}: " + ex.Message);
            }
        }

        /// <summary>
        /// Posts to the same requests/add endpoint as PostRequestAdd, with a body type that carries
        /// both files and key-value content. Its error prefix also reads "PostRequestAdd".
        /// </summary>
        public async Task<TranslationRequest> PostRequestAdds(string jobId, CreateRequestFileAndKeyValue requestContent)
        {
            try
            {
                return await _httpClientHelper.PostRequest<TranslationRequest>($"jobs/{jobId}/requests/add", requestContent)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAdd jobId {jobId}: " + ex.Message);
            }
        }

        /// <summary>
        /// Posts a file-based request to requests/addfile. The error text names the request name
        /// and FMS file ID taken from the body.
        /// </summary>
        public async Task<TranslationRequest> PostRequestAddFile(string jobId, CreateRequestFile requestAddFile)
        {
            try
            {
                return await _httpClientHelper.PostRequest<TranslationRequest>($"jobs/{jobId}/requests/addfile", requestAddFile)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAddFile jobId/requestId/fmsFileId {jobId}/{requestAddFile.RequestName}/{requestAddFile.FmsFileId}: " + ex.Message);
            }
        }

        /// <summary>
        /// Approves the listed requests in one PUT and returns the server's TranslationRequest.
        /// </summary>
        public async Task<TranslationRequest> PutApproveTranslatedAssets(string jobId, ArrayOfRequestIds requestIds)
        {
            try
            {
                return await _httpClientHelper.PutRequest<TranslationRequest>($"jobs/{jobId}/requests/approve", requestIds)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PutApproveTranslatedAssets: " + ex.Message);
            }
        }

        /// <summary>
        /// Rejects the listed requests with an optional note and returns the affected requests as
        /// an array.
        /// </summary>
        public async Task<Request[]> PutRejectTranslatedAssets(string jobId, ArrayOfRequestIdsNote rejectRequests)
        {
            try
            {
                return await _httpClientHelper.PutRequest<Request[]>($"jobs/{jobId}/requests/reject", rejectRequests)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutRejectTranslatedAssets jobId {jobId}: " + ex.Message);
            }
        }

        /// <summary>
        /// This POST should be the first POST request to create the fileName, after that will use PostUploadTusClientFile to upload the source fileStream
        /// </summary>
        public async Task<SourceFile> PostSourceFile(SourceFile sourceFileInfo)
        {
            // retries = 3 allows up to four attempts (i = 0 to 3), with a one-second wait after
            // each failed attempt except the last. Earlier failures are swallowed and only the
            // last one is rethrown. For example, three timeouts followed by a success return the
            // file after about three seconds of waiting.
            var retries = 3;

            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    // The file name is escaped for the query string, so "a b.xml" becomes
                    // "a%20b.xml". JobId goes into the path unescaped.
                    var sourceFile = await _httpClientHelper.PostRequest<SourceFile>($"jobs/{sourceFileInfo.JobId}/sourcefiles?fileName={Uri.EscapeDataString(sourceFileInfo.Filename)}")
                        .ConfigureAwait(continueOnCapturedContext: false);

                    // A null response is thrown inside the try, so the general catch below retries
                    // it like any other failure.
                    if (sourceFile == null)
                    {
                        throw new ArgumentException("PostSourceFile can not post Initiates uploading filename " + sourceFileInfo.Filename + ", jobId " + sourceFileInfo.JobId);
                    }
                    // Copies the requested file name onto the returned object, overwriting
                    // whatever the server sent for it.
                    sourceFile.Filename = sourceFileInfo.Filename;

                    return sourceFile;
                }
                catch (TaskCanceledException ex)
                {
                    if (i == retries)
                    {
                        throw new ArgumentException("PostSourceFile Cancel exception --> file name: " + sourceFileInfo.Filename + ", jobId/requestId " + sourceFileInfo.JobId + ": " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    if (i == retries)
                    {
                        throw new ArgumentException("PostSourceFile --> file name: " + sourceFileInfo.Filename + ", jobId/requestId " + sourceFileInfo.JobId + ": " + ex.Message);
                    }
                }

                await Task.Delay(1000);//Wait 1s and then retry if error
            }

            // The final loop pass always either returns or throws, so execution never arrives
            // here; the method still has to end with a return.
            return null;
        }

        /// <summary>
        /// Creates the upload resource once at FmsUploadUrl, giving the byte length and the
        /// metadata, then uploads the bytes to the returned URL. Only TaskCanceledException is
        /// retried, up to retries + 1 attempts with no delay. Other exceptions, and any failure in
        /// CreateAsync, propagate without being wrapped. A negative retries value skips the loop
        /// and returns null.
        /// </summary>
        public async Task<object> PostUploadTusClientFile(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3)
        {
            var tusClient = new TusClient();
            // The SAS token goes on this TUS client's headers only, not on the shared _client.
            tusClient.AdditionalHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);

            // contentType is always text/xml, whatever the file holds. chunkSize is sent as the
            // string "5242880" (5 × 1024 × 1024).
            var metadata = new[]
            {
                ("name", sourceFileInfo.Filename),
                ("contentType", "text/xml"),
                ("chunkSize", string.Format("{0}", 5 * 1024 * 1024))
            };

            var fileUrl = await tusClient.CreateAsync(sourceFileInfo.FmsUploadUrl, sourceFile.Length, metadata);

            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    // Each retry uploads again to the same fileUrl; the upload resource is not
                    // created again.
                    return await tusClient.UploadStreamAsync(fileUrl, sourceFile, chunkSize: 5);
                }
                catch (TaskCanceledException ex)
                {
                    if (i == retries)//Only throw the exception on last retry
                    {
                        throw new ArgumentException("PostUploadTusClientFile jobId/fmsFileId " + sourceFileInfo.JobId + "/" + sourceFileInfo.FileId + ": " + ex.Message + " - Request Timeout");
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uploads the source file as multipart form data in a single request
        /// </summary>
        public async Task<object> FmsPostSourceFile(SourceFile sourceFileInfo, byte[] sourceFile)
        {
            try
            {
                // Stays null unless the success branch below deserializes the response into it.
                object result = null;

                #region Option 1 - HttpClient

                HttpResponseMessage response;
                // A default CancellationToken can never be cancelled, so it behaves like
                // CancellationToken.None.
                var cancellationToken = new CancellationToken();
                // This HttpClient is separate from _client, so none of _client's Accept,
                // AuthProvider or Authorization headers go with the upload; only sastoken is sent.
                // The form content and this client are disposed when the using block ends, after
                // the response has been received.
                using (var content = new MultipartFormDataContent())
                using (var uploadClient = new HttpClient())
                {
                    // A null FmsPostMultipartUrl becomes an empty string, which new Uri rejects;
                    // the catch below rethrows that as an ArgumentException.
                    var fmsPostMultipartUrl = new Uri(sourceFileInfo.FmsPostMultipartUrl ?? "");
                    ByteArrayContent fileContent = new ByteArrayContent(sourceFile);
                    fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

                    // The form field is named "file" and carries only the last segment of
                    // Filename, so "in/a.xml" is sent as "a.xml".
                    content.Add(fileContent, "file", Path.GetFileName(sourceFileInfo.Filename));
                    uploadClient.DefaultRequestHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);
                    response = await uploadClient.PostAsync(fmsPostMultipartUrl, content, cancellationToken)
                                                                .ConfigureAwait(continueOnCapturedContext: false);
                }
                if (response.IsSuccessStatusCode)
                {
                    // The body is deserialized as a SourceFile and returned boxed as object.
                    // Awaiting the continuation ensures result is set before the method returns.
                    await response.Content.ReadAsStringAsync().ContinueWith(x =>
                    {
                        result = JsonConvert.DeserializeObject<SourceFile>(x.Result);

                    }, cancellationToken);
                }
                else
                {
                    // On a non-success status, the response body text and the status code go into
                    // the exception message before the catch wraps it.
                    var message = await response.Content.ReadAsStringAsync();
                    response.Content?.Dispose();

                    throw new HttpRequestException($"{sourceFileInfo.FmsUploadUrl} failed with a status code : {response.StatusCode} and response content: {message}");
                }

                return result;

                #endregion

            }
            catch (Exception ex)
            {
                throw new ArgumentException($"FmsPostSourceFile jobId/requestId {sourceFileInfo.JobId}: " + ex.Message);
            }
        }

        /// <summary>
        /// Switches the shared Accept header to application/octet-stream for the download, and the
        /// finally block restores application/json even when the call fails. Any request sent on
        /// this instance in the meantime also carries the octet-stream header.
        /// </summary>
        public async Task<Stream> GetSourceFile(string jobId, string fileId)
        {
            try
            {
                //Remove default accept header 
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new[] { "application/octet-stream" });

                return await _httpClientHelper.GetFileStreamRequest<Stream>($"jobs/{jobId}/sourcefiles/{fileId}/retrieve")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetSourceFile " + jobId + ": " + ex.Message);
            }
            finally
            {
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new[] { "application/json" });
            }
        }

        /// <summary>
        /// Switches Accept to application/octet-stream as GetSourceFile does, but has no finally
        /// block. The header therefore stays octet-stream for every later request until
        /// SetCredentialsAsync, SetAuthentication or GetSourceFile sets it back to JSON.
        /// </summary>
        public async Task<Stream> GetTranslatedFile(string jobId, string requestId)
        {
            try
            {
                //Remove default accept header 
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new[] { "application/octet-stream" });

                return await _httpClientHelper.GetFileStreamRequest<Stream>($"jobs/{jobId}/requests/{requestId}/retrievefile")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetTranslatedFile " + jobId + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Returns one job's status updates as an array, while GetJobsStatusUpdates reads all jobs'
        /// updates as a single wrapper object.
        /// </summary>
        public async Task<StatusUpdate[]> GetJobStatusUpdates(string jobId)
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<StatusUpdate>($"jobs/{jobId}/statusupdates")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetJobStatusUpdates " + jobId + ": " + ex.Message);
            }
        }

        public async Task<TranslationStatusUpdate> GetJobsStatusUpdates()
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<TranslationStatusUpdate>($"statusupdates")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetJobsStatusUpdates: " + ex.Message);
            }
        }

        /// <summary>
        /// Acknowledges one status update by ID with a PUT that has a null body, and returns the
        /// acknowledged update.
        /// </summary>
        public async Task<StatusUpdate> PutStatusupdatesAcknowledge(string updateId)
        {
            try
            {
                return await _httpClientHelper.PutRequest<StatusUpdate>($"statusupdates/{updateId}/acknowledge", null)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PutStatusupdatesAcknowledge: " + ex.Message);
            }
        }

        public async Task<Listener[]> GetListeners()
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<Listener>($"statusupdates/listeners")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetListeners: " + ex.Message);
            }
        }

        public async Task<Listener> PostAddListenerForJobsOrRequest(Listener listenerRequest)
        {
            try
            {
                return await _httpClientHelper.PostRequest<Listener>($"statusupdates/listeners", listenerRequest)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PostAddListenerForJobsOrRequest: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the generic DeleteRequest and deserializes the response as a Listener, unlike
        /// DeleteTransactionJob, which gets a bool.
        /// </summary>
        public async Task<Listener> DeleteListener(string listenerId)
        {
            try
            {
                return await _httpClientHelper.DeleteRequest<Listener>($"statusupdates/listeners/{listenerId}", CancellationToken.None)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"DeleteListener {listenerId}: " + ex.Message);
            }
        }

        public async Task<Listener> GetListener(string listenerId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<Listener>($"statusupdates/listeners/{listenerId}")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetListeners: " + ex.Message);
            }
        }


        /// <summary>
        /// The listener's own ListenerId selects the path, and the whole object is sent as the
        /// body.
        /// </summary>
        public async Task<Listener> PutListener(Listener listener)
        {
            try
            {
                return await _httpClientHelper.PutRequest<Listener>($"statusupdates/listeners/{listener.ListenerId}", listener)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutListener {listener.ListenerId}: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the translated key-value content of one request as an array.
        /// </summary>
        public async Task<TranslationContent[]> GetTranslationContent(string jobId, string requestId)
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<TranslationContent>($"jobs/{jobId}/requests/{requestId}/retrieve")
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetTranslationContent jobId/requestId {jobId}/{requestId}: " + ex.Message);
            }
        }

        /// <summary>
        /// The response is deserialized as object and thrown away; the caller learns only whether
        /// the call succeeded or threw.
        /// </summary>
        public async Task PutTranslationMemory(string jobId, CreateRequestUpdateTM createRequestUpdateTM)
        {
            try
            {
                await _httpClientHelper.PutRequest<object>($"jobs/{jobId}/tm/updatefile", createRequestUpdateTM)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutTranslationMemory jobId {jobId}: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the same providers endpoint as GetTranslationProviders, but expects the response
        /// to be an array of Provider, while that method expects one TranslationProvider object.
        /// </summary>
        public async Task<Provider[]> GetProviders()
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<Provider>($"providers")
                    .ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetProviders: " + ex.Message);
            }
        }

        public async Task<TranslationProvider> GetTranslationProviders()
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<TranslationProvider>($"providers")
                    .ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetProviders: " + ex.Message);
            }
        }

        public async Task<Provider> GetProvider(string providerId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<Provider>($"providers/{providerId}")
                    .ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetProvider: " + ex.Message);
            }
        }

        /// <summary>
        /// Attaches a support asset to the job by POST and returns the created asset. Its error
        /// prefix reads "PostRequestAdd".
        /// </summary>
        public async Task<SupportAsset> AddSupportAssetToJob(string jobId, CreateSupportAsset createSupportAsset)
        {
            try
            {
                return await _httpClientHelper.PostRequest<SupportAsset>($"jobs/{jobId}/supportassets", createSupportAsset)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAdd jobId {jobId}: " + ex.Message);
            }
        }
    }
}
