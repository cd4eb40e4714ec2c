using FenbeRio.Optimizely.ContentApi.Helper;
using FenbeRio.Optimizely.ContentApi.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace FenbeRio.Optimizely.ContentApi.Repositories
{
    public class ContentApiRepository : IContentApiRepository
    {
        internal const string RestUrl = "https://content-api.provider.example/v1/";
        private HttpClient _client;
        private IHttpClientHelper _httpClientHelper;

        /// <summary>
        /// Api Setting
        /// </summary>
        private ApiSetting _credentialsInfo;

        public ContentApiRepository(string restUrl)
        {
            _client = new HttpClient { BaseAddress = new Uri(restUrl) };
            _httpClientHelper = new HttpClientHelper(_client);
        }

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
                _client.DefaultRequestHeaders.Remove("AuthProvider");
                _client.DefaultRequestHeaders.Add("Accept", new string[] { "application/json" });
                _client.DefaultRequestHeaders.Add("AuthProvider", credentialsInfo.AuthProvider);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("SetCredentialsAsync: " + ex.Message);
            }
        }
        /// <summary>
        /// Sets autentication with accesstoken for each request
        /// </summary>
        /// <param name="accessToken"></param>
        public void SetAuthentication(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException();
            }
            _client.DefaultRequestHeaders.Remove("Accept");
            _client.DefaultRequestHeaders.Add("Accept", new string[] { "application/json" });
            _client.DefaultRequestHeaders.Remove("Authorization");
            _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
        }
        /// <summary>
        /// Get AccessToken
        /// </summary>
        /// <returns></returns>
        public async Task<Token> GetAccessToken()
        {
            try
            {
                IDictionary<string, string> request = new Dictionary<string, string>
                {
                    { nameof(_credentialsInfo.AuthProvider).ToLower(), _credentialsInfo.AuthProvider }
                 };
                return await _httpClientHelper.PostRequest<Token>("oauth2/token", request, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetAccessToken: " + ex.Message);
            }
        }


        public async Task<Token> GetAccessTokenAuthor2()
        {
            try
            {
                List<KeyValuePair<string, string>> request = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>(nameof(_credentialsInfo.Grant_Type).ToLower(), _credentialsInfo.Grant_Type),
                    new KeyValuePair<string, string>(nameof(_credentialsInfo.Client_Id).ToLower(), _credentialsInfo.Client_Id),
                    new KeyValuePair<string, string>(nameof(_credentialsInfo.Client_Secret).ToLower(), _credentialsInfo.Client_Secret)
                 };
                var tokenAuthorizeResult = await _httpClientHelper.PostRequestFormUrl<Token>("token", request, CancellationToken.None).ConfigureAwait(false);
                return tokenAuthorizeResult;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetAccessTokenAuthor2: " + ex.Message);
            }
        }

        /// <summary>
        /// Create a job in the Garveno system with a single, multiple file upload. 
        /// A job is a unit of translation in the Garveno system. 
        /// It may have one or more requests within the job. 
        /// Each request represents a single file, a target language, and the translation process that will be applied to the request. 
        /// For each translation provider, there are a set of Custom attributes that can be set on the job to specify job level instructions.
        /// </summary>
        /// <param name="createJob"></param>
        /// <returns></returns>
        public async Task<TranslationJob> PostTransactionJob(CreateJob createJob)
        {
            try
            {
                var response = await _httpClientHelper.PostRequest<TranslationJob>("jobs", createJob, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PostTransactionJob: " + ex.Message);
            }
        }
        /// <summary>
        /// After creating a job, the job should be explicitly submitted to start the translation process for all the requests added to it. 
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="providerId"></param>
        /// <returns></returns>
        public async Task<TranslationJob> SubmitTransactionJob(string jobId, string providerId)
        {
            try
            {
                var provider = new Provider { ProviderId = providerId };
                var response = await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/submit", provider, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("SubmitTransactionJob: " + ex.Message);
            }
        }
        /// <summary>
        /// After receiving a status update with the status of Completed Ready for Delivery, 
        /// the requester needs to send a complete call that updates the Garveno system to Approved Done.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<TranslationJob> SubmitCompleteTransactionJob(string jobId)
        {
            try
            {
                var response = await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/complete", null, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("SubmitCompleteTransactionJob: " + ex.Message);
            }
        }
        /// <summary>
        /// Retrieves the status of a job. 
        /// If the translations have been processed, downloadable files will also be included in the response.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<TranslationJob> GetTransactionJob(string jobId)
        {
            try
            {
                var response = await _httpClientHelper.GetSingleItemRequest<TranslationJob>($"jobs/{jobId}", CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetTransactionJob {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Retrieves the status of user's jobs. 
        /// </summary>
        /// <returns></returns>
        public async Task<TranslationJob[]> GetTransactionJobs()
        {
            try
            {
                var response = await _httpClientHelper.GetMultipleItemsRequest<TranslationJob>("jobs", CancellationToken.None).ConfigureAwait(true);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetTransactionJobs: " + ex.Message);
            }
        }
        /// <summary>
        /// Deletes the job. Job must not have been submitted. Job status must be new.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns>bool to know if the request successed </returns>
        public async Task<bool> DeleteTransactionJob(string jobId)
        {
            try
            {
                return await _httpClientHelper.DeleteRequest($"jobs/{jobId}", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"DeleteTransactionJob {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// One of the ways of providing data to be translated is to pass it as a key-value pair 
        /// (committing XLIFF to be in sync with Garveno Connect public Rest API and XLIFF sample on Garveno Connect) memory buffer. 
        /// Up to 500 key-value pairs can be recorded in a single request. 
        /// Any values received in srclang will be parsed for the use of Garveno connect SOYW tokens and autoTagged. 
        /// This method is useful for committing data to be translated from a memory buffer. 
        /// A timeout of 5 minutes and a concurrency limit of 10 for each customer should be observed. 
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="jobId"></param>
        /// <param name="sourceContent"></param>
        /// <returns></returns>
        public async Task<SourceContentKeyValue> PostSourceContent(string accessToken, string jobId, CreateSourceContent sourceContent)
        {
            try
            {
                var response = await _httpClientHelper.PostRequest<SourceContentKeyValue>($"jobs/{jobId}/sourcecontent", sourceContent, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("PostSourceContent: " + ex.Message);
            }
        }
        /// <summary>
        /// Archives the job. The job status becomes 'archived'. Job status must be 'delivered' and user must not be requester.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<TranslationJob> PutJobArchive(string jobId)
        {
            try
            {
                var response = await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/archive", null, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("404"))
                {
                    throw new ArgumentException($"The job {jobId} has been archive on Fenberio side, but it isn't archived on the translation provider due to the jobId not found!");
                }
                throw new ArgumentException($"PutJobArchive jobId {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Unarchives the job. The job status goes back from 'archived' to the status it was before being archived.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<TranslationJob> PutJobUnArchive(string jobId)
        {
            try
            {
                var response = await _httpClientHelper.PutRequest<TranslationJob>($"jobs/{jobId}/unarchive", null, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("404"))
                {
                    throw new ArgumentException($"The job {jobId} has been un-archive on Fenberio side, but it isn't un-archived on" +
                        $" the translation provider due to the jobId not found!");
                }
                throw new ArgumentException($"PutJobUnArchive jobId {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Retrieves the status of all requests within a job. 
        /// If the translations have been processed, downloadable files will also be included in the responses.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<TranslationRequest> GetRequests(string jobId)
        {
            try
            {
                var response = await _httpClientHelper.GetSingleItemRequest<TranslationRequest>($"jobs/{jobId}/requests", CancellationToken.None).ConfigureAwait(true);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetRequests of jobId {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Retrieves the status of a single request within a job. 
        /// If the translation has been processed, downloadable files will also be returned in the response.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        public async Task<Request> GetRequest(string jobId, string requestId)
        {
            try
            {
                var response = await _httpClientHelper.GetSingleItemRequest<Request>($"jobs/{jobId}/requests/{requestId}", CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetRequest jobId/requestId {jobId}/{requestId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Creates a request, given a list of files or textual content. 
        /// Files must already be uploaded to the Garveno system. 
        /// The list also indicates the target languages. 
        ///For each request, multiple target languages and multiple providerIds can be included. 
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="requestContent"></param>
        /// <returns></returns>
        public async Task<TranslationRequest> PostRequestAdd(string jobId, CreateRequestKeyValue requestContent)
        {
            try
            {
                var response = await _httpClientHelper.PostRequest<TranslationRequest>($"jobs/{jobId}/requests/add", requestContent, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAdd jobId {jobId}: " + ex.Message);
            }
        }
        public async Task<TranslationRequest> PostRequestAdds(string jobId, CreateRequestFileAndKeyValue requestContent)
        {
            try
            {
                var response = await _httpClientHelper.PostRequest<TranslationRequest>($"jobs/{jobId}/requests/add", requestContent, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAdd jobId {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// One of the ways of providing data to be translated is to pass a file reference. 
        /// The file must already exist, otherwise new requests must be used. 
        /// This API can only add requests to an existing job. 
        /// A timeout of 5 minutes and a concurrency limit of 10 for each customer should be observed. 
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="requestAddFile"></param>
        /// <returns></returns>
        public async Task<TranslationRequest> PostRequestAddFile(string jobId, CreateRequestFile requestAddFile)
        {
            try
            {
                var response = await _httpClientHelper.PostRequest<TranslationRequest>($"jobs/{jobId}/requests/addfile", requestAddFile, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAddFile jobId/requestId/fmsFileId {jobId}/{requestAddFile.RequestName}/{requestAddFile.FmsFileId}: " + ex.Message);
            }
        }
        /// <summary>
        /// This API is for sign-off users. 
        /// If a request has autoApprove false, a manual step is required in the workflow to approve the translated assets before the translated files are delivered. 
        /// This method performs that step.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="requestIds"></param>
        /// <returns></returns>
        public async Task<TranslationRequest> PutApproveTranslatedAssets(string jobId, ArrayOfRequestIds requestIds)
        {
            try
            {
                var response = await _httpClientHelper.PutRequest<TranslationRequest>($"jobs/{jobId}/requests/approve", requestIds, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutApproveTranslatedAssets: " + ex.Message);
            }
        }
        /// <summary>
        /// This API is for sign-off users. 
        /// If a request has autoApprove false, a manual step is required in the workflow to reject the translated assets before the translated files are delivered. 
        /// This method performs that step.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="rejectRequests"></param>
        /// <returns></returns>
        public async Task<Request[]> PutRejectTranslatedAssets(string jobId, ArrayOfRequestIdsNote rejectRequests)
        {
            try
            {
                var response = await _httpClientHelper.PutRequest<Request[]>($"jobs/{jobId}/requests/reject", rejectRequests, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutRejectTranslatedAssets jobId {jobId}: " + ex.Message);
            }
        }
        #region BETA File Uploads
        /// <summary>
        /// Get the destination uri from Api Upload Source File
        /// </summary>
        /// <param name="sourceFileInfo"></param>
        /// <returns>
        /// Response contents:
        /// isDirect : Boolean               
        ///    true if file was pushed to Garveno file storage
        /// fileId : String                
        ///    The Garveno system fms file identifier
        /// fileLocation : String        
        ///    If              isDirect == true, file location is on Garveno storage account as fileId.
        ///    If              isDirect == false(presumed value), this URL is the DNS of an FMS instance 
        ///    with which an upload conversation should continue as a contiuation of this POST
        /// storageType : String           
        ///    Some future expansion ability : Azure, S3, GCP... only Azure is current
        /// sastoken : String              
        ///    If isDirect == false, the token returned can be used as Azure SAS token for POST of the contents of the file.   
        ///    If implementing a different storage mechanism, this mechanism could be replaced with a more generic mechanism 
        /// sasexpireson: DateTime       
        ///    If isDirect == false, the token returned can be used as Azure SAS token for POST of the contents of the file.           
        /// sastokenavaliableon: DateTime
        ///    If isDirect == false, the token returned can be used as Azure SAS token for POST of the contents of the file.           
        /// </returns>
        public async Task<SourceFile> PostSourceFile(SourceFile sourceFileInfo)
        {
            var retries = 3;
            int i = 0;
            do
            {
                try
                {
                    var resPost = await _httpClientHelper.PostRequest<SourceFile>($"jobs/{sourceFileInfo.JobId}/sourcefiles?fileName={Uri.EscapeDataString(sourceFileInfo.Filename ?? "")}", null, CancellationToken.None).ConfigureAwait(false);
                    if (resPost == null)
                    {
                        throw new ArgumentException($"PostSourceFile can not post Initiates uploading filename " +
                            $"{sourceFileInfo.Filename}, jobId {sourceFileInfo.JobId}");
                    }
                    else
                    {
                        resPost.Filename = sourceFileInfo.Filename;
                        return resPost;
                    }
                }
                catch (TaskCanceledException tce)
                {
                    if (i == retries) throw new ArgumentException($"PostSourceFile Cancel exception --> file name: {sourceFileInfo.Filename}, " +
                            $"jobId/requestId {sourceFileInfo.JobId}: " + tce.Message);
                    //Try again to make request
                }
                catch (Exception ex)
                {
                    if (i == retries) throw new ArgumentException($"PostSourceFile --> file name: {sourceFileInfo.Filename}, " +
                            $"jobId/requestId {sourceFileInfo.JobId}: " + ex.Message);
                    //Try again to make request
                }
                await Task.Delay(1000);
            }
            while (i++ < retries);
            return null;
        }
        /// <summary>
        /// 2. Browser or Client App upload through a URL passed from Garveno service, 
        /// using resumable upload or large file uploads should be the recommended approach. 
        /// We used Tus client .net library for uploading large files.
        /// </summary>
        /// <param name="sourceFileInfo"></param>
        /// <param name="sourceFile"></param>
        /// <param name="retries"></param>
        /// <returns>ETag</returns>
        /// <exception cref="ArgumentException"></exception>
        public async Task<object> PostUploadTusClientFile(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3)
        {
            var tusClient = new Helper.TusClient.TusClient();
            tusClient.AdditionalHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);
            var md = new (string, string)[]{
                    ("name", sourceFileInfo.Filename),
                    ("contentType", "text/xml"),
                    ("chunkSize", $"{5242880}")
                    };
            string fileUrl = await tusClient.CreateAsync(sourceFileInfo.FmsUploadUrl, sourceFile.Length, md);

            int i = 0;
            do
            {
                try
                {
                    //Resumable file uploads
                    return await tusClient.UploadStreamAsync(fileUrl, sourceFile, 5);
                }
                catch (TaskCanceledException ex)
                {
                    if (i == retries)
                        throw new ArgumentException($"PostUploadTusClientFile jobId/fmsFileId {sourceFileInfo.JobId}/{sourceFileInfo.FileId}: " + ex.Message + " - Request Timeout");
                }
            }
            while (i++ < retries);
            return null;
        }
        /// <summary>
        /// 1.Service to Service movement of files, where a hop to the browser is not really possible or required. 
        /// Garveno supports a multipart browser POST style of file upload to a URL passed by our service calls (URL the POST is to uploadUrl)
        /// </summary>
        /// <param name="sourceFileInfo"></param>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        public async Task<object> FmsPostSourceFile(SourceFile sourceFileInfo, byte[] sourceFile)
        {
            try
            {
                object result = null;
                using var multiContent = new MultipartFormDataContent();
                var uri = new Uri(sourceFileInfo.FmsPostMultipartUrl ?? "");
                var content = new ByteArrayContent(sourceFile);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                multiContent.Add(content, "file", Path.GetFileName(sourceFileInfo.Filename));
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);
                var response = await client.PostAsync(uri, multiContent).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync().ContinueWith(x =>
                    {
                        result = Newtonsoft.Json.JsonConvert.DeserializeObject<SourceFile>(x.Result);
                    });
                    return result;
                }
                else
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    response.Content?.Dispose();
#pragma warning disable CA2000 // Dispose objects before losing scope
                    var res = new HttpRequestException(string.Format("{0} failed with a status code : {1} and response content: {2}", sourceFileInfo.FmsUploadUrl, response.StatusCode, responseContent));
#pragma warning restore CA2000 // Dispose objects before losing scope
                    throw res;
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"FmsPostSourceFile jobId/requestId {sourceFileInfo.JobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Retrieves source file
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public async Task<Stream> GetSourceFile(string jobId, string fileId)
        {
            try
            {
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new string[] { "application/octet-stream" });
                return await _httpClientHelper.GetFileStreamRequest<Stream>($"jobs/{jobId}/sourcefiles/{fileId}/retrieve", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetSourceFile {jobId}: " + ex.Message);
            }
            finally
            {
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new string[] { "application/json" });
            }
        }

        /// <summary>
        /// Retrieves a file from the Garveno translation file system that has been translated for a given request
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="requestId"></param>
        /// <returns>Stream of the translated file contents for a given request.</returns>
        public async Task<Stream> GetTranslatedFile(string jobId, string requestId)
        {
            try
            {
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new string[] { "application/octet-stream" });
                return await _httpClientHelper.GetFileStreamRequest<Stream>($"jobs/{jobId}/requests/{requestId}/retrievefile", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetTranslatedFile {jobId}: " + ex.Message);
            }
            finally
            {
                _client.DefaultRequestHeaders.Remove("Accept");
                _client.DefaultRequestHeaders.Add("Accept", new string[] { "application/json" });
            }
        }
        #endregion
        #region Status Updates
        /// <summary>
        /// Test calling the job listener method and echo back all the status updates for a job
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<StatusUpdate[]> GetJobStatusUpdates(string jobId)
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<StatusUpdate>($"jobs/{jobId}/statusupdates", CancellationToken.None).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetJobStatusUpdates {jobId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Test calling the job listener method and echo back all the status updates for all the jobs
        /// </summary>
        /// <returns></returns>
        public async Task<TranslationStatusUpdate> GetJobsStatusUpdates()
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<TranslationStatusUpdate>("statusupdates", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetJobsStatusUpdates: " + ex.Message);
            }
        }
        /// <summary>
        /// Acknowledges a status update
        /// </summary>
        /// <param name="updateId"></param>
        /// <returns></returns>
        public async Task<StatusUpdate> PutStatusupdatesAcknowledge(string updateId)
        {
            try
            {
                var response = await _httpClientHelper.PutRequest<StatusUpdate>($"statusupdates/{updateId}/acknowledge", null, CancellationToken.None).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutStatusupdatesAcknowledge: " + ex.Message);
            }
        }
        #endregion
        #region  Registering and Maintaining Listeners
        /// <summary>
        /// Get all listeners on your account
        /// </summary>
        /// <returns></returns>
        public async Task<Listener[]> GetListeners()
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<Listener>("statusupdates/listeners", CancellationToken.None).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetListeners: " + ex.Message);
            }
        }
        /// <summary>
        /// Add your webhook to receive status updates
        /// </summary>
        /// <param name="listenerRequest"></param>
        /// <returns></returns>
        public async Task<Listener> PostAddListenerForJobsOrRequest(Listener listenerRequest)
        {
            try
            {
                return await _httpClientHelper.PostRequest<Listener>("statusupdates/listeners", listenerRequest, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostAddListenerForJobsOrRequest: " + ex.Message);
            }
        }
        /// <summary>
        /// Delete the listener, stop receiving status updates for webhook
        /// </summary>
        /// <param name="listenerId"></param>
        /// <returns></returns>
        public async Task<Listener> DeleteListener(string listenerId)
        {
            try
            {
                return await _httpClientHelper.DeleteRequest<Listener>($"statusupdates/listeners/{listenerId}", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"DeleteListener {listenerId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Get a specific listener on your account
        /// </summary>
        /// <param name="listenerId"></param>
        /// <returns></returns>
        public async Task<Listener> GetListener(string listenerId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<Listener>($"statusupdates/listeners/{listenerId}", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetListeners: " + ex.Message);
            }
        }
        /// <summary>
        /// Modify a listener
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        public async Task<Listener> PutListener(Listener listener)
        {
            try
            {
                return await _httpClientHelper.PutRequest<Listener>($"statusupdates/listeners/{listener.ListenerId}", listener, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutListener {listener.ListenerId}: " + ex.Message);
            }
        }
        #endregion

        #region Translation Content and Memory

        /// <summary>
        /// Retrieves the content associated with the request and job. 
        /// If the translation has not been processed, the content returned will be the source values submitted.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        public async Task<TranslationContent[]> GetTranslationContent(string jobId, string requestId)
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<TranslationContent>($"jobs/{jobId}/requests/{requestId}/retrieve", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"GetTranslationContent jobId/requestId {jobId}/{requestId}: " + ex.Message);
            }
        }
        /// <summary>
        /// Updates the translation memory based on the existing content of the request. 
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="createRequestUpdateTM"></param>
        /// <returns></returns>
        public async Task PutTranslationMemory(string jobId, CreateRequestUpdateTM createRequestUpdateTM)
        {
            try
            {
                await _httpClientHelper.PutRequest<object>($"jobs/{jobId}/tm/updatefile", createRequestUpdateTM, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PutTranslationMemory jobId {jobId}: " + ex.Message);
            }
        }
        #endregion
        #region Providers
        /// <summary>
        /// Retrieves all providers available to the user.
        /// </summary>
        /// <returns>
        /// Returns all providers along with their descriptions. 
        /// </returns>
        public async Task<Provider[]> GetProviders()
        {
            try
            {
                return await _httpClientHelper.GetMultipleItemsRequest<Provider>("providers", CancellationToken.None).ConfigureAwait(true);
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
                return await _httpClientHelper.GetSingleItemRequest<TranslationProvider>("providers", CancellationToken.None).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetProviders: " + ex.Message);
            }
        }
        /// <summary>
        /// Retrieves the details for a specific provider.Source, target pairs and Service Ids supported by the provider are returned
        /// </summary>
        /// <returns>
        /// Returns language combinations for specific provider ID along with their descriptions.
        /// </returns>
        public async Task<Provider> GetProvider(string providerId)
        {
            try
            {
                return await _httpClientHelper.GetSingleItemRequest<Provider>($"providers/{providerId}", CancellationToken.None).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("GetProvider: " + ex.Message);
            }
        }
        #endregion
        #region Support Assets
        /// <summary>
        /// Reference files can be assigned to a job as support assets.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="createSupportAsset"></param>
        /// <returns></returns>
        public async Task<SupportAsset> AddSupportAssetToJob(string jobId, CreateSupportAsset createSupportAsset)
        {
            try
            {
                return await _httpClientHelper.PostRequest<SupportAsset>($"jobs/{jobId}/supportassets", createSupportAsset, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"PostRequestAdd jobId {jobId}: " + ex.Message);
            }
        }
        #endregion


    }
}
