using SyneRex.ContentApi.Common.Exceptions;
using SyneRex.ContentApi.Repositories;
using SyneRex.ContentApi.Models;
using System.Threading.Tasks;
using System.IO;
using SyneRex.ContentApi.Helper;
using FenbeRio.Common.Enumerators;
using FenbeRio.Common.Services;
using FenbeRio.Common.Internals;
using System;
using FenbeRio.Common.Exceptions;

namespace SyneRex.ContentApi.Services
{
    /// <summary>
    /// Represents the content API service.
    /// </summary>
    /// <seealso cref="IContentApiService" />
    public class ContentApiService : IContentApiService
    {
        #region Private Fields
        private readonly IContentApiRepository _contentApiRepository; // Private member
        #endregion Private Fields

        #region Constructor
        public ContentApiService(ApiSetting apiSetting)
        {
            _contentApiRepository = new ContentApiRepository(apiSetting.RestUrl);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentApiService"/> class with Garveno log.
        /// </summary>
        /// <param name="apiSetting">The API setting.</param>
        /// <param name="garvenoLogService">The garveno log service.</param>
        public ContentApiService(ApiSetting apiSetting, GarvenoLogService garvenoLogService)
        {
            _contentApiRepository = new ContentApiRepository(apiSetting.RestUrl, garvenoLogService);
            _contentApiRepository = new ContentApiRepository(apiSetting.RestUrl, garvenoLogService);
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <returns></returns>
        public async Task<Token> GetAccessToken(ApiSetting setting)
        {
            await _contentApiRepository.SetCredentialsAsync(setting).ConfigureAwait(false);
            return await _contentApiRepository.GetAccessToken().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the token for author2 authentication.
        /// </summary>
        /// <param name="setting">Setting that contains authorization information</param>
        /// <returns></returns>
        public async Task<Token> GetAccessTokenAuthor2(ApiSetting setting)
        {
            await _contentApiRepository.SetCredentialsAsync(setting).ConfigureAwait(false);
            return await _contentApiRepository.GetAccessTokenAuthor2().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translation job.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns>
        /// TranslationJob Object.
        /// All Available Status Codes:
        /// 2240 The job has been created 
        /// 2245 Adding support assets to the job 
        /// 2255 The job has been submitted
        /// 2260 The job has been sent to a provider
        /// 2270 The job has been received by a provider
        /// 2280 The job has been accepted by a provider
        /// 2300 The job has been submitted for review
        /// 2305 In review
        /// 2310 The job has been completed
        /// 2320 The job file is being exported
        /// 2339 Job has been archived
        /// 2340 An error occurred while creating the job
        /// 2341 An error occurred after the job was submitted to the provider
        /// 2345 The job has been cancelled
        /// 2346 An error occurred while exporting the job file
        /// </returns>
        public async Task<TranslationJob> GetTransactionJob(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetTransactionJob(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translation jobs.
        /// </summary>
        /// <returns> TranslationJob[] Object.</returns>
        public async Task<TranslationJob[]> GetTransactionJobs(string accessToken)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetTransactionJobs().ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the transaction job.
        /// </summary>
        /// <param name="createJob">The creates job.</param>
        /// <returns> A newly created TranslationJob Object.</returns>
        public async Task<TranslationJob> PostTransactionJob(string accessToken, CreateJob createJob)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PostTransactionJob(createJob).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the transaction job.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns> true/false value of the job .</returns>
        public async Task<bool> DeleteTransactionJob(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.DeleteTransactionJob(jobId).ConfigureAwait(false);
        }


        /// <summary>
        /// Create raw XML or String Content.
        /// </summary>
        /// <param name="sourceContent">Content as a string( raw XML used for xliff).</param>
        /// <returns> SourceContentKeyValue Object with the key and value pair .</returns>
        public async Task<SourceContentKeyValue> PostSourceContent(string accessToken, string jobId, CreateSourceContent sourceContent)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PostSourceContent(accessToken, jobId, sourceContent).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translation requests.
        /// </summary>
        /// <returns> TranslationRequest[] Object.</returns>
        public async Task<TranslationRequest> GetRequests(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetRequests(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translation request.
        /// </summary>
        /// <param name="requestId">The request identifier.</param>
        /// <returns> Request Object </returns> 
        public async Task<Request> GetRequest(string accessToken, string jobId, string requestId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetRequest(jobId, requestId).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the translation request using key-value pairs.
        /// </summary>
        /// <param name="requestContent">Required content for making the translation request</param>
        /// <returns> TranslationRequest[] Object with the key value pairs. </returns>
        public async Task<TranslationRequest> PostRequestAdd(string accessToken, string jobId, CreateRequestKeyValue requestContent)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PostRequestAdd(jobId, requestContent).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the translation request without using key-value pairs.
        /// </summary>
        /// <param name="requestContent">TranslationRequest[] Object </param>
        /// <returns></returns>
        public async Task<TranslationRequest> PostRequestAdds(string accessToken, string jobId, CreateRequestFileAndKeyValue requestContent)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PostRequestAdds(jobId, requestContent).ConfigureAwait(false);
        }

        /// <summary>
        /// Approves the translated assets.       
        /// </summary>
        /// <param name="requestIds">The request identifiers.</param>
        /// <returns></returns>
        public async Task<TranslationRequest> PutApproveTranslatedAssets(string accessToken, string jobId, ArrayOfRequestIds requestIds)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutApproveTranslatedAssets(jobId, requestIds).ConfigureAwait(false);
        }

        /// <summary>
        /// Rejects the translated assets.
        /// </summary>
        /// <param name="rejectRequests">The request identifiers and note.</param>
        /// <returns></returns>
        public async Task<Request[]> PutRejectTranslatedAssets(string accessToken, string jobId, ArrayOfRequestIdsNote rejectRequests)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutRejectTranslatedAssets(jobId, rejectRequests).ConfigureAwait(false);
        }

        /// <summary>
        /// Archive the translated assets.
        /// </summary>
        /// <param name="jobId">The job Id.</param>
        /// <returns></returns>
        public async Task<TranslationRequest> PutJobArchive(string accessToken, string jobId, ArrayOfRequestIds requestIds)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutApproveTranslatedAssets(jobId, requestIds).ConfigureAwait(false);
        }
        /// <summary>
        /// UnArchive the translated assets.
        /// </summary>
        /// <param name="jobId">The job Id.</param>
        /// <returns></returns>
        public async Task<Request[]> PutJobUnArchive(string accessToken, string jobId, ArrayOfRequestIdsNote rejectRequests)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutRejectTranslatedAssets(jobId, rejectRequests).ConfigureAwait(false);
        }
        /// <summary>
        /// Adds the translation request.
        /// </summary>
        /// <param name="jobId">The job identifier, where request/requests will be added</param>
        /// <param name="requestAddFile">RequestAddFile Object containing documents for creating translation request.  
        /// Its a form based structure where file uploaded shoulb be a multi-part mime type containing the fileobject, requestGroupName and resultFormat 
        /// requestGroupName should have the following options 
        /// 1. If the request file is a xliff file then use requestGroupName as XLIFF-Files for creating the request.
        /// 2. If the request file is a regular file then use requestGroupName as Regular-Files for creating a request
        /// 3. If the request file is a zip file then use the requestGroupName as Zip-Files for creating a request
        /// resultFormat has the following options 
        /// 1. XLIFF-Files
        /// 2. Regular-Files
        /// 3. Zip-Files
        /// fileContent - fileData which contains the data of the file in base 64 string.
        /// </param>
        /// <returns>TranslationRequest Object with the requests created.</returns>       
        /// Request file example for XLIFF 
        /// requestGroupName - "XLIFF-Files"
        /// resultFormat - "XLIFF-Files"
        /// Request file example for Regular files 
        /// requestGroupName - "Regular-Files"
        /// resultFormat - "Regular-Files"
        /// Request file example for Zip files 
        /// requestGroupName - "Zip-Files"
        /// resultFormat - "Zip-Files"
        public async Task<TranslationRequest> PostRequestAddFile(string accessToken, string jobId, CreateRequestFile requestAddFile)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PostRequestAddFile(jobId, requestAddFile).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the source file.
        /// </summary>
        /// <param name="sourceFileInfo">The source file information.</param>
        /// <param name="sourceFile"> The context of the file.</param>
        /// <param name="uploadOption">The upload option. Values allowed, {Default,Write to FMS file System,Use my network share folder.}</param>
        /// <returns> SourceFile Object Containing the UploadUrl from where the file can be uploaded and a unique id .</returns>
        public async Task<SourceFile> PostSourceFile(string accessToken, SourceFile sourceFileInfo, byte[] sourceFile, string uploadOption, string networkFolderSharePath)
        {
            SetAuthentication(accessToken);
            SourceFile requestPostFileResult = null;
            // Default upload option
            if (((int)ContentApiUploadOptions.Default).ToString().Equals(uploadOption))
            {
                requestPostFileResult = await _contentApiRepository.PostSourceFile(sourceFileInfo).ConfigureAwait(false);
                await _contentApiRepository.PostUploadTusClientFile(requestPostFileResult, sourceFile, 3);
            }
            // Write to FMS file system upload option
            else if (((int)ContentApiUploadOptions.WritetoFMSfileSystem).ToString().Equals(uploadOption))
            {
                requestPostFileResult = await _contentApiRepository.PostSourceFile(sourceFileInfo).ConfigureAwait(false);
                await _contentApiRepository.FmsPostSourceFile(requestPostFileResult, sourceFile);
            }

            return requestPostFileResult;
        }

        /// <summary>
        /// Gets the source file.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="fileId">The file identifier.</param>
        /// <returns></returns>
        public async Task<Stream> GetSourceFile(string accessToken, string jobId, string fileId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetSourceFile(jobId, fileId).ConfigureAwait(false);
        }

        /// <summary>
        /// Submits the transaction job.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="providerId">provider Identifier value fetched from GetProviders API call.</param>
        /// <returns></returns>
        public async Task<TranslationJob> SubmitTransactionJob(string accessToken, string jobId, string providerId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.SubmitTransactionJob(jobId, providerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Submits the complete transaction job.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns></returns>
        public async Task<TranslationJob> SubmitCompleteTransactionJob(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.SubmitCompleteTransactionJob(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// To archive the job
        /// </summary>
        /// <param name="jobId">JobId that needs to be archived.</param>
        /// <returns></returns>
        public async Task<TranslationJob> PutJobArchive(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutJobArchive(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// UnArchive the job
        /// </summary>
        /// <param name="jobId">JobId that needs to be UnArchived.</param>
        /// <returns></returns>
        public async Task<TranslationJob> PutJobUnArchive(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutJobUnArchive(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translated file.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns> A Stream Object containing the file .</returns>
        public async Task<Stream> GetTranslatedFile(string accessToken, string jobId, string requestId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetTranslatedFile(jobId, requestId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translated file as bytes.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns></returns>
        public async Task<byte[]> GetTranslatedFileAsBytes(string accessToken, string jobId, string requestId)
        {
            return Helper.Helper.ReadAsBytes(await GetTranslatedFile(accessToken, jobId, requestId).ConfigureAwait(false));
        }

        /// <summary>
        /// Gets the job status updates.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns> StatusUpdate Object of all the updates happened for the jobId. </returns>
        public async Task<StatusUpdate[]> GetJobStatusUpdates(string accessToken, string jobId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetJobStatusUpdates(jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translation status updates for last five minutes.
        /// </summary>
        /// <returns> StatusUpdate Object of all the updates happened for the last five minutes.</returns>
        public async Task<TranslationStatusUpdate> GetJobsStatusUpdates(string accessToken)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetJobsStatusUpdates().ConfigureAwait(false);
        }

        /// <summary>
        /// Puts the status updates acknowledge.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        /// <returns></returns>
        public async Task<StatusUpdate> PutStatusupdatesAcknowledge(string accessToken, string updateId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutStatusupdatesAcknowledge(updateId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the listeners.
        /// </summary>
        /// <returns>Listener[] Object </returns>
        public async Task<Listener[]> GetListeners(string accessToken)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetListeners().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the listeners for jobs.
        /// </summary>
        /// <param name="listenerRequest">The listener request.</param>
        /// <returns></returns>
        public async Task<Listener> PostAddListenerForJobsOrRequest(string accessToken, Listener listenerRequest)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PostAddListenerForJobsOrRequest(listenerRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the listener.
        /// </summary>
        /// <param name="listenerId">The listener identifier.</param>
        /// <returns></returns>
        public async Task<Listener> DeleteListener(string accessToken, string listenerId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.DeleteListener(listenerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the listener.
        /// </summary>
        /// <param name="listenerId">The listener identifier.</param>
        /// <returns></returns>
        public async Task<Listener> GetListener(string accessToken, string listenerId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetListener(listenerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the listener.
        /// </summary>
        /// <param name="listener">The listener.</param>
        /// <returns></returns>
        public async Task<Listener> PutListener(string accessToken, Listener listener)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.PutListener(listener).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the translation content.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns></returns>
        public async Task<TranslationContent[]> GetTranslationContent(string accessToken, string jobId, string requestId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetTranslationContent(jobId, requestId).ConfigureAwait(false);
        }

        /// <summary>
        /// Puts the translation memory.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="createRequestUpdateTM">The create request update tm.</param>
        public async Task PutTranslationMemory(string accessToken, string jobId,
            CreateRequestUpdateTM createRequestUpdateTM)
        {
            SetAuthentication(accessToken);
            await _contentApiRepository.PutTranslationMemory(jobId, createRequestUpdateTM).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the providers.
        /// </summary>
        /// <returns> Provider[] Object </returns>
        public async Task<Provider[]> GetProviders(string accessToken)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetProviders().ConfigureAwait(false);
        }

        /// <summary>
        /// Get the translation provider.
        /// </summary>
        /// <returns></returns>
        public async Task<TranslationProvider> GetTranslationProviders(string accessToken)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetTranslationProviders().ConfigureAwait(false);
        }
        /// <summary>
        /// Add support asset to job.
        /// </summary>
        /// <param name="jobId">The job Id.</param>
        /// <param name="createSupportAsset">Support asset details.</param>
        /// <returns></returns>
        public async Task<SupportAsset> AddSupportAssetToJob(string accessToken, string jobId, CreateSupportAsset createSupportAsset)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.AddSupportAssetToJob(jobId, createSupportAsset).ConfigureAwait(false);
        }
        #endregion Public Methods
        /// <summary>
        /// Gets the provider by provider identifier.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <param name="providerId">The provider identifier.</param>
        /// <returns>Provider Object </returns>
        public async Task<Provider> GetProvider(string accessToken, string providerId)
        {
            SetAuthentication(accessToken);
            return await _contentApiRepository.GetProvider(providerId).ConfigureAwait(false);
        }

        #region General Methods
        /// <summary>
        /// Sets the credentials.
        /// </summary>
        private void SetCredentials(ApiSetting credentialsInfo)
        {
            _contentApiRepository.SetCredentialsAsync(credentialsInfo);
        }

        /// <summary>
        /// Sets the authentication.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        private void SetAuthentication(string accessToken)
        {
            _contentApiRepository.SetAuthentication(accessToken);
        }

        /// <summary>
        /// Sets the authentications.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        public void SetAuthentications(string accessToken)
        {
            _contentApiRepository.SetAuthentication(accessToken);
        }
        #endregion General Methods
    }
}
