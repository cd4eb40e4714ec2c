/*
 * Client for a translation content API. It creates jobs, requests and support assets, attaches
 * source files and uploads their bytes, and submits, approves, rejects and deletes jobs. Every
 * public operation first calls SetTokenCapiApiAsync, which reads credentials from the first
 * Workspace under the root page and stores them, with a fresh access token, in the static
 * CapiApiConstant. Each operation then calls _apiService.SetClient() before sending its request.
 * Uploading a source file takes two steps: the file is registered on its job, and the returned
 * record supplies the upload URL and SAS token used to send the bytes by TUS or by a multipart
 * POST.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenbeRio.Dto;
using FenbeRio.Optimizely.ContentApi.Models;
using ApiSetting = FenbeRio.Optimizely.ContentApi.Models.ApiSetting;
using FenbeRio.Optimizely.ContentApi.Services;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.Optimizely.ContentApi.Helper.TusClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using EPiServer;
using EPiServer.Core;

namespace Garveno.Translate
{
    public class CapiService : ICapiService
    {
        private readonly IApiService _apiService;
        private readonly ICapiUrlService _capiUrlService;
        private readonly IContentRepository _contentRepository;
        private readonly ILogger _logger;

        public CapiService(IApiService apiService, ICapiUrlService capiUrlService, ILogger<CapiService> logger, IContentRepository contentRepository)
        {
            _apiService = apiService;
            _capiUrlService = capiUrlService;
            _contentRepository = contentRepository;
            _logger = logger;
        }

        #region Token
        /// <summary>
        /// Runs before every request, so each operation fetches a new token. If no Workspace
        /// exists, every credential and URL is null and the token request is built from those
        /// nulls.
        /// </summary>
        public async Task SetTokenCapiApiAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            EPiServer.Core.ContentReference rootPage = EPiServer.Core.ContentReference.RootPage;
            var _workspace = _contentRepository.GetChildren<Workspace>(rootPage).FirstOrDefault();
            ApiSetting apiSetting = new ApiSetting
            {
                Client_Id = _workspace?.ClientId,
                Client_Secret = _workspace?.ClientSecret,
                RestUrl = _workspace?.RestUrl,
                OAuthRestUrl = _workspace?.OAuthRestUrl,
                Grant_Type = "client_credentials"
        };

            // The global copy keeps the original RestUrl. Only the local apiSetting is redirected
            // to the OAuth URL below.
            CapiApiConstant.ApiSettingGlobal = new ApiSetting
            {
                Client_Id = apiSetting?.Client_Id,
                Client_Secret = apiSetting?.Client_Secret,
                RestUrl = apiSetting?.RestUrl,
                OAuthRestUrl = apiSetting?.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };

            // The token is requested from OAuthRestUrl, so the local settings point there before
            // the service that asks for the token is built.
            apiSetting.RestUrl = apiSetting.OAuthRestUrl;
            IContentApiService contentApiService = new ContentApiService(apiSetting);
            var token = await contentApiService.GetAccessTokenAuthor2(apiSetting);
            // A null token or an empty AccessToken is logged and clears the shared token instead
            // of throwing, so callers are not stopped here.
            if (token == null || string.IsNullOrEmpty(token.AccessToken))
            {
                //Error
                MicrosoftLogger.LogErrorLion(_logger, "GetApiAccessSetting:: Error: Could not get access token");
                CapiApiConstant.Token = null;
            }
            else
            {
                CapiApiConstant.Token = token;
            }
        }
        #endregion

        #region Job
        /// <summary>
        /// Posts the job DTO to the fixed "jobs" path and returns the TranslationJob that
        /// _apiService deserializes.
        /// </summary>
        public async Task<TranslationJob> PostJobCapiApiAsync(PostJobRequestDto jobRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            string url = _capiUrlService.GetPostJobUrl();
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            var response = await _apiService.SendPostRequestAsync<TranslationJob, PostJobRequestDto>(url, jobRequest, cancellationToken);
            return response;
        }
        #endregion

        #region source file
        /// <summary>
        /// Registers the file on its job, then uploads the bytes by the chosen method. It returns
        /// the registered record (with Filename restored), not the upload result. An option other
        /// than FmsUploadTus or FmsUpload skips both steps and returns null, although the token is
        /// still fetched.
        /// </summary>
        public async Task<SourceFile> PostSourceFileCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile,
            StorageUploadSetting.Setting uploadOption, string networkFolderSharePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            SourceFile requestPostFileResult = null;
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            switch (uploadOption)
            {
                case StorageUploadSetting.Setting.FmsUploadTus:
                    requestPostFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken);
                    // 3 is the retry count, which allows up to four upload attempts.
                    await PostFileTusProtocolCapiApiAsync(requestPostFileResult, sourceFile, 3, cancellationToken);
                    break;
                case StorageUploadSetting.Setting.FmsUpload:
                    requestPostFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken);
                    await PostFileFmsCapiApiAsync(requestPostFileResult, sourceFile, cancellationToken);
                    break;
            }
            return requestPostFileResult;
        }


        /// <summary>
        /// Creates the source-file entry on the job with a null body and puts the file name in the
        /// query string; a null name becomes an empty name. The loop runs for i = 0..3, so there
        /// are up to four attempts with a one-second pause between them. A null response is turned
        /// into an exception so that it is retried like any other failure.
        /// </summary>
        private async Task<SourceFile> AddFileToJobCapiApiAsync(SourceFile sourceFileInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            int retries = 3;

            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    SourceFile requestPostFileResult = await _apiService.SendPostRequestAsync<SourceFile, SourceFile>($"jobs/{sourceFileInfo.JobId}/sourcefiles?fileName={Uri.EscapeDataString(sourceFileInfo.Filename ?? "")}", null, cancellationToken);
                    if (requestPostFileResult == null)
                    {
                        throw new Exception($"AddFileToJobCapiApiAsync can not post Initiates uploading filename {sourceFileInfo.Filename}, jobId {sourceFileInfo.JobId}");
                    }
                    // Copies the caller's file name onto the returned record, which later supplies
                    // the TUS "name" metadata and the multipart file name.
                    requestPostFileResult.Filename = sourceFileInfo.Filename;
                    return requestPostFileResult;
                }
                catch (TaskCanceledException e)
                {
                    // Only the final attempt (i == 3) rethrows, wrapping the message with the file
                    // name and job id. The original exception type and stack trace are not kept.
                    if (i == retries)
                    {
                        throw new Exception($"AddFileToJobCapiApiAsync Cancel exception --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {e.Message}");
                    }
                    else
                    {
                        // The pause honours cancellationToken. A cancel here is thrown from inside
                        // the catch block, so it leaves the loop with no further retries.
                        await Task.Delay(1000, cancellationToken);
                        continue;
                    }
                }
                catch (Exception exception)
                {
                    if (i == retries)
                    {
                        throw new Exception($"AddFileToJobCapiApiAsync --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {exception.Message}");
                    }
                    else
                    {
                        await Task.Delay(1000, cancellationToken);
                        continue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates one TUS upload at FmsUploadUrl, sized to the whole byte array, and then retries
        /// only the data transfer. index runs 0..retries, giving retries + 1 attempts with no pause
        /// between them. Only TaskCanceledException is retried; any other exception from
        /// CreateAsync or UploadStreamAsync propagates unchanged.
        /// </summary>
        private async Task<object> PostFileTusProtocolCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3, CancellationToken cancellationToken = default(CancellationToken))
        {
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();

            TusClient tusClient = new TusClient();
            // The SAS token of the registered file goes out as the "sastoken" header on the TUS
            // requests.
            tusClient.AdditionalHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);

            object response;

            var fileUrl = await tusClient.CreateAsync(sourceFileInfo.FmsUploadUrl, sourceFile.Length, cancellationToken, metadata: new (string, string)[]
            {
                ("name", sourceFileInfo.Filename),
                ("contentType", "text/xml"),
                ("chunkSize", $"{5242880}") // 5120 kb
            });

            for (int index = 0; index <= retries; index++)
            {
                try
                {
                    response = await tusClient.UploadStreamAsync(fileUrl, sourceFile, 5, cancellationToken);
                    return response;
                }
                catch (TaskCanceledException e)
                {
                    if (index == retries)
                    {
                        throw new Exception($"PostFileTusProtocolCapiApi jobId/fmsFileId {sourceFileInfo.JobId}/{sourceFileInfo.FileId}: {e.Message} - Request Timeout");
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
        /// Sends the bytes as a single multipart part named "file" to FmsPostMultipartUrl, using
        /// its own HttpClient that carries only the sastoken header. A non-success status turns the
        /// response body into an HttpRequestException. The outer catch rewraps that error, a null
        /// URL (new Uri("") throws) and any other failure as a plain Exception prefixed with the
        /// job id.
        /// </summary>
        private async Task<object> PostFileFmsCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await SetTokenCapiApiAsync(cancellationToken);
                _apiService.SetClient();
                object result = null;
                MultipartFormDataContent form = new MultipartFormDataContent();
                var url = new Uri(sourceFileInfo.FmsPostMultipartUrl ?? "");
                var content = new ByteArrayContent(sourceFile);
                content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");
                // Path.GetFileName drops any directory part, so "docs/page.xml" is sent as
                // "page.xml".
                form.Add(content, "file", Path.GetFileName(sourceFileInfo.Filename));
                using var client = new HttpClient
                {
                    DefaultRequestHeaders = {
                        { "sastoken", sourceFileInfo.FmsSASToken }
                    }
                };
                using var response = await client.PostAsync(url, form, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync().ContinueWith(x =>
                    {
                        result = JsonConvert.DeserializeObject<SourceFile>(x.Result);
                    }, cancellationToken);
                }
                else
                {
                    //Error
                    var errorMessage = await response.Content.ReadAsStringAsync();
                    response.Content?.Dispose();
                    throw new HttpRequestException($"{sourceFileInfo.FmsUploadUrl} failed with a status code : {response.StatusCode} and response content: {errorMessage}");
                }
                return response;
            }
            catch (Exception ex)
            {
                throw new Exception($"PostFileFmsCapiApiAsync jobId/requestId {sourceFileInfo.JobId}: {ex.Message}");
            }
        }
        #endregion

        #region request
        /// <summary>
        /// Adds a request to an existing job at jobs/{jobId}/requests/add.
        /// </summary>
        public async Task<TranslationRequest> PostRequestCapiApiAsync(string jobId, CreateRequestFileAndKeyValue requestContent, CancellationToken cancellationToken = default(CancellationToken))
        {
            string url = _capiUrlService.GetPostRequestUrl(jobId);
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            var response = await _apiService.SendPostRequestAsync<TranslationRequest, CreateRequestFileAndKeyValue>(url, requestContent, cancellationToken);
            return response;
        }

        /// <summary>
        /// Attaches a support asset to the job at jobs/{jobId}/supportassets.
        /// </summary>
        public async Task<SupportAsset> PostSupportAssetsCapiApiAsync(string jobId, CreateSupportAsset createSupportAsset, CancellationToken cancellationToken = default(CancellationToken))
        {
            string url = _capiUrlService.GetPostSupportAssetUrl(jobId);
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            var response = await _apiService.SendPostRequestAsync<SupportAsset, CreateSupportAsset>(url, createSupportAsset, cancellationToken);
            return response;
        }

        /// <summary>
        /// jobID is passed straight to SendDeleteRequestAsync as its target; this method builds no
        /// URL through ICapiUrlService.
        /// </summary>
        public async Task DeleteJobCapiApiAsync(string jobID, CancellationToken cancellationToken = default(CancellationToken))
        {
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            await _apiService.SendDeleteRequestAsync(jobID, cancellationToken);
        }
        #endregion

        #region translate
        /// <summary>
        /// Submits the job to the given provider by a PUT to jobs/{jobId}/submit, with the provider
        /// id as the body.
        /// </summary>
        public async Task<TranslationJob> PutSubmitJobCapiApiAsync(string jobId, string providerId, CancellationToken cancellationToken = default(CancellationToken))
        {
            Provider provider = new Provider
            {
                ProviderId = providerId
            };

            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            string url = _capiUrlService.GetPutSubmitJobUrl(jobId);
            var response = await _apiService.SendPutRequestAsync<TranslationJob, Provider>(url, provider, cancellationToken);
            return response;
        }

        /// <summary>
        /// Approves the listed requests of the job by a PUT to jobs/{jobId}/requests/approve.
        /// </summary>
        public async Task<TranslationRequest> PutApproveRequestCapiApiAsync(string jobId, ArrayOfRequestIds dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            string url = _capiUrlService.GetPutApproveRequestUrl(jobId);
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            return await _apiService.SendPutRequestAsync<TranslationRequest, ArrayOfRequestIds>(url, dto, cancellationToken);
        }

        /// <summary>
        /// Unlike the other calls, rejection goes through a ContentApiService built from
        /// ConnectorHelper settings for the first Workspace, and it reads CapiApiConstant.Token
        /// directly. Failures inside the try, including a null shared token, are logged and
        /// swallowed, so callers never see a rejection error. A failure while building the settings
        /// happens outside the try and does propagate.
        /// </summary>
        public async Task PutRejectRequestCapiApiAsync(string jobId, List<string> failRequests, CancellationToken cancellationToken = default(CancellationToken))
        {
            var rootPage = _contentRepository.GetChildren<Workspace>(EPiServer.Core.ContentReference.RootPage).FirstOrDefault();
            await SetTokenCapiApiAsync(cancellationToken);
            _apiService.SetClient();
            var contentApiService = new ContentApiService(await ConnectorHelper.GetApiAccessSetting(rootPage));
            try
            {
                await contentApiService.PutRejectTranslatedAssets(CapiApiConstant.Token.AccessToken, jobId,
                    new ArrayOfRequestIdsNote
                    {
                        RequestIds = failRequests
                    });
            }
            catch (Exception e)
            {
                MicrosoftLogger.LogErrorLion(_logger, e, "Send reject request failed!!!");
            }
        }
        #endregion

    }
}
