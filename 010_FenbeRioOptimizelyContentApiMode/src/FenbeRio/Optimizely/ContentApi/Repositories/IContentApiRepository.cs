/*
 * Declares the repository's calls on a translation-job web API. They cover tokens, creating,
 * submitting, archiving and deleting jobs, adding and reviewing requests, moving source and
 * translated files, status updates, listeners and providers. PostSourceContent is the only method
 * that takes an access token. The rest depend, by these signatures, on credentials and a token
 * handed over earlier through SetCredentialsAsync and SetAuthentication.
 */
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
    /// <summary>
    /// The public members of ContentApiRepository, the form it is registered and injected under.
    /// </summary>
    public interface IContentApiRepository
    {
        /// <summary>
        /// Returns nothing despite its name. The two token calls below take no arguments, so by
        /// these signatures they rely on the settings passed here.
        /// </summary>
        void SetCredentialsAsync(ApiSetting credentialsInfo);
        /// <summary>
        /// The job, request, file, listener and provider calls take no token, so by these
        /// signatures this must be called before them.
        /// </summary>
        void SetAuthentication(string accessToken);
        Task<Token> GetAccessToken();
        Task<Token> GetAccessTokenAuthor2();
        Task<TranslationJob> PostTransactionJob(CreateJob createJob);
        Task<TranslationJob> SubmitTransactionJob(string jobId, string providerId);
        Task<TranslationJob> SubmitCompleteTransactionJob(string jobId);
        Task<TranslationJob> GetTransactionJob(string jobId);
        Task<TranslationJob[]> GetTransactionJobs();
        Task<bool> DeleteTransactionJob(string jobId);
        /// <summary>
        /// The one call in this interface that takes an access token as an argument.
        /// </summary>
        Task<SourceContentKeyValue> PostSourceContent(string accessToken, string jobId, CreateSourceContent sourceContent);
        Task<TranslationJob> PutJobArchive(string jobId);
        Task<TranslationJob> PutJobUnArchive(string jobId);
        Task<TranslationRequest> GetRequests(string jobId);
        Task<Request> GetRequest(string jobId, string requestId);
        Task<TranslationRequest> PostRequestAdd(string jobId, CreateRequestKeyValue requestContent);
        /// <summary>
        /// Like PostRequestAdd, but its content type covers files as well as key-value pairs.
        /// </summary>
        Task<TranslationRequest> PostRequestAdds(string jobId, CreateRequestFileAndKeyValue requestContent);
        Task<TranslationRequest> PostRequestAddFile(string jobId, CreateRequestFile requestAddFile);
        Task<TranslationRequest> PutApproveTranslatedAssets(string jobId, ArrayOfRequestIds requestIds);
        /// <summary>
        /// Unlike the approve call above, this returns the affected requests as an array rather
        /// than a TranslationRequest.
        /// </summary>
        Task<Request[]> PutRejectTranslatedAssets(string jobId, ArrayOfRequestIdsNote rejectRequests);
        Task<SourceFile> PostSourceFile(SourceFile sourceFileInfo);
        /// <summary>
        /// retries is 3 when the caller leaves it out. The result is typed object, so a caller must
        /// cast it to use it.
        /// </summary>
        Task<object> PostUploadTusClientFile(SourceFile sourceFileInfo, byte[] sourceFile, int retries = 3);
        /// <summary>
        /// One of three upload forms here: PostSourceFile takes only the file's description, while
        /// this call and PostUploadTusClientFile also take its bytes.
        /// </summary>
        Task<object> FmsPostSourceFile(SourceFile sourceFileInfo, byte[] sourceFile);
        Task<Stream> GetSourceFile(string jobId, string fileId);
        Task<Stream> GetTranslatedFile(string jobId, string requestId);
        Task<StatusUpdate[]> GetJobStatusUpdates(string jobId);
        Task<TranslationStatusUpdate> GetJobsStatusUpdates();
        Task<StatusUpdate> PutStatusupdatesAcknowledge(string updateId);
        Task<Listener[]> GetListeners();
        Task<Listener> PostAddListenerForJobsOrRequest(Listener listenerRequest);
        Task<Listener> DeleteListener(string listenerId);
        Task<Listener> GetListener(string listenerId);
        Task<Listener> PutListener(Listener listener);
        Task<TranslationContent[]> GetTranslationContent(string jobId, string requestId);
        Task PutTranslationMemory(string jobId, CreateRequestUpdateTM createRequestUpdateTM);
        Task<Provider[]> GetProviders();
        Task<TranslationProvider> GetTranslationProviders();
        Task<Provider> GetProvider(string providerId);
        Task<SupportAsset> AddSupportAssetToJob(string jobId, CreateSupportAsset createSupportAsset);
    }
}
