/*
 * Wraps the translation service's REST calls used by the CMS. Each public method first refreshes a
 * shared access token, then sends a job, request, support asset, submit, approve, reject or delete
 * call. The token comes from credentials built by GetWorkspaceSetting, which takes the first
 * Workspace under the root page and falls back to configuration for any empty value. Both the
 * token and the resolved settings live in static fields of CapiApiConstant that other code reads.
 * Source files go in two steps: the file is first registered with the job to obtain upload
 * details, then its bytes are sent either by resumable chunked upload or by a single multipart
 * post, chosen by the upload setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using System.Net.Http;
using System.Linq;
using System.Net.Http.Headers;
using FenbeRio.Optimizely;
using FenbeRio.Optimizely.ContentApi.Helper.TusClient;
using FenbeRio.Dto;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Services;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Garveno.Translate
{
    public class CapiService : ICapiService
    {
        private readonly IApiService _apiService;
        private readonly ICapiUrlService _capiUrlService;
        private readonly IContentRepository _contentRepository;
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;

        public CapiService(IApiService apiService, ICapiUrlService capiUrlService, ILogger<CapiService> logger, IConfiguration configuration, IContentRepository contentRepository)
        {
            _apiService = apiService;
            _capiUrlService = capiUrlService;
            _contentRepository = contentRepository;
            _logger = logger;
            _configuration = configuration;
        }

        /// <summary>
        /// Rebuilds credentials and requests a new token on every call rather than reusing the
        /// current one. The result overwrites the static CapiApiConstant.Token, so every caller in
        /// the process sees the latest token. A failure sets it to null rather than keeping the old
        /// value.
        /// </summary>
        public async Task SetTokenCapiApiAsync(CancellationToken cancellationToken = default)
        {
            // Only the first Workspace child of the root page is used. If there is none, the value
            // is null and GetWorkspaceSetting takes all four values from configuration.
            var setting = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            ApiSetting apiSetting = GetWorkspaceSetting(setting);

            ContentApiService apiService = new ContentApiService(apiSetting);

            Token getTokenResult = await apiService.GetAccessTokenAuthor2(apiSetting);

            // A missing result and an empty access token both count as failure. The method logs
            // and returns without throwing, so callers carry on with a null token.
            if (getTokenResult == null || string.IsNullOrEmpty(getTokenResult.AccessToken))
            {
                _logger.LogErrorLion("GetApiAccessSetting:: Error: Could not get access token");

                CapiApiConstant.Token = null;

                return;
            }

            // Ensure caching of token
            CapiApiConstant.Token = getTokenResult;
            _apiService.SetClient();
        }

        public async Task<TranslationJob> PostJobCapiApiAsync(PostJobRequestDto jobRequest, CancellationToken cancellationToken = default)
        {
            string url = _capiUrlService.GetPostJobUrl();

            // The token is refreshed after the URL is built but before sending, the same order
            // used by the other request methods in this class.
            await SetTokenCapiApiAsync(cancellationToken);

            return await _apiService.SendPostRequestAsync<TranslationJob, PostJobRequestDto>(url, jobRequest, cancellationToken);
        }

        /// <summary>
        /// Returns null and uploads nothing when the option is neither FmsUpload nor
        /// FmsUploadReliable.
        /// </summary>
        public async Task<SourceFile> PostSourceFileCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, StorageUploadSetting.Setting uploadOption, string networkFolderSharePath, CancellationToken cancellationToken = default)
        {
            SourceFile sourceFileResult = null;
            await SetTokenCapiApiAsync(cancellationToken);

            if (uploadOption == StorageUploadSetting.Setting.TusClient)
            {
                // Registering the file first yields the SourceFile whose upload URLs and
                // FmsSASToken the upload step below needs.
                sourceFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken);
                // The reliable path uses the resumable chunked upload, which retries up to three
                // times after the first attempt.
                await PostFileTusProtocolCapiApiAsync(sourceFileResult, sourceFile, 3, cancellationToken);
            }
            else if (StorageUploadSetting.Setting.FmsUpload == uploadOption)
            {
                sourceFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken);
                await PostFileFmsCapiApiAsync(sourceFileResult, sourceFile, cancellationToken);
            }
            return sourceFileResult;
        }

        public async Task<TranslationRequest> PostRequestCapiApiAsync(string jobId, CreateRequestFileAndKeyValue requestContent, CancellationToken cancellationToken = default)
        {
            string url = _capiUrlService.GetPostRequestUrl(jobId);

            await SetTokenCapiApiAsync(cancellationToken);

            return await _apiService.SendPostRequestAsync<TranslationRequest, CreateRequestFileAndKeyValue>(url, requestContent, cancellationToken);
        }

        public async Task<SupportAsset> PostSupportAssetsCapiApiAsync(string jobId, CreateSupportAsset createSupportAsset, CancellationToken cancellationToken = default)
        {
            string url = _capiUrlService.GetPostSupportAssetUrl(jobId);

            await SetTokenCapiApiAsync(cancellationToken);

            return await _apiService.SendPostRequestAsync<SupportAsset, CreateSupportAsset>(url, createSupportAsset, cancellationToken);
        }

        public async Task DeleteJobCapiApiAsync(string jobID, CancellationToken cancellationToken = default)
        {
            await SetTokenCapiApiAsync(cancellationToken);

            // Unlike the other calls, no URL is taken from the URL service; the raw job id is
            // handed straight to the API service.
            await _apiService.SendDeleteRequestAsync(jobID, cancellationToken);
        }

        public async Task<TranslationJob> PutSubmitJobCapiApiAsync(string jobId, string providerId, CancellationToken cancellationToken = default)
        {
            Provider provider = new Provider()
            {
                ProviderId = providerId
            };

            await SetTokenCapiApiAsync(cancellationToken);

            string url = _capiUrlService.GetPutSubmitJobUrl(jobId);

            return await _apiService.SendPutRequestAsync<TranslationJob, Provider>(url, provider, cancellationToken);
        }

        public async Task<TranslationRequest> PutApproveRequestCapiApiAsync(string jobId, ArrayOfRequestIds dto, CancellationToken cancellationToken = default)
        {
            string url = _capiUrlService.GetPutApproveRequestUrl(jobId);

            await SetTokenCapiApiAsync(cancellationToken);

            return await _apiService.SendPutRequestAsync<TranslationRequest, ArrayOfRequestIds>(url, dto, cancellationToken);
        }

        public async Task PutRejectRequestCapiApiAsync(string jobId, List<string> failRequests, CancellationToken cancellationToken = default)
        {
            // This call does not go through the shared API service. It builds its own
            // ContentApiService from the workspace access settings and passes the cached token
            // explicitly.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            await SetTokenCapiApiAsync(cancellationToken);

            ContentApiService apiService = new ContentApiService(await ConnectorHelper.GetApiAccessSetting(workspace));

            try
            {

                // If the token refresh above failed, Token is null and this line throws. The catch
                // below logs that like any other error, so no exception reaches the caller.
                await apiService.PutRejectTranslatedAssets(CapiApiConstant.Token.AccessToken, jobId, new ArrayOfRequestIdsNote() { RequestIds = failRequests });
            }
            catch (Exception e)
            {
                _logger.LogErrorLion(e, "Send reject request failed!!!");
            }
        }

        /// <summary>
        /// Registers the file with the job by posting an empty body with the file name in the query
        /// string, e.g. jobs/42/sourcefiles?fileName=page.xml.
        /// </summary>
        private async Task<SourceFile> AddFileToJobCapiApiAsync(SourceFile sourceFileInfo, CancellationToken cancellationToken = default)
        {
            // With retries at 3 the loop makes up to four attempts, because the while check
            // compares before it increments, so retryCounts is 0, 1, 2 and 3 on successive passes.
            // A failure on the pass where it equals 3 is rethrown as a plain Exception that
            // carries only the original message.
            int retries = 3;
            int retryCounts = 0;

            await SetTokenCapiApiAsync(cancellationToken);
            do
            {
                try
                {
                    SourceFile responseData = await _apiService.SendPostRequestAsync<SourceFile, SourceFile>($"jobs/{sourceFileInfo.JobId}/sourcefiles?fileName={Uri.EscapeDataString(sourceFileInfo.Filename ?? "")}", null, cancellationToken);

                    // A null response is turned into an exception so that it goes through the same
                    // retry path as a transport error.
                    if (responseData is null)
                    {
                        throw new Exception($"AddFileToJobCapiApiAsync can not post Initiates uploading filename {sourceFileInfo.Filename}, jobId {sourceFileInfo.JobId}");
                    }

                    // Worked around to add the Actual file name after adding file to job for pre-check.
                    responseData.Filename = sourceFileInfo.Filename;

                    return responseData;
                }
                catch (TaskCanceledException e)
                {
                    if (retryCounts == retries) throw new Exception($"AddFileToJobCapiApiAsync Cancel exception --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {e.Message}");
                }
                catch (Exception e)
                {
                    if (retryCounts == retries) throw new Exception($"AddFileToJobCapiApiAsync --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {e.Message}");
                }
                // Waits one second before the next attempt. Cancelling the token makes this delay
                // throw outside the try, which ends the retries.
                await Task.Delay(1000, cancellationToken);
            }
            while (retryCounts++ < retries);
            return null;
        }

        /// <summary>
        /// Only TaskCanceledException, such as a timeout, is retried here, with no pause between
        /// attempts. Any other exception from the upload escapes on the first failure.
        /// </summary>
        private async Task<object> PostFileTusProtocolCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3, CancellationToken cancellationToken = default)
        {

            await SetTokenCapiApiAsync(cancellationToken);

            // The SAS token returned when the file was registered is attached as a header so the
            // upload is authorised.
            var tusClient = new TusClient
            {
                AdditionalHeaders = { { "sastoken", sourceFileInfo.FmsSASToken } }
            };

            var uploadParameters = new (string, string)[] { ("name", sourceFileInfo.Filename), ("contentType", "text/xml"), ("chunkSize", "5242880") };

            // Start new file uploading.
            var fileUrl = await tusClient.CreateAsync(sourceFileInfo.FmsUploadUrl, sourceFile.Length, cancellationToken, uploadParameters);


            int retryCounts = 0;
            do
            {
                try
                {
                    var response = await tusClient.UploadStreamAsync(fileUrl, sourceFile, chunkSize: 5, cancellationToken);

                    return response;
                }
                catch (TaskCanceledException e)
                {
                    // Uses the same count as the registration step, so the fourth timed-out
                    // attempt is rethrown with the job and file ids.
                    if (retryCounts == retries) throw new Exception($"PostFileTusProtocolCapiApi jobId/fmsFileId {sourceFileInfo.JobId}/{sourceFileInfo.FileId}: {e.Message} - Request Timeout");
                }
            }
            while (retryCounts++ < retries);
            return null;
        }

        /// <summary>
        /// Sends the whole file as one multipart form post. Every failure, including a non-success
        /// status, leaves as a plain Exception prefixed with the job id.
        /// </summary>
        private async Task<object> PostFileFmsCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, CancellationToken cancellationToken = default)
        {
            try
            {
                // upload the bytes to the url using the correct method (POST or PUT)
                // use HttpClient for more flexibility: we could add other http headers if needed
                await SetTokenCapiApiAsync(cancellationToken);

                object requestPostFileResult = null;

                // Uploads the file to FMS with a multipart post
                using MultipartFormDataContent form = new MultipartFormDataContent();
                // A missing multipart URL becomes an empty string, which the Uri constructor
                // rejects, so that case ends in the catch below.
                Uri uri = new Uri(sourceFileInfo.FmsPostMultipartUrl ?? "");

                ByteArrayContent fileContent = new ByteArrayContent(sourceFile);
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

                form.Add(fileContent, name: "file", fileName: Path.GetFileName(sourceFileInfo.Filename));

                // The SAS token travels as a default header on a client created for this one post.
                using HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "sastoken", sourceFileInfo.FmsSASToken } } };
                using var response = await client.PostAsync(uri, form, cancellationToken).ConfigureAwait(false);

                //Check the response
                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync().ContinueWith(t =>
                    {
                        requestPostFileResult = JsonConvert.DeserializeObject<SourceFile>(t.Result);
                    }, cancellationToken);
                }
                else
                {
                    // On failure the body is read before it is disposed, so the service's error
                    // text ends up in the exception message.
                    var content = await response.Content.ReadAsStringAsync();
                    response.Content?.Dispose();
                    throw new HttpRequestException($"{sourceFileInfo.FmsUploadUrl} failed with a status code : {response.StatusCode} and response content: {content}");
                }
                return response;
            }
            catch (Exception e)
            {
                throw new Exception($"PostFileFmsCapiApiAsync jobId/requestId {sourceFileInfo.JobId}: {e.Message}");
            }
        }


        /// <summary>
        /// Each of the four values comes from the workspace when it is non-empty and otherwise from
        /// the configuration key formed as section name, colon, key name. A null workspace falls
        /// through to configuration for all of them.
        /// </summary>
        public ApiSetting GetWorkspaceSetting(Workspace workspace)
        {
            var clientId = !string.IsNullOrEmpty(workspace?.ClientId) ? workspace?.ClientId : _configuration.GetValue<string>(Constants.WorkspaceSetting.Name + ":" + Constants.WorkspaceSetting.ClientId);
            var clientSecret = !string.IsNullOrEmpty(workspace?.ClientSecret) ? workspace?.ClientSecret : _configuration.GetValue<string>(Constants.WorkspaceSetting.Name + ":" + Constants.WorkspaceSetting.ClientSecret);
            var restUrl = !string.IsNullOrEmpty(workspace?.RestUrl) ? workspace?.RestUrl : _configuration.GetValue<string>(Constants.WorkspaceSetting.Name + ":" + Constants.WorkspaceSetting.RestUrl);
            var oAuthRestUrl = !string.IsNullOrEmpty(workspace?.OAuthRestUrl) ? workspace?.OAuthRestUrl : _configuration.GetValue<string>(Constants.WorkspaceSetting.Name + ":" + Constants.WorkspaceSetting.OAuthUrl);

            // The resolved settings are also stored in the static ApiSettingGlobal, which
            // CapiUrlService reads for its base address.
            CapiApiConstant.ApiSettingGlobal = new ApiSetting
            {
                Client_Id = clientId,
                Client_Secret = clientSecret,
                RestUrl = restUrl,
                OAuthRestUrl = oAuthRestUrl,
                Grant_Type = "client_credentials"
            };
            // The returned object is a separate instance, so changes made to it do not alter the
            // stored global.
            return new ApiSetting
            {
                Client_Id = CapiApiConstant.ApiSettingGlobal?.Client_Id,
                Client_Secret = CapiApiConstant.ApiSettingGlobal?.Client_Secret,
                RestUrl = CapiApiConstant.ApiSettingGlobal?.OAuthRestUrl,
                OAuthRestUrl = CapiApiConstant.ApiSettingGlobal?.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };
        }
    }
}
