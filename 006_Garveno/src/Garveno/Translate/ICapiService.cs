/*
 * Declares the calls to a remote translation API: getting a token, creating a job, uploading
 * source files, adding requests and support assets, submitting the job to a provider, approving or
 * rejecting requests, and deleting the job. Every call after job creation names the job by a
 * string id. Each method is async and takes an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenbeRio.Dto;
using FenbeRio.Optimizely.ContentApi.Models;

namespace Garveno.Translate;

public interface ICapiService
{
    Task SetTokenCapiApiAsync(CancellationToken cancellationToken = default);
    Task<TranslationJob> PostJobCapiApiAsync(PostJobRequestDto jobRequest, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes both the file metadata and its raw bytes, plus an upload option and a network share
    /// path that goes with that option.
    /// </summary>
    Task<SourceFile> PostSourceFileCapiApiAsync(SourceFile sourceFileInfo, byte[] sourceFile, StorageUploadSetting.Setting uploadOption, string networkFolderSharePath, CancellationToken cancellationToken = default);
    Task<TranslationRequest> PostRequestCapiApiAsync(string jobId, CreateRequestFileAndKeyValue requestContent, CancellationToken cancellationToken = default);
    Task<SupportAsset> PostSupportAssetsCapiApiAsync(string jobId, CreateSupportAsset createSupportAsset, CancellationToken cancellationToken = default);
    Task DeleteJobCapiApiAsync(string jobID, CancellationToken cancellationToken = default);
    Task<TranslationJob> PutSubmitJobCapiApiAsync(string jobId, string providerId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Approval takes a wrapped array of request ids, while rejection below takes a plain list of
    /// id strings.
    /// </summary>
    Task<TranslationRequest> PutApproveRequestCapiApiAsync(string jobId, ArrayOfRequestIds dto, CancellationToken cancellationToken = default);
    Task PutRejectRequestCapiApiAsync(string jobId, List<string> failRequests, CancellationToken cancellationToken = default);
}
