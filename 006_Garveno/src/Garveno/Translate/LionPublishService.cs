/*
 * Publishes the target-language common drafts of each selected asset, records each asset's outcome
 * on the asset, and then updates and saves the job. PublishContentsOfJobAsync walks the assets,
 * asks GetPublishableContents for each asset's content references, and publishes them through the
 * content repository. Failures are collected per asset and do not stop the loop. After the loop,
 * any failure while publishing a content aborts with CannotPublishJobException before the job is
 * changed. Otherwise the job's publish request is cleared, completion is optionally reported to
 * the translation service, and the job is saved with a status taken from its child assets.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    /// <summary>
    /// Keeps no per-call state in fields. Everything about a run lives in locals and in the job and
    /// assets passed in.
    /// </summary>
    public class LionPublishService : ILionPublishService
    {
        private readonly IContentRepository _contentRepository;
        private readonly IContentVersionRepository _contentVersionRepository;
        private readonly ILogger _logger;

        public LionPublishService(
            IContentRepository contentRepository,
            IContentVersionRepository contentVersionRepository,
            ILogger<LionPublishService> logger)
        {
            _contentRepository = contentRepository;
            _contentVersionRepository = contentVersionRepository;
            _logger = logger;
        }

        /// <summary>
        /// Asset objects are changed in place and are not saved by this method. Only the job is
        /// saved, at the end, and only when no content failed to publish.
        /// </summary>
        public async Task PublishContentsOfJobAsync(string lang, List<TranslationProjectAsset> writeableAssets, TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken = default)
        {
            var hasErrors = false;
            var successAssets = 0;

            foreach (var writeableAsset in writeableAssets)
            {
                // A non-empty lang limits the run to assets whose mapped target language equals
                // it. For example, lang "de" skips an asset whose target maps to "fr". A null or
                // empty lang processes every asset.
                if (!string.IsNullOrEmpty(lang) && LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) != lang)
                {
                    continue;
                }
                // Reset on each run so that the lists reflect only this attempt.
                writeableAsset.PublishedContents = new ContentArea();
                writeableAsset.FailedPublishContents = new ContentArea();
                var countSaveContent = 0;
                var errors = new List<Exception>();
                var contentReferences = new List<ContentReference>();
                // A failure while building the reference list marks the asset as errored but does
                // not set hasErrors, so on its own it does not abort the job.
                try
                {
                    contentReferences = GetPublishableContents(writeableAsset, writeableJob);
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                }

                foreach (var contentReference in contentReferences.ToList())
                {
                    // This check runs outside the try. Empty, missing or deleted contents count
                    // as neither success nor failure.
                    if (ContentReference.IsNullOrEmpty(contentReference) || !_contentRepository.TryGet<IContent>(contentReference, out var existingContent) || existingContent.IsDeleted)
                    {
                        continue;
                    }

                    try
                    {
                        // When Publishable is "1", the source-language common draft must already
                        // be published. If it is not, the thrown exception is recorded as a
                        // failure for this reference.
                        if (writeableJob.Publishable == "1" && _contentVersionRepository.LoadCommonDraft(contentReference, writeableJob.SourceLanguage).Status != VersionStatus.Published)
                        {
                            throw new OnlyPublishIfSourceContentPublishedException();
                        }

                        var contentVersionCommondDraft = _contentVersionRepository.LoadCommonDraft(contentReference, writeableAsset.EPiServerTargetLanguage);
                        // Without a usable target-language common draft there is nothing to
                        // publish, so the reference is skipped silently.
                        if (contentVersionCommondDraft == null || ContentReference.IsNullOrEmpty(contentVersionCommondDraft.ContentLink) || !contentVersionCommondDraft.IsCommonDraft)
                        {
                            continue;
                        }

                        // Publishes a writable clone of the draft version. ForceNewVersion makes
                        // the save create a new version, and AccessLevel.NoAccess requires no
                        // access rights for the save.
                        var content = _contentRepository.Get<ContentData>(contentVersionCommondDraft.ContentLink).CreateWritableClone() as IContent;
                        _contentRepository.Save(content, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);

                        writeableAsset.PublishedContents ??= new ContentArea();
                        // Records the reference being processed, not the draft's versioned link.
                        writeableAsset.PublishedContents.Items.Add(new ContentAreaItem { ContentLink = contentReference });
                        countSaveContent++;
                    }
                    catch (Exception ex)
                    {
                        // Any failure for a content, including the source-not-published rule, sets
                        // hasErrors for the whole job and lists the reference as failed.
                        hasErrors = true;
                        errors.Add(ex);
                        writeableAsset.FailedPublishContents ??= new ContentArea();
                        writeableAsset.FailedPublishContents.Items.Add(new ContentAreaItem { ContentLink = contentReference });
                    }
                }

                // An errored asset is set back to Imported rather than Published, and all of its
                // messages are merged into one string with AddTop.
                if (errors.Any())
                {
                    var errorMessage = string.Empty;
                    foreach (var exception in errors)
                    {
                        errorMessage = errorMessage.AddTop(exception.Message);
                    }
                    writeableAsset.IsError = true;
                    writeableAsset.AssetStatus = AssetEnum.Imported;
                    writeableAsset.ServiceErrorMessage = errorMessage;

                    _logger.LogErrorLion(writeableAsset, new AggregateException(errors), "Publish Asset Failed!!!");
                }
                else if (countSaveContent == 0)
                {
                    writeableAsset.AssetStatus = AssetEnum.Published;
                    writeableAsset.IsError = false;
                    _logger.LogInfoLion(writeableAsset, "No Content Published!!!");
                }
                else
                {
                    writeableAsset.AssetStatus = AssetEnum.Published;
                    writeableAsset.IsError = false;
                    writeableAsset.PublishedDate = DateTime.Now.ToUniversalTime();
                    successAssets++;
                    _logger.LogInfoLion(writeableAsset, "Publish Asset Success!!!");
                }
            }

            // Thrown before any job field changes, so DoPublish and DoPublishLanguage keep their
            // values and the job is not saved.
            if (hasErrors)
            {
                throw new CannotPublishJobException();
            }

            writeableJob.DoPublish = null;
            writeableJob.DoPublishLanguage = string.Empty;
            writeableJob.Error = false;
            // Any exception raised while reporting completion is logged and swallowed, and the job
            // save below still runs.
            if (workspace.SendCompletedJob == true)
            {
                try
                {
                    FenbeRio.Optimizely.ContentApi.Models.ApiSetting _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);

                    // Replaced further down by the status computed from the child assets before
                    // the job is saved.
                    writeableJob.Status = (int)AssetEnum.Published;
                    var _instanceContentApiService = new FenbeRio.Optimizely.ContentApi.Services.ContentApiService(_apiSetting);
                    FenbeRio.Optimizely.ContentApi.Models.TranslationRequest requests = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, writeableJob.JobId);
                    // Approves every request returned for the job. The job is submitted as
                    // complete only when the approval call returns a non-null response.
                    FenbeRio.Optimizely.ContentApi.Models.ArrayOfRequestIds arrayOfRequestIds = new FenbeRio.Optimizely.ContentApi.Models.ArrayOfRequestIds() { RequestIds = requests.Embedded.Requests.Select(x => x.RequestId).ToList() };
                    var rs = await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider, writeableJob.JobId, arrayOfRequestIds).ConfigureAwait(false);

                    if (rs != null)
                    {
                        FenbeRio.Optimizely.ContentApi.Models.TranslationJob translationJob = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, writeableJob.JobId).ConfigureAwait(false);
                        if (translationJob != null)
                        {
                            writeableJob.TranslationServiceStatus = translationJob?.StatusCode;
                        }
                    }
                    _logger.LogInfoLion(writeableJob, "Submit Complete Job Success!!!");
                }
                catch
                {
                    var messageTemp = "Submit Complete Job Failed!!!";
                    _logger.LogErrorLion(writeableJob, messageTemp);
                }
            }

            if (successAssets == 0)
            {
                _logger.LogInfoLion(writeableJob, "No Asset Published!!!");
            }
            else
            {
                _logger.LogInfoLion(writeableJob, "Publish Job Success!!!");
            }

            // Reads the job's child assets from the repository, using the in-memory asset passed in
            // for any child it matches. The job status becomes the lowest
            // numeric AssetStatus among them, so one Imported and one Published child give
            // whichever of the two has the smaller value. If there are no children, Min throws
            // InvalidOperationException.
            var childs = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => writeableAssets.FirstOrDefault(w => !ContentReference.IsNullOrEmpty(w.ContentLink) && w.ContentLink.ID == x.ContentLink.ID) ?? x).ToList();
            writeableJob.Status = childs.Min(s => (int)s.AssetStatus);
            // SkipValidation skips validation when the job is saved, and ForceNewVersion stores
            // the save as a new version.
            _contentRepository.Save(writeableJob, SaveAction.SkipValidation | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Returns ItemRef first, then successfully imported contents that are neither ItemRef nor
        /// listed as failed, matching on ID only. Example: ItemRef 10, success {10, 12, 15} and
        /// failed {15} give [10, 12]. A null ItemRef matches no ID, so every success passes that
        /// filter.
        /// </summary>
        private static List<ContentReference> GetPublishableContents(TranslationProjectAsset writeableAsset, TranslationProject writeableJob)
        {
            var returnValue = new List<ContentReference>();
            if (!ContentReference.IsNullOrEmpty(writeableAsset.ItemRef))
            {
                returnValue.Add(writeableAsset.ItemRef);
            }

            if (writeableAsset.SuccessImportedContents != null && writeableAsset.SuccessImportedContents.Items.Any())
            {
                foreach (var contentReference in writeableAsset.SuccessImportedContents.Items.Where(a => !ContentReference.IsNullOrEmpty(a.ContentLink) && a.ContentLink.ID != writeableAsset.ItemRef?.ID).Select(a => a.ContentLink).ToList())
                {
                    if (writeableAsset.FailedImportedContents == null || !writeableAsset.FailedImportedContents.Items.Any(i => !ContentReference.IsNullOrEmpty(i.ContentLink) && i.ContentLink.ID == contentReference.ID))
                    {
                        returnValue.Add(contentReference);
                    }
                }
            }

            return returnValue;
        }
    }
}
