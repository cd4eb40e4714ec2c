/*
 * Declares the service layer callers use for the translation-job API. Its members mirror the
 * repository's, but the two token calls take an ApiSetting. Every other member, SetAuthentications
 * included, takes an access token as its first argument, so a caller first gets a Token and then
 * passes its access token into each call. It adds members the repository lacks, such as
 * GetTranslatedFileAsBytes and an upload that takes an upload option and a network share path.
 */
using System.IO;
using System.Threading.Tasks;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Repositories;
using FenbeRio.Optimizely.ContentApi.Helper;

namespace FenbeRio.Optimizely.ContentApi.Services
{
    /// <summary>
    /// The public members of ContentApiService, the form it is registered and injected under.
    /// </summary>
    public interface IContentApiService
    {
        /// <summary>
        /// Two routes to a token, each given the settings directly rather than through a separate
        /// credentials call as on the repository.
        /// </summary>
        Task<Token> GetAccessToken(ApiSetting setting);
        Task<Token> GetAccessTokenAuthor2(ApiSetting setting);
        Task<TranslationJob> GetTransactionJob(string accessToken, string jobId);
        Task<TranslationJob[]> GetTransactionJobs(string accessToken);
        Task<TranslationJob> PostTransactionJob(string accessToken, CreateJob createJob);
        Task<bool> DeleteTransactionJob(string accessToken, string jobId);
        Task<SourceContentKeyValue> PostSourceContent(string accessToken, string jobId, CreateSourceContent sourceContent);
        Task<TranslationRequest> GetRequests(string accessToken, string jobId);
        Task<Request> GetRequest(string accessToken, string jobId, string requestId);
        Task<TranslationRequest> PostRequestAdd(string accessToken, string jobId, CreateRequestKeyValue requestContent);
        Task<TranslationRequest> PostRequestAdds(string accessToken, string jobId, CreateRequestFileAndKeyValue requestContent);
        Task<TranslationRequest> PutApproveTranslatedAssets(string accessToken, string jobId, ArrayOfRequestIds requestIds);
        Task<Request[]> PutRejectTranslatedAssets(string accessToken, string jobId, ArrayOfRequestIdsNote rejectRequests);
        /// <summary>
        /// Overloads the job-level PutJobArchive further down. This form also takes request ids and
        /// returns a TranslationRequest instead of the job, so the argument list alone decides
        /// which one a call reaches.
        /// </summary>
        Task<TranslationRequest> PutJobArchive(string accessToken, string jobId, ArrayOfRequestIds requestIds);
        /// <summary>
        /// Overloads the job-level PutJobUnArchive further down. This form takes request ids with
        /// notes and returns requests rather than the job.
        /// </summary>
        Task<Request[]> PutJobUnArchive(string accessToken, string jobId, ArrayOfRequestIdsNote rejectRequests);
        Task<TranslationRequest> PostRequestAddFile(string accessToken, string jobId, CreateRequestFile requestAddFile);
        /// <summary>
        /// Unlike the repository's PostSourceFile, this takes the file's bytes as well, together
        /// with an upload option and a network share path.
        /// </summary>
        Task<SourceFile> PostSourceFile(string accessToken, SourceFile sourceFileInfo, byte[] sourceFile, string uploadOption, string networkFolderSharePath);
        Task<Stream> GetSourceFile(string accessToken, string jobId, string fileId);
        Task<TranslationJob> SubmitTransactionJob(string accessToken, string jobId, string providerId);
        Task<TranslationJob> SubmitCompleteTransactionJob(string accessToken, string jobId);
        /// <summary>
        /// The job-level archive call, matching the repository's PutJobArchive(jobId) apart from
        /// the token argument.
        /// </summary>
        Task<TranslationJob> PutJobArchive(string accessToken, string jobId);
        Task<TranslationJob> PutJobUnArchive(string accessToken, string jobId);
        Task<Stream> GetTranslatedFile(string accessToken, string jobId, string requestId);
        /// <summary>
        /// Has no repository counterpart. It returns the translated file as bytes, where
        /// GetTranslatedFile returns a Stream.
        /// </summary>
        Task<byte[]> GetTranslatedFileAsBytes(string accessToken, string jobId, string requestId);
        Task<StatusUpdate[]> GetJobStatusUpdates(string accessToken, string jobId);
        /// <summary>
        /// Takes no job id, unlike GetJobStatusUpdates above, and returns a single
        /// TranslationStatusUpdate rather than an array.
        /// </summary>
        Task<TranslationStatusUpdate> GetJobsStatusUpdates(string accessToken);
        Task<StatusUpdate> PutStatusupdatesAcknowledge(string accessToken, string updateId);
        Task<Listener[]> GetListeners(string accessToken);
        Task<Listener> PostAddListenerForJobsOrRequest(string accessToken, Listener listenerRequest);
        Task<Listener> DeleteListener(string accessToken, string listenerId);
        Task<Listener> GetListener(string accessToken, string listenerId);
        Task<Listener> PutListener(string accessToken, Listener listener);
        Task<TranslationContent[]> GetTranslationContent(string accessToken, string jobId, string requestId);
        Task PutTranslationMemory(string accessToken, string jobId, CreateRequestUpdateTM createRequestUpdateTM);
        Task<Provider[]> GetProviders(string accessToken);
        Task<TranslationProvider> GetTranslationProviders(string accessToken);
        Task<SupportAsset> AddSupportAssetToJob(string accessToken, string jobId, CreateSupportAsset createSupportAsset);
        Task<Provider> GetProvider(string accessToken, string providerId);
        /// <summary>
        /// The service's counterpart of the repository's SetAuthentication, taking the token as an
        /// argument.
        /// </summary>
        void SetAuthentications(string accessToken);
    }
}
