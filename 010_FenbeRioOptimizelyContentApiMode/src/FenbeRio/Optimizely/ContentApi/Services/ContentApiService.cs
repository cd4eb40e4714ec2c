using System.IO;
using System.Threading.Tasks;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Repositories;
using FenbeRio.Optimizely.ContentApi.Helper;


namespace FenbeRio.Optimizely.ContentApi.Services
{
    public class ContentApiService : IContentApiService
    {
        private readonly IContentApiRepository _contentApiRepository;

        /// <summary>
        /// Provide content api service methods
        /// </summary>
        /// <param name="apiSetting">apiSetting value</param>
        public ContentApiService(ApiSetting apiSetting)
        {
            _contentApiRepository = new ContentApiRepository(apiSetting.RestUrl);
        }

        /// <summary>
        /// Get access token
        /// </summary>
        /// <param name="setting">setting value</param>
        /// <returns>Task Token</returns>
        public async Task<Token> GetAccessToken(ApiSetting setting)
        {
            SetCredentials(setting);

            return await _contentApiRepository.GetAccessToken().ConfigureAwait(false);
        }
        public async Task<Token> GetAccessTokenAuthor2(ApiSetting setting)
        {
            SetCredentials(setting);

            return await _contentApiRepository.GetAccessTokenAuthor2().ConfigureAwait(false);
        }
        /// <summary>
        /// Get Job by jobId
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <returns>TransactionJob</returns>
        public async Task<TranslationJob> GetTransactionJob(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetTransactionJob(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Jobs
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <returns>TransactionJobs</returns>
        public async Task<TranslationJob[]> GetTransactionJobs(string accessToken)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetTransactionJobs().ConfigureAwait(false);
        }

        /// <summary>
        /// Post Job creation
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="createJob">createJob value</param>
        /// <returns>TransactionJob</returns>
        public async Task<TranslationJob> PostTransactionJob(string accessToken, CreateJob createJob)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PostTransactionJob(createJob).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete Job by jobID
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <returns>Task<bool></returns>
        public async Task<bool> DeleteTransactionJob(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.DeleteTransactionJob(jobId).ConfigureAwait(false);
        }
        public async Task<SourceContentKeyValue> PostSourceContent(string accessToken, string jobId, CreateSourceContent sourceContent)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PostSourceContent(accessToken, jobId, sourceContent).ConfigureAwait(false);
        }
        /// <summary>
        /// Get RequestsByJobID by jobId
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <returns>TranslationRequest</returns>
        public async Task<TranslationRequest> GetRequests(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetRequests(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Request
        /// </summary> 
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestId">requestId value</param>
        /// <returns>Request</returns>
        public async Task<Request> GetRequest(string accessToken, string jobId, string requestId)
        {
            SetAuthentication(accessToken);
        
            return await _contentApiRepository.GetRequest(jobId, requestId).ConfigureAwait(false);
        }

        /// <summary>
        /// Post Request
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestContent">Request KeyValue</param>
        /// <returns>Request</returns>
        public async Task<TranslationRequest> PostRequestAdd(string accessToken, string jobId, CreateRequestKeyValue requestContent)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PostRequestAdd(jobId, requestContent).ConfigureAwait(false);
        }
        public async Task<TranslationRequest> PostRequestAdds(string accessToken, string jobId, CreateRequestFileAndKeyValue requestContent)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PostRequestAdds(jobId, requestContent).ConfigureAwait(false);
        }
        /// <summary>
        /// It will Approve translated files
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestIds">requestIds value</param>
        /// <returns>Approve translated files</returns>
        public async Task<TranslationRequest> PutApproveTranslatedAssets(string accessToken, string jobId, ArrayOfRequestIds requestIds)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutApproveTranslatedAssets(jobId, requestIds).ConfigureAwait(false);
        }

        /// <summary>
        /// It will Reject translated files
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="rejectRequests"> Reject Request IdsNote.</param>
        /// <returns>Reject translated files</returns>
        public async Task<Request[]> PutRejectTranslatedAssets(string accessToken, string jobId, ArrayOfRequestIdsNote rejectRequests)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutRejectTranslatedAssets(jobId, rejectRequests).ConfigureAwait(false);
        }

        /// <summary>
        /// It will Archive job.
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestIds">requestIds value</param>
        /// <returns>archive job</returns>
        public async Task<TranslationRequest> PutJobArchive(string accessToken, string jobId, ArrayOfRequestIds requestIds)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutApproveTranslatedAssets(jobId, requestIds).ConfigureAwait(false);
        }

        /// <summary>
        /// It will UnArchive job.
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="rejectRequests"> Reject Request IdsNote.</param>
        /// <returns>unarchived job</returns>
        public async Task<Request[]> PutJobUnArchive(string accessToken, string jobId, ArrayOfRequestIdsNote rejectRequests)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutRejectTranslatedAssets(jobId, rejectRequests).ConfigureAwait(false);
        }
        /// <summary>
        /// Post RequestAddFile
        /// </summary>
        /// <param name="accessToken">accessToken</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestAddFile">Request AddFile</param>
        /// <returns>Request</returns>
        public async Task<TranslationRequest> PostRequestAddFile(string accessToken, string jobId, CreateRequestFile requestAddFile)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PostRequestAddFile(jobId, requestAddFile).ConfigureAwait(false);
        }

        /// <summary>
        /// Post SourceFile
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="sourceFileInfo">SourceFile Info</param>
        /// <param name="sourceFile">SourceFile base 64 string</param>
        /// <param name="uploadOption">SourceFile upload option value</param>
        /// <param name="networkFolderSharePath">SourceFile network folder path</param>
        /// <returns>SourceFile</returns>
        public async Task<SourceFile> PostSourceFile(string accessToken, SourceFile sourceFileInfo, byte[] sourceFile, string uploadOption, string networkFolderSharePath)
        {
            SetAuthentication(accessToken);

            SourceFile requestPostFileResult = null;
            if (0.ToString().Equals(uploadOption))
            {

                // Tus Transloadit uploader
                requestPostFileResult = await _contentApiRepository.PostSourceFile(sourceFileInfo).ConfigureAwait(false);
                await _contentApiRepository.PostUploadTusClientFile(requestPostFileResult, sourceFile, 3);
            }

            //FMS Client Upload
            else if (1.ToString().Equals(uploadOption))
            {
                requestPostFileResult = await _contentApiRepository.PostSourceFile(sourceFileInfo).ConfigureAwait(false);
                await _contentApiRepository.FmsPostSourceFile(requestPostFileResult, sourceFile);
            }

            return requestPostFileResult;
        }

        /// <summary>
        /// Get Source File by fileId
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="fileId">fileId value</param>
        /// <returns>Source File</returns>
        public async Task<Stream> GetSourceFile(string accessToken, string jobId, string fileId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetSourceFile(jobId, fileId).ConfigureAwait(false);
        }

        /// <summary>
        /// Import xliff file and submit job to Linguist 
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="providerId">providerId value</param>
        /// <returns></returns>
        public async Task<TranslationJob> SubmitTransactionJob(string accessToken, string jobId, string providerId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.SubmitTransactionJob(jobId, providerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Submit/complete Job
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <returns></returns>
        public async Task<TranslationJob> SubmitCompleteTransactionJob(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.SubmitCompleteTransactionJob(jobId).ConfigureAwait(false);
        }
        public async Task<TranslationJob> PutJobArchive(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutJobArchive(jobId).ConfigureAwait(false);
        }
        public async Task<TranslationJob> PutJobUnArchive(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutJobUnArchive(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get translated file by by fileId
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestId">requestId value</param>
        /// <returns>Memory Stream</returns>
        public async Task<Stream> GetTranslatedFile(string accessToken, string jobId, string requestId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetTranslatedFile(jobId, requestId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get translated file by by fileId
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestId">requestId value</param>
        /// <returns>Memory Stream</returns>
        public async Task<byte[]> GetTranslatedFileAsBytes(string accessToken, string jobId, string requestId)
        {
            return Helper.Helper.ReadAsBytes(await GetTranslatedFile(accessToken, jobId, requestId).ConfigureAwait(false));
        }

        /// <summary>
        /// Get All Job Status Updates
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <returns>Array Of StatusUpdate</returns>
        public async Task<StatusUpdate[]> GetJobStatusUpdates(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetJobStatusUpdates(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get All Job StatusUpdates
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <returns>Array Of Job StatusUpdates</returns>
        public async Task<TranslationStatusUpdate> GetJobsStatusUpdates(string accessToken)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetJobsStatusUpdates().ConfigureAwait(false);
        }

        /// <summary>
        /// Acknowledge Job Status Update
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="updateId">updateId value</param>
        /// <returns>StatusUpdate</returns>
        public async Task<StatusUpdate> PutStatusupdatesAcknowledge(string accessToken, string updateId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutStatusupdatesAcknowledge(updateId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Listeners
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <returns>Listeners</returns>
        public async Task<Listener[]> GetListeners(string accessToken)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetListeners().ConfigureAwait(false);
        }
        /// <summary>
        /// Post Add Listener For Jobs Or Request
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="listenerRequest">Listener request</param>
        /// <returns>Listener</returns>
        public async Task<Listener> PostAddListenerForJobsOrRequest(string accessToken, Listener listenerRequest)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PostAddListenerForJobsOrRequest(listenerRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete Listener
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="listenerId">listenerId value</param>
        /// <returns>Listener</returns>
        public async Task<Listener> DeleteListener(string accessToken, string listenerId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.DeleteListener(listenerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Listener
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="listenerId">listenerId value</param>
        /// <returns>Listener</returns>
        public async Task<Listener> GetListener(string accessToken, string listenerId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetListener(listenerId).ConfigureAwait(false);
        }
        /// <summary>
        /// Update Listener For Jobs Or Request
        /// </summary>
        /// <returns>listener</returns>
        public async Task<Listener> PutListener(string accessToken, Listener listener)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.PutListener(listener).ConfigureAwait(false);
        }
        /// <summary>
        /// Get Translation Content
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="requestId">requestId value</param>
        /// <returns>Array Of Translation Content</returns>
        public async Task<TranslationContent[]> GetTranslationContent(string accessToken, string jobId, string requestId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetTranslationContent(jobId, requestId).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Translation Memory
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">Job Id</param>
        /// <param name="createRequestUpdateTM">TM content</param>
        public async Task PutTranslationMemory(string accessToken, string jobId,
            CreateRequestUpdateTM createRequestUpdateTM)
        {
            SetAuthentication(accessToken);

            await _contentApiRepository.PutTranslationMemory(jobId, createRequestUpdateTM).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Providers
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <returns>Array Of Providers</returns>
        public async Task<Provider[]> GetProviders(string accessToken)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetProviders().ConfigureAwait(false);
        }
        /// <summary>
        /// Get TranslationProviders
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <returns>To get TranslationProviders</returns>
        public async Task<TranslationProvider> GetTranslationProviders(string accessToken)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetTranslationProviders().ConfigureAwait(false);
        }

        /// <summary>
        /// Add Support Asset To Job
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="jobId">jobId value</param>
        /// <param name="createSupportAsset">Support Asset</param>
        /// <returns>Support Asset</returns>
        public async Task<SupportAsset> AddSupportAssetToJob(string accessToken, string jobId, CreateSupportAsset createSupportAsset)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.AddSupportAssetToJob(jobId, createSupportAsset).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Provider
        /// </summary>
        /// <param name="accessToken">accessToken value</param>
        /// <param name="providerId">providerId value</param>
        /// <returns>Provider</returns>
        public async Task<Provider> GetProvider(string accessToken, string providerId)
        {
            SetAuthentication(accessToken);

            return await _contentApiRepository.GetProvider(providerId).ConfigureAwait(false);
        }
        private void SetCredentials(ApiSetting credentialsInfo)
        {
            _contentApiRepository.SetCredentialsAsync(credentialsInfo);
        }
        private void SetAuthentication(string accessToken)
        {
            _contentApiRepository.SetAuthentication(accessToken);
        }

        public void SetAuthentications(string accessToken)
        {
            _contentApiRepository.SetAuthentication(accessToken);
        }
    }
}
