/*
 * Wraps the translation content API. Each public method does the same three steps: it refreshes an
 * OAuth client-credentials token using the first Workspace under the root page, stores that token
 * and the API settings in the static CapiApiConstant, prepares the shared IApiService client, and
 * then sends one POST, PUT or DELETE to a relative path from ICapiUrlService. A source file is
 * uploaded in two steps. The file is first registered on the job, and the SourceFile that comes
 * back carries the upload URL and SAS token for either a TUS resumable upload or a multipart FMS
 * post. The token is static state, so every instance and call reads whichever token was stored
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SyneRex.ContentApi.Helper.TusClient;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Services;
using FenbeRio.Common;
using FenbeRio.Dto;
using FenbeRio.EPiServer.Helpers;
using FenbeRio.EPiServer.Models;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using Garveno.Translate.Helpers;
using Newtonsoft.Json;
using EPiServer;
using EPiServer.Core;
using System.IO;

namespace Garveno.Translate
{
    public class CapiService : ICapiService
    {
        private readonly IApiService _apiService;
        private readonly ICapiUrlService _capiUrlService;
        private readonly IContentRepository _contentRepository;
        private readonly Log4NetLogger _logger;

        public CapiService(IApiService apiService, ICapiUrlService capiUrlService, IContentRepository contentRepository)
        {
            _apiService = apiService;
            _capiUrlService = capiUrlService;
            _contentRepository = contentRepository;
            _logger = new Log4NetLogger("Garveno");
        }

        /// <summary>
        /// Builds settings from the first Workspace child of the root page; if there is none, every
        /// credential and URL is null. A null or empty token clears CapiApiConstant.Token instead
        /// of keeping a previous one.
        /// </summary>
        public async Task SetTokenCapiApiAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var admin = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var setting = new ApiSetting
            {
                Client_Id = admin?.ClientId,
                Client_Secret = admin?.ClientSecret,
                RestUrl = admin?.RestUrl,
                OAuthRestUrl = admin?.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };

            // The global copy is taken before RestUrl is overwritten below, so ApiSettingGlobal
            // keeps the API's RestUrl while the local setting is pointed at the OAuth endpoint.
            CapiApiConstant.ApiSettingGlobal = new ApiSetting
            {
                Client_Id = setting?.Client_Id,
                Client_Secret = setting?.Client_Secret,
                RestUrl = setting?.RestUrl,
                OAuthRestUrl = setting?.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };

            // The ContentApiService built from these local settings therefore requests its token
            // at OAuthRestUrl.
            setting.RestUrl = setting.OAuthRestUrl;

            IContentApiService contentApiService = new ContentApiService(setting);

            var token = await contentApiService.GetAccessTokenAuthor2(setting).ConfigureAwait(false);

            if (token == null || string.IsNullOrEmpty(token.AccessToken))
            {
                CapiApiConstant.Token = null;
                return;
            }

            CapiApiConstant.Token = token;
        }

        public async Task<TranslationJob> PostJobCapiApiAsync(PostJobRequestDto jobRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = _capiUrlService.GetPostJobUrl();
            _logger.LogInfoLion($"Starting Setting Token Success!!!");
            await SetTokenCapiApiAsync().ConfigureAwait(false);
            _apiService.SetClient();

            // Reports only whether an access token is present, never its value.
            _logger.LogInfoLion("PostJobCapiApiAsync: token " + (CapiApiConstant.Token?.AccessToken != null ? "acquired" : "missing"));

            return await _apiService.SendPostRequestAsync<TranslationJob, PostJobRequestDto>(url, jobRequest, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Function upload source file
        /// </summary>
        public async Task<SourceFile> PostSourceFileCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, StorageUploadSetting uploadOption, string networkFolderSharePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns the registration result from AddFileToJobCapiApiAsync, not the upload's
            // response. Both branches register first because the registered SourceFile supplies
            // the upload URLs and FmsSASToken. Any uploadOption other than Upload or FMSUpload
            // skips the switch and returns null without contacting the API.
            SourceFile requestPostFileResult = null;

            switch (uploadOption)
            {
                // API upload
                case StorageUploadSetting.Upload:
                    requestPostFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken).ConfigureAwait(false);

                    // Passing 3 retries allows up to four upload attempts on timeouts.
                    await PostFileTusProtocolCapiApiAsync(requestPostFileResult, sourceFile, 3, cancellationToken).ConfigureAwait(false);

                    break;
                //FMS
                case StorageUploadSetting.FMSUpload:
                    requestPostFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken).ConfigureAwait(false);

                    await PostFileFmsCapiApiAsync(requestPostFileResult, sourceFile, cancellationToken).ConfigureAwait(false);

                    break;
            }

            return requestPostFileResult;
        }

        public async Task<TranslationRequest> PostRequestCapiApiAsync(string jobId, CreateRequestFileAndKeyValue requestContent, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = _capiUrlService.GetPostRequestUrl(jobId);
            await SetTokenCapiApiAsync().ConfigureAwait(false);
            _apiService.SetClient();
            return await _apiService.SendPostRequestAsync<TranslationRequest, CreateRequestFileAndKeyValue>(url, requestContent, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<SupportAsset> PostSupportAssetsCapiApiAsync(string jobId, CreateSupportAsset createSupportAsset, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = _capiUrlService.GetPostSupportAssetUrl(jobId);
            await SetTokenCapiApiAsync().ConfigureAwait(false);
            _apiService.SetClient();
            return await _apiService.SendPostRequestAsync<SupportAsset, CreateSupportAsset>(url, createSupportAsset, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task DeleteJobCapiApiAsync(string jobID, CancellationToken cancellationToken = default(CancellationToken))
        {
            await SetTokenCapiApiAsync().ConfigureAwait(false);

            _apiService.SetClient();

            // The job id itself is passed as the request target, with no path from
            // ICapiUrlService.
            await _apiService.SendDeleteRequestAsync(jobID, cancellationToken)
                .ConfigureAwait(false);
        }

        #region RequestIdApi

        public async Task<TranslationJob> PutSubmitJobCapiApiAsync(string jobId, string providerId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The provider id is sent as a Provider body in a PUT to jobs/{jobId}/submit.
            var provider = new Provider
            {
                ProviderId = providerId
            };
            var url = _capiUrlService.GetPutSubmitJobUrl(jobId);
            await SetTokenCapiApiAsync().ConfigureAwait(false);
            _apiService.SetClient();
            return await _apiService.SendPutRequestAsync<TranslationJob, Provider>(url, provider, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<TranslationRequest> PutApproveRequestCapiApiAsync(string jobId, ArrayOfRequestIds dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = _capiUrlService.GetPutApproveRequestUrl(jobId);
            await SetTokenCapiApiAsync().ConfigureAwait(false);
            _apiService.SetClient();
            return await _apiService.SendPutRequestAsync<TranslationRequest, ArrayOfRequestIds>(url, dto, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task PutRejectRequestCapiApiAsync(string jobId, List<string> failRequests, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Unlike the other calls, this one uses its own ContentApiService configured through
            // ConnectorHelper.GetApiAccessSetting for the first Workspace. It still refreshes the
            // shared token and passes that access token, which is null if the refresh failed.
            var admin = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            var epiApiService = new ContentApiService(await ConnectorHelper.GetApiAccessSetting(admin).ConfigureAwait(false));

            try
            {
                await SetTokenCapiApiAsync().ConfigureAwait(false);
                await epiApiService.PutRejectTranslatedAssets(CapiApiConstant.Token?.AccessToken, jobId, new ArrayOfRequestIdsNote() { RequestIds = failRequests }).ConfigureAwait(false);
                _logger.LogInfoLion("Send reject request Success!!!");
            }
            catch (Exception e)
            {
                _logger.LogErrorLion("Send reject request failed!!!", e);
                // The exception is logged and then rethrown unchanged.
                throw;
            }
        }

        private async Task<SourceFile> AddFileToJobCapiApiAsync(SourceFile sourceFileInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            // With retries = 3 there are up to four attempts (i = 0..3) and a one-second delay
            // between them. Every exception, including the one thrown below for a null response,
            // is swallowed until the last attempt, which throws a new Exception with the file
            // name, job id and last message. A cancellation during the delay raises outside the
            // try, so it is not retried.
            var retries = 3;
            for (var i = 0; i <= retries; i++)
            {
                try
                {
                    await SetTokenCapiApiAsync().ConfigureAwait(false);
                    _apiService.SetClient();

                    // The body is null and the file name travels as an escaped query value: "a
                    // b.xml" becomes fileName=a%20b.xml, and a null name gives an empty value.
                    var requestResult =
                        await _apiService.SendPostRequestAsync<SourceFile, SourceFile>($"jobs/{sourceFileInfo.JobId}/sourcefiles?fileName={Uri.EscapeDataString(sourceFileInfo.Filename ?? "")}", null, cancellationToken)
                                            .ConfigureAwait(false);
                    if (requestResult == null)
                    {
                        throw new Exception($"AddFileToJobCapiApiAsync can not post Initiates uploading filename {sourceFileInfo.Filename}, jobId {sourceFileInfo.JobId}");
                    };

                    // The caller's file name replaces the one in the response, and the upload
                    // steps then use it as metadata and form file name.
                    requestResult.Filename = sourceFileInfo.Filename;
                    return requestResult;
                }
                catch (TaskCanceledException exCancel)
                {
                    if (i == retries)
                    {
                        throw new Exception(
                            $"AddFileToJobCapiApiAsync Cancel exception --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {exCancel.Message}");
                    }
                }
                catch (Exception ex)
                {
                    if (i == retries)
                    {
                        throw new Exception(
                            $"AddFileToJobCapiApiAsync --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {ex.Message}");
                    }
                }

                await Task.Delay(1000, cancellationToken);
            }

            return null;
        }

        /// <summary>
        /// PostFileTusProtocolCapiApiAsync
        /// </summary>
        private async Task<object> PostFileTusProtocolCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3, CancellationToken cancellationToken = default(CancellationToken))
        {
            var client = new TusClient();
            // The SAS token from the registration result is added as a header for the TUS
            // requests.
            client.AdditionalHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);

            // chunkSize 5242880 is 5 × 1024 × 1024 bytes, sent as upload metadata.
            var metadata = new[]
            {
                ("name", sourceFileInfo.Filename),
                ("contentType", "text/xml"),
                ("chunkSize", "5242880")
            };
            // The upload resource is created once, outside the retry loop, so every retry targets
            // the same fileUrl.
            var fileUrl = await client.CreateAsync(sourceFileInfo.FmsUploadUrl, sourceFile.LongLength, cancellationToken, metadata).ConfigureAwait(false);

            // Only TaskCanceledException is retried, immediately and with no delay; any other
            // exception propagates on the first failure. With retries = 3 there are four attempts
            // before the timeout exception is thrown.
            for (var i = 0; i <= retries; i++)
            {
                try
                {
                    return await client.UploadStreamAsync(fileUrl, sourceFile, 5d, cancellationToken);
                }
                catch (TaskCanceledException taskEx)
                {
                    if (i == retries)
                    {
                        throw new Exception($"PostFileTusProtocolCapiApi jobId/fmsFileId {sourceFileInfo.JobId}/{sourceFileInfo.FileId}: {taskEx.Message} - Request Timeout");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// PostFileFmsCapiApiAsync
        /// </summary>
        private async Task<object> PostFileFmsCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                object result = null;

                using (var formContent = new MultipartFormDataContent())
                {
                    // The whole file goes in one POST to FmsPostMultipartUrl. A null URL becomes
                    // "", which the Uri constructor rejects, so the outer catch reports it like
                    // any other failure.
                    var uri = new Uri(sourceFileInfo.FmsPostMultipartUrl ?? "");

                    using (var fileContentStream = new ByteArrayContent(sourceFile))
                    {
                        fileContentStream.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

                        // The form field is named "file" and Path.GetFileName drops any directory
                        // part, so "docs/a.xml" is posted as "a.xml".
                        formContent.Add(fileContentStream, "file", Path.GetFileName(sourceFileInfo.Filename));

                        using (var client = new HttpClient
                        {
                            DefaultRequestHeaders = { { "sastoken", sourceFileInfo.FmsSASToken } }
                        })
                        {
                            var response = await client.PostAsync(uri, formContent, cancellationToken).ConfigureAwait(false);

                            if (response.IsSuccessStatusCode)
                            {
                                await response.Content.ReadAsStringAsync().ContinueWith(x =>
                                {
                                    result = JsonConvert.DeserializeObject<SourceFile>(x.Result);
                                }, cancellationToken);
                            }
                            else
                            {
                                // On failure the response body is read into the exception message
                                // before the content is disposed.
                                var reason = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                                response.Content?.Dispose();

                                throw new HttpRequestException($"{sourceFileInfo.FmsUploadUrl} failed with a status code : {response.StatusCode} " +
                                $"and response content: {reason}");

                            }

                            // On success the HttpResponseMessage itself is returned.
                            return response;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the HttpRequestException above, is rethrown as a plain
                // Exception whose message holds the job id and the original message.
                throw new Exception($"PostFileFmsCapiApiAsync jobId/requestId {sourceFileInfo.JobId}: {e.Message}");
            }
        }
        #endregion
    }
}
