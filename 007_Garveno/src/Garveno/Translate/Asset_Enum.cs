/*
 * Declares the asset lifecycle enum, string constants for auto-publish options and a UI hint, and
 * an environment enum. It also declares the service contracts of the translation workflow: generic
 * HTTP calls, CAPI job calls and their URL builders, environment lookup, job editing and error
 * handling. Further contracts cover sending, importing, publishing and cancelling jobs, plus
 * validation, serialization and content-tree queries. Most async members take a CancellationToken
 * that defaults to one that cannot be cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Core;
using Garveno.Translate.Xml;
using SyneRex.ContentApi.Models;
using FenbeRio.Dto;
using FenbeRio.EPiServer.Workspace.Models.Enum;

namespace Garveno.Translate
{
    /// <summary>
    /// Values run 0 to 8 in declared order, so inserting a member shifts every later one; the
    /// Description text is what a description lookup shows.
    /// </summary>
    public enum AssetEnum
    {
        /// <summary>
        /// Draft.
        /// </summary>
        [Description("Draft")]
        Draft,
        /// <summary>
        /// Sending.
        /// </summary>
        [Description("Sending")]
        Sending,
        /// <summary>
        /// In translation.
        /// </summary>
        [Description("In Translation")]
        InTranslation,
        /// <summary>
        /// Ready for import.
        /// </summary>
        [Description("Ready for import")]
        ReadyForImport,
        /// <summary>
        /// Importing.
        /// </summary>
        [Description("Importing")]
        Importing,
        /// <summary>
        /// Imported.
        /// </summary>
        [Description("Imported")]
        Imported,
        /// <summary>
        /// Publishing.
        /// </summary>
        [Description("Publishing")]
        Publishing,
        /// <summary>
        /// Published.
        /// </summary>
        [Description("Published")]
        Published,
        /// <summary>
        /// Cancelled.
        /// </summary>
        [Description("Cancelled")]
        Cancelled,

    }

    public static class AutoPublishOptions
    {
        /// <summary>
        /// The option values are whole sentences, so a comparison must match the text exactly,
        /// including case.
        /// </summary>
        public const string AnyLang = "When any language is imported";

        public const string AllLang = "When all languages are imported";
    }

    public static class CmsUiHints
    {
        /// <summary>
        /// A UI hint key whose value equals its name.
        /// </summary>
        public const string ExactTime = "ExactTime";
    }

    /// <summary>
    /// Four environments with implicit values 0 to 3.
    /// </summary>
    public enum VeltatiaEnvironment
    {
        Development,
        Integration,
        Preproduction,
        Production
    }


    /// <summary>
    /// Generic HTTP client contract. Each send method takes a URL; the post and put methods also
    /// take a body of type E and return a T. SetClient takes an optional base URL that defaults to
    /// null.
    /// </summary>
    public interface IApiService
    {
        Task<T> SendPostRequestAsync<T, E>(string apiUrl, E apiDto, CancellationToken cancellationToken = new CancellationToken());

        Task SendDeleteRequestAsync(string apiUrl, CancellationToken cancellationToken = new CancellationToken());

        Task<T> SendPutRequestAsync<T, E>(string apiUrl, E apiDto, CancellationToken cancellationToken = new CancellationToken());

        void SetClient(string baseUrl = null);
    }

    /// <summary>
    /// Contract for CAPI job calls: setting a token, creating a job, uploading a source file with
    /// its bytes, upload setting and share path, adding requests and support assets, submitting to
    /// a provider, approving or rejecting requests, and deleting a job.
    /// </summary>
    public interface ICapiService
    {
        Task SetTokenCapiApiAsync(CancellationToken cancellationToken = new CancellationToken());

        Task<TranslationJob> PostJobCapiApiAsync(PostJobRequestDto jobRequest, CancellationToken cancellationToken = new CancellationToken());

        Task<SourceFile> PostSourceFileCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile,
            StorageUploadSetting uploadOption, string networkFolderSharePath,
            CancellationToken cancellationToken = new CancellationToken());

        Task<TranslationRequest> PostRequestCapiApiAsync(string jobId, CreateRequestFileAndKeyValue requestContent, CancellationToken cancellationToken = new CancellationToken());

        Task<SupportAsset> PostSupportAssetsCapiApiAsync(string jobId, CreateSupportAsset createSupportAsset, CancellationToken cancellationToken = new CancellationToken());

        Task DeleteJobCapiApiAsync(string jobID, CancellationToken cancellationToken = new CancellationToken());

        Task<TranslationJob> PutSubmitJobCapiApiAsync(string jobId, string providerId, CancellationToken cancellationToken = new CancellationToken());

        Task<TranslationRequest> PutApproveRequestCapiApiAsync(string jobId, ArrayOfRequestIds dto, CancellationToken cancellationToken = new CancellationToken());

        Task PutRejectRequestCapiApiAsync(string jobId, List<string> failRequests, CancellationToken cancellationToken = new CancellationToken());

    }

    /// <summary>
    /// Builds the CAPI endpoint URLs; every builder except the post-job one needs a job id.
    /// </summary>
    public interface ICapiUrlService
    {
        string GetPostJobUrl();

        string GetPostRequestUrl(string jobId);

        string GetPostSupportAssetUrl(string jobId);

        string GetPutSubmitJobUrl(string jobId);

        string GetPutApproveRequestUrl(string jobId);
    }

    /// <summary>
    /// Environment lookup, returned either as a VeltatiaEnvironment value or as a yes/no check
    /// against a given name.
    /// </summary>
    public interface IDxpApplicationContextService
    {
        /// <summary>
        /// Get the veltatia environment
        /// </summary>
        /// <returns></returns>
        VeltatiaEnvironment GetCurrentEnvironment();

        /// <summary>
        /// Check current environment is same one
        /// </summary>
        /// <param name="env">env</param>
        /// <returns></returns>
        bool IsSameEnvironment(string env);
    }

    /// <summary>
    /// Job editing contract. The clone and create methods take an integer job id, a name and a
    /// creator, and return a ResultModel. The delete methods are the only async members, and they
    /// take no cancellation token.
    /// </summary>
    public interface ILionEditorService
    {
        ResultModel CloneJob(int jobid, string jobName, string creator);

        ResultModel CreateJob(int jobid, string jobName, string creator);

        void ArchiveJobs(ListArchiveParams data);
        void ArchiveJob(ArchiveParam job);

        Task DeleteJobAsync(int jobId);
        Task DeleteJobsAsync(ListJobsDto data);
        void AddContentToProject(int projectId, ContentData contentData);
    }

    /// <summary>
    /// One error handler per workflow stage, each taking the job id and the exception raised.
    /// </summary>
    public interface ILionHandleErrorService
    {
        void HandleSendJobError(int jobId, Exception e);

        void HandleImportJobError(int jobId, Exception e);

        void HandlePublishJobError(int jobId, Exception e);
    }

    /// <summary>
    /// Runs a job through its stages; import and publish work per language code.
    /// </summary>
    public interface ILionJobService
    {
        Task SendJobAsync(int jobId, CancellationToken cancellationToken = new CancellationToken());

        Task ImportJobAsync(int jobId, string lang, CancellationToken cancellationToken = new CancellationToken());

        Task PublishJobAsync(int jobId, string lang, CancellationToken cancellationToken = new CancellationToken());

        Task CancelJobAsync(int jobId, CancellationToken cancellationToken = new CancellationToken());
    }

    /// <summary>
    /// Synchronous checks run before send, import and publish, and the last two also take the
    /// project's asset list; the send permission check is async.
    /// </summary>
    public interface ILionJobValidatorService
    {
        bool IsJobValidToSend(TranslationProject job, Workspace workspace);

        bool IsJobValidToImport(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> translationProjectAssets);

        bool IsJobValidToPublish(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> translationProjectAssets);

        Task<bool> IsAllowSendToTranslation(TranslationProject job, CancellationToken cancellationToken = new CancellationToken());
    }

    /// <summary>
    /// Page serialization takes its list by ref, so the implementation can replace the caller's
    /// list and not only change its contents.
    /// </summary>
    public interface ILionSerializerService
    {
        IAssetDtoType SerializePageWithNestedContents(IContent latestVersionContent, TranslationProject job, Workspace workspace, ref List<IContent> shouldOnlyBlocksBeChooseSpecific);

        IAssetDtoType SerializeBlockWithNestedContents(IContent latestVersionContent, TranslationProject job, Workspace workspace);
    }

    /// <summary>
    /// Content-tree queries, plus saving property restrictions and listing projects by a query
    /// string.
    /// </summary>
    public interface ILionStorageService
    {
        List<IContent> GetNestedContents(IContentData contentData, LanguageSelector languageSelector, List<IContent> results = null);


        IList<TreeNode> GetDescendentAndRelatedContentNodes(int id, int jobId, string option = null);

        IList<TreeNode> GetRelatedContentNodes(int id, int jobId, string option = null);

        /// <summary>
        /// Get current node collection of dto object, 
        /// </summary>
        /// <param name="id">content id</param>
        /// <returns>collection object</returns>
        IList<LionTypeNodeModel> GetTreePropertyTypeNodes(int id);

        void SaveRestrictProperties(LionJobRequestDto dto);

        IList<FenbeRio.EPiServer.Workspace.RestStores.Models.TranslationProjectModel> GetListTranslationProjectModel(string query);
    }
}
