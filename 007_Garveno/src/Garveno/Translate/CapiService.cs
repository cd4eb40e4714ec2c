/*
 * Wraps the translation provider's job API. Before each call it reads the first Workspace under
 * the root page, builds client-credential settings and stores a freshly fetched access token in
 * the shared CapiApiConstant.Token. Job, request, support asset, submit and approve calls then
 * send JSON through IApiService to relative paths from ICapiUrlService. Source files are uploaded
 * in two steps: a file record is registered on the job, and its returned upload URL and SAS token
 * drive a tus or multipart upload. Rejection goes through a separate ContentApiService and only
 * logs its outcome.
 */
using FenbeRio.EPiServer.Constants;
using Garveno.Translate.Helpers;
using Garveno.Translate.Models.Enum;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using EPiServer;
using EPiServer.Find.Cms;
using EPiServer.Shell.Web.Mvc;
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using EPiServer.Core;
using FenbeRio.Common.Services;
using SyneRex.ContentApi.Helper.TusClient;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Services;
using EPiServer.Shell.Services.Rest;
using SyneRex.ContentApi.Interfaces;
using FenbeRio.Dto;
using FenbeRio.EPiServer.Backup;
using Newtonsoft.Json;

namespace Garveno.Translate
{
    public class CapiService : ICapiService
    {
        private readonly IApiService _apiService;
        private readonly ICapiUrlService _capiUrlService;
        private readonly IContentRepository _contentRepository;
        private readonly Log4NetLogger _logger;

        public CapiService(IApiService apiService,
            ICapiUrlService capiUrlService,
            IContentRepository contentRepository)
        {
            _apiService = apiService;
            _capiUrlService = capiUrlService;
            _contentRepository = contentRepository;
            _logger = new Log4NetLogger("Garveno");
        }

        /// <summary>
        /// Uses the first Workspace child of the root page, so GetWorkspaceSetting receives null
        /// when none exists. A null response or an empty access token sets the shared token to null
        /// rather than keeping the previous one, so later requests do not reuse an old token.
        /// </summary>
        public async Task SetTokenCapiApiAsync(CancellationToken cancellationToken = default)
        {
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var apiSetting = GetWorkspaceSetting(workspace);
            var authenResponse = await new ContentApiService(apiSetting).GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);
            if (authenResponse == null || string.IsNullOrEmpty(authenResponse.AccessToken))
            {
                CapiApiConstant.Token = null;

                return;
            }
            CapiApiConstant.Token = authenResponse;
        }

        /// <summary>
        /// Refreshes the shared token, then returns the TranslationJob that IApiService builds from
        /// the response.
        /// </summary>
        public async Task<TranslationJob> PostJobCapiApiAsync(PostJobRequestDto jobRequest, CancellationToken cancellationToken = default)
        {
            var postUserUrl = _capiUrlService.GetPostJobUrl();

            _logger.LogInfoLion("Starting Setting Token Success!!!");

            await SetTokenCapiApiAsync().ConfigureAwait(false);
            _logger.LogInfoLion("PostJobCapiApiAsync: " + (string.IsNullOrEmpty(CapiApiConstant.Token?.AccessToken) ? "no token" : "token acquired"));

            return await _apiService.SendPostRequestAsync<TranslationJob, PostJobRequestDto>(postUserUrl, jobRequest, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the registered file record, or null for Asset and any unlisted option, in which
        /// case nothing is sent. For Tus and Fms the file is registered on the job first, because
        /// the returned record carries the upload URL, SAS token and IDs that the upload step
        /// needs.
        /// </summary>
        public async Task<SourceFile> PostSourceFileCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, StorageUploadSetting uploadOption, string networkFolderSharePath, CancellationToken cancellationToken = default)
        {
            SourceFile requestPostFileResult = null;

            switch (uploadOption)
            {
                case StorageUploadSetting.Tus:
                    requestPostFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken).ConfigureAwait(false);
                    // Passing 3 allows up to four tus upload attempts.
                    await PostFileTusProtocolCapiApiAsync(requestPostFileResult, sourceFile, 3, cancellationToken).ConfigureAwait(false);
                    break;
                case StorageUploadSetting.Fms:
                    requestPostFileResult = await AddFileToJobCapiApiAsync(sourceFileInfo, cancellationToken).ConfigureAwait(false);
                    await PostFileFmsCapiApiAsync(requestPostFileResult, sourceFile, cancellationToken).ConfigureAwait(false);
                    break;
                case StorageUploadSetting.Asset:
                default:
                    break;
            }

            return requestPostFileResult;
        }

        private async Task<SourceFile> AddFileToJobCapiApiAsync(SourceFile sourceFileInfo, CancellationToken cancellationToken = default)
        {
            // The loop runs i = 0..3, so four attempts in all, with a one-second wait after each
            // failed one. The last failure is rethrown as a plain Exception that carries the file
            // name and job ID.
            var retries = 3;

            for (var i = 0; i <= retries; i++)
            {
                try
                {
                    // The token is refreshed on every attempt, so an expired token does not fail
                    // all of the retries.
                    await SetTokenCapiApiAsync().ConfigureAwait(false);
                    var url = $"jobs/{sourceFileInfo.JobId}/sourcefiles?fileName={Uri.EscapeDataString(sourceFileInfo.Filename)}";
                    var file = await _apiService.SendPostRequestAsync<SourceFile, SourceFile>(url, null, cancellationToken).ConfigureAwait(false);

                    // A null response counts as a failure and takes the same retry path as a
                    // thrown exception.
                    if (file == null)
                    {
                        throw new Exception(
                            $"AddFileToJobCapiApiAsync can not post Initiates uploading filename {sourceFileInfo.Filename}, jobId {sourceFileInfo.JobId}");
                    }

                    // The requested file name replaces the one in the response, and the upload
                    // step later sends it as the upload name.
                    file.Filename = sourceFileInfo.Filename;

                    return file;
                }
                catch (TaskCanceledException tce)
                {
                    if (i == retries)
                    {
                        throw new Exception(
                            $"AddFileToJobCapiApiAsync Cancel exception --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {tce.Message}");
                    }
                }
                catch (Exception e)
                {
                    if (i == retries)
                    {
                        throw new Exception(
                            $"AddFileToJobCapiApiAsync --> file name: {sourceFileInfo.Filename}, jobId/requestId {sourceFileInfo.JobId}: {e.Message}");
                    }
                }

                // The delay observes the token. A cancellation during the wait therefore leaves
                // the loop as a TaskCanceledException, not as the wrapped error.
                await Task.Delay(1000, cancellationToken);
            }

            return null;
        }

        private async Task<object> PostFileTusProtocolCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3, CancellationToken cancellationToken = default)
        {
            // The SAS token from the registered file is added to every tus request. The upload
            // resource is created once before the loop, so each retry sends to the same file URL.
            var tusClient = new TusClient();

            tusClient.AdditionalHeaders.Add("sastoken", sourceFileInfo.FmsSASToken);
            object result;

            // Declares the full byte length up front, with a chunk size of 5 * 1024 * 1024 =
            // 5,242,880 bytes and content type text/xml.
            var fileUrl = await tusClient.CreateAsync(sourceFileInfo.FmsUploadUrl, sourceFile.Length, cancellationToken, ("name", sourceFileInfo.Filename), ("contentType", "text/xml"), ("chunkSize", $"{5 * 1024 * 1024}")).ConfigureAwait(false);

            // Only TaskCanceledException is retried, at once and without a delay; any other
            // exception leaves the method immediately. With retries = 3, the fourth timeout
            // throws.
            for (var i = 0; i <= retries; i++)
            {
                try
                {
                    result = await tusClient.UploadStreamAsync(fileUrl, sourceFile, 5.0, cancellationToken);
                }
                catch (TaskCanceledException tce)
                {
                    if (i == retries)
                    {
                        throw new Exception($"PostFileTusProtocolCapiApi jobId/fmsFileId {sourceFileInfo.JobId}/{sourceFileInfo.FileId}: {tce.Message} - Request Timeout");
                    }

                    continue;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Sends the whole byte array as one multipart part named file, with the name cut to its
        /// last path segment, so a/b/page.xml is sent as page.xml. Any failure, including a
        /// non-success status, is rethrown as an Exception whose message carries the job ID.
        /// </summary>
        private async Task<object> PostFileFmsCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, CancellationToken cancellationToken = default)
        {
            try
            {
                object result = null;
                using var formDataContent = new MultipartFormDataContent();
                // A null multipart URL becomes an empty string, which the Uri constructor rejects,
                // so the error surfaces through the catch below.
                var uri = new Uri(sourceFileInfo.FmsPostMultipartUrl ?? "");
                var byteArrayContent = new ByteArrayContent(sourceFile);
                byteArrayContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                formDataContent.Add(byteArrayContent, "file", System.IO.Path.GetFileName(sourceFileInfo.Filename));
                using var httpClient = new HttpClient
                {
                    DefaultRequestHeaders = { { "sastoken", sourceFileInfo.FmsSASToken } }
                };
                using var response = await httpClient.PostAsync(uri, formDataContent, cancellationToken).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync().ContinueWith(x =>
                    {
                        result = JsonConvert.DeserializeObject<SourceFile>(x.Result);
                    }, cancellationToken);
                }
                else
                {
                    // The error body is read before the content is disposed, so it can be included
                    // in the exception text.
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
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
        /// The job ID fills the requests/add path, and the token is refreshed before the post.
        /// </summary>
        public async Task<TranslationRequest> PostRequestCapiApiAsync(string jobId, CreateRequestFileAndKeyValue requestContent, CancellationToken cancellationToken = default)
        {
            var postJobUrl = _capiUrlService.GetPostRequestUrl(jobId);

            await SetTokenCapiApiAsync().ConfigureAwait(false);

            return await _apiService.SendPostRequestAsync<TranslationRequest, CreateRequestFileAndKeyValue>(postJobUrl, requestContent, cancellationToken).ConfigureAwait(false);
        }

        public async Task<SupportAsset> PostSupportAssetsCapiApiAsync(string jobId, CreateSupportAsset createSupportAsset, CancellationToken cancellationToken = default)
        {
            var url = _capiUrlService.GetPostSupportAssetUrl(jobId);

            await SetTokenCapiApiAsync().ConfigureAwait(false);

            return await _apiService.SendPostRequestAsync<SupportAsset, CreateSupportAsset>(url, createSupportAsset, cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteJobCapiApiAsync(string jobID, CancellationToken cancellationToken = default)
        {
            await SetTokenCapiApiAsync().ConfigureAwait(false);

            await _apiService.SendDeleteRequestAsync(jobID, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The provider ID is wrapped in a Provider body for the submit call.
        /// </summary>
        public async Task<TranslationJob> PutSubmitJobCapiApiAsync(string jobId, string providerId, CancellationToken cancellationToken = default)
        {
            var provider = new Provider
            {
                ProviderId = providerId
            };

            var url = _capiUrlService.GetPutSubmitJobUrl(jobId);

            await SetTokenCapiApiAsync().ConfigureAwait(false);

            return await _apiService.SendPutRequestAsync<TranslationJob, Provider>(url, provider, cancellationToken).ConfigureAwait(false);
        }

        public async Task<TranslationRequest> PutApproveRequestCapiApiAsync(string jobId, ArrayOfRequestIds dto, CancellationToken cancellationToken = default)
        {
            var url = _capiUrlService.GetPutApproveRequestUrl(jobId);

            await SetTokenCapiApiAsync().ConfigureAwait(false);

            return await _apiService.SendPutRequestAsync<TranslationRequest, ArrayOfRequestIds>(url, dto, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// Builds its own ContentApiService from ConnectorHelper's access settings for the first
        /// workspace and sends the shared token from the most recent refresh. Errors are logged and
        /// swallowed, so a caller cannot tell whether the rejection reached the service.
        /// </summary>
        public async Task PutRejectRequestCapiApiAsync(string jobId, List<string> failRequests, CancellationToken cancellationToken = default)
        {
            var connectorService = new ContentApiService(await ConnectorHelper.GetApiAccessSetting(_contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault()).ConfigureAwait(false));

            try
            {
                await connectorService.PutRejectTranslatedAssets(CapiApiConstant.Token.AccessToken, jobId, new ArrayOfRequestIdsNote
                {
                    RequestIds = failRequests
                }).ConfigureAwait(false);
                _logger.LogInfoLion("Send reject request Success!!!");
            }
            catch (Exception ex)
            {
                _logger.LogErrorLion("Send reject request failed!!!", ex);
            }
        }

        /// <summary>
        /// Each value comes from the workspace when it is non-empty; otherwise it comes from the
        /// appSettings key formed by WorkspaceSetting.Name followed by that field's constant. A
        /// null workspace takes every value from appSettings. The combined
        /// settings are stored in the shared CapiApiConstant.ApiSettingGlobal, which CapiUrlService
        /// reads for its base URL.
        /// </summary>
        public ApiSetting GetWorkspaceSetting(Workspace workspace)
        {
            var clientId = !string.IsNullOrEmpty(workspace?.ClientId) ? workspace.ClientId : ConfigurationManager.AppSettings[$"{WorkspaceSetting.Name}{WorkspaceSetting.ClientId}"];
            var clientSecret = !string.IsNullOrEmpty(workspace?.ClientSecret) ? workspace.ClientSecret : ConfigurationManager.AppSettings[$"{WorkspaceSetting.Name}{WorkspaceSetting.ClientSecret}"];
            var restUrl = !string.IsNullOrEmpty(workspace?.RestUrl) ? workspace.RestUrl : ConfigurationManager.AppSettings[$"{WorkspaceSetting.Name}{WorkspaceSetting.RestUrl}"];
            var oAuthRestUrl = !string.IsNullOrEmpty(workspace?.OAuthRestUrl) ? workspace.OAuthRestUrl : ConfigurationManager.AppSettings[$"{WorkspaceSetting.Name}{WorkspaceSetting.OAuthUrl}"];

            CapiApiConstant.ApiSettingGlobal = new ApiSetting
            {
                Client_Id = clientId,
                Client_Secret = clientSecret,
                RestUrl = restUrl,
                OAuthRestUrl = oAuthRestUrl,
                Grant_Type = "client_credentials"
            };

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
