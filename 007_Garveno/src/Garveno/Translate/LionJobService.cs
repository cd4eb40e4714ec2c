/*
 * Drives a translation job, stored as CMS content, through send, import, publish and cancel
 * against a remote translation API. SendJobAsync marks the job as sending and validates it. It
 * then starts, without awaiting, either a copy-only path or a path that creates the remote job,
 * posts one XML source file and request per target language, uploads support files and submits the
 * job. ImportJobAsync and PublishJobAsync pick the job's child asset records by status and
 * optional language and move them to a transitional status. They then hand the assets to
 * background methods that write target-language drafts from downloaded XML or publish those
 * drafts, and each ends by setting the job status to the lowest asset status.
 * CreateLanguageBranchAndCopy is the shared property-copy routine used by both the copy-only path
 * and the import path. A static per-job semaphore table keeps two sends of the same job in one
 * process from running their remote calls at the same time.
 */
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Serialization;
using EPiServer.Framework.Serialization.Json;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.Routing;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Services;
using FenbeRio.Common;
using FenbeRio.Dto;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using Garveno.Translate.Xml;
using Polly;
using Serilog;
using System;
using FenbeRio.Optimizely.Workspace.Helpers;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Task = System.Threading.Tasks.Task;
using StringExtension = Garveno.Translate.StringExtension;
using System.IO;
using System.Xml;
using FenbeRio.EPiServer.Workspace.Models;
using System.Xml.Linq;

namespace Garveno.Translate
{
    /// <summary>
    /// Each save in this class passes AccessLevel.NoAccess, so the repository checks no permission
    /// of the current user; most job and asset saves combine ForceCurrentVersion with
    /// SkipValidation, which overwrites the current version in place without running validation.
    /// </summary>
    public partial class LionJobService : ILionJobService
    {
        /// <summary>
        /// One semaphore per job content ID is kept while a send is in progress. The table is
        /// static, so it is shared by every instance of the service, and each access to it is made
        /// under a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, SemaphoreSlim> _jobSemaphores = new Dictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Number of sends that hold or await each job's semaphore, kept under the same lock.
        /// </summary>
        private static readonly Dictionary<string, int> _jobSemaphoreUsers = new Dictionary<string, int>();

        private readonly ILionStorageService _lionStorageService;
        private readonly ILionEditorService _lionEditorService;
        private readonly ILionJobValidatorService _lionJobValidatorService;
        private readonly ILionSerializerService _lionSerializerService;
        private readonly IContentRepository _contentRepository;
        private readonly IBuildHelpers _buildHelpers;
        private readonly IContentTypeRepository _contentTypeRepository;
        /// <summary>
        /// The logger is created here with a fixed name rather than injected, so every instance
        /// writes to the same logger category.
        /// </summary>
        private readonly Log4NetLogger _logger;
        private readonly ISiteDefinitionRepository _siteDefinitionRepository;
        private readonly ICapiService _capiService;
        private readonly IContentVersionRepository _contentVersionRepository;
        private readonly IObjectSerializer _objectSerializer;
        private readonly IUrlResolver _urlResolver;
        private readonly IBlobFactory _blobFactory;
        private readonly IObjectSerializerFactory _objectSerializerFactory;
        private readonly IContentLoader _contentLoader;
        private readonly IDxpApplicationContextService _dxpApplicationContextService;

        /// <summary>
        /// The service type sent in every job creation request to the remote API.
        /// </summary>
        private const string _contentApiServiceType = "Translate File";
        /// <summary>
        /// The file type declared for each uploaded translation XML; the file names built later end
        /// in ".xml" to match.
        /// </summary>
        private const string _translationFileExtension = "xml";
        /// <summary>
        /// The field is static but is assigned in every constructor call, so the most recently
        /// built service's serializer is the one all instances use.
        /// </summary>
        private static XmlSerializer _wrappedAssetSerializer;

        /// <summary>
        /// Dependencies are stored as given, with no null checks; a missing dependency shows up
        /// only when the method that uses it runs.
        /// </summary>
        public LionJobService(
            ILionStorageService lionStorageService,
            ILionJobValidatorService lionJobValidatorService,
            ILionSerializerService lionSerializerService,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            IBuildHelpers buildHelpers,
            ISiteDefinitionRepository siteDefinitionRepository,
            ICapiService capiService,
            IContentVersionRepository contentVersionRepository,
            IUrlResolver urlResolver,
            IBlobFactory blobFactory,
            IObjectSerializer objectSerializer,
            IObjectSerializerFactory objectSerializerFactory,
            IContentLoader contentLoader,
            ILionEditorService lionEditorService,
            IDxpApplicationContextService dxpApplicationContextService)
        {

            _lionJobValidatorService = lionJobValidatorService;
            _lionStorageService = lionStorageService;
            _lionEditorService = lionEditorService;
            _lionSerializerService = lionSerializerService;
            _dxpApplicationContextService = dxpApplicationContextService;

            _logger = new Log4NetLogger("garveno");
            _contentRepository = contentRepository;
            _buildHelpers = buildHelpers;
            _contentTypeRepository = contentTypeRepository;
            _siteDefinitionRepository = siteDefinitionRepository;
            _capiService = capiService;
            _contentVersionRepository = contentVersionRepository;
            _urlResolver = urlResolver;
            _blobFactory = blobFactory;
            _objectSerializerFactory = objectSerializerFactory;
            _objectSerializer = objectSerializer;
            _contentLoader = contentLoader;

            // The extra types let the serializer write the polymorphic members of the XML project:
            // arrays of pages and blocks, commerce nodes, links, CDATA sections and the generic
            // item/property lists. Without them, XmlSerializer throws when it meets a runtime type
            // it was not told about.
            _wrappedAssetSerializer = new XmlSerializer(typeof(Xml.TranslationProject),
                new Type[]
                {
                    typeof(Information),
                    typeof(TargetLanguages),
                    typeof(GenericString[]),
                    typeof(Page),
                    typeof(Page[]),
                    typeof(CommerceNode),
                    typeof(Block),
                    typeof(Block[]),
                    typeof(Link),
                    typeof(Link[]),
                    typeof(XmlCDataSection),
                    typeof(LionItemObject),
                    typeof(List<LionItemObject>),
                    typeof(LionItemProperty),
                    typeof(List<LionItemProperty>)
                });
        }


        #region Send
        /// <summary>
        /// Returns as soon as the background send has been scheduled: callers see completion of the
        /// validation step, not of the remote send. The job is saved as InProgress with IsSending
        /// set before validation, so a failed validation leaves that saved state behind.
        /// </summary>
        public async Task SendJobAsync(int jobId, CancellationToken cancellationToken = default)
        {
            // The job is loaded by ID alone, which gives its current version; it is then cloned
            // because content from the repository is read-only.
            var lionJob = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            var writeableJob = lionJob.CreateWritableClone() as TranslationProject;
            // The workspace is the first child of the root page whose type is Workspace.
            // FirstOrDefault yields null when there is none, and that null is passed on to the
            // validator and the send paths.
            var translationWorkspacePageRef = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            // The validator's return value is not read, so it can stop the send only by throwing,
            // before the job is saved as sending.
            _lionJobValidatorService.IsJobValidToSend(writeableJob, translationWorkspacePageRef);
            writeableJob.IsSending = true;
            writeableJob.Status = (int)ProjectStatusEnum.InProgress;
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);

            // Copy-only jobs never contact the remote API: the source values are copied straight
            // into target-language drafts.
            if (writeableJob.IsCopySourceToTarget)
            {
                // The task is not awaited; the continuation runs only when OnlyCopy faults. The
                // error fields are set only while the job's Status value is below 3, but the
                // failure is logged in every faulted case.
                OnlyCopy(writeableJob, translationWorkspacePageRef, cancellationToken).ContinueWith(t =>
                {
                    if (writeableJob.Status < 3)
                    {
                        writeableJob.Error = true;
                        writeableJob.ErrorMessage = t.Exception.Message;
                        _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    }
                    _logger.LogErrorLion(writeableJob, t.Exception, "Send Job Failed!!!");
                }, TaskContinuationOptions.OnlyOnFaulted).ConfigureAwait(
                    continueOnCapturedContext: false);
            }
            else
            {
                // Clears the error state, records the current user as creator and deletes all
                // existing child assets before a new send, so a resend starts from an empty asset
                // list.
                this.ResetJobIfResend(writeableJob);
                // Started without awaiting, with the same fault-only continuation as the copy
                // path; an early return inside SendJobAndRequestToCapiAsync is not a fault and
                // logs nothing.
                SendJobAndRequestToCapiAsync(writeableJob, translationWorkspacePageRef, cancellationToken)
                        .ContinueWith(t =>
                        {
                            if (writeableJob.Status < 3)
                            {
                                writeableJob.Error = true;
                                writeableJob.ErrorMessage = t.Exception.Message;
                                _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                            }
                            _logger.LogErrorLion(writeableJob, t.Exception, "Send Job Failed!!!");
                        }, TaskContinuationOptions.OnlyOnFaulted)
                        .ConfigureAwait(continueOnCapturedContext: false);
            }
        }


        /// <summary>
        /// Copies source content into target-language drafts for each target language without any
        /// translation step. It first rebuilds the job's content list, then creates asset records,
        /// then walks the saved assets and copies each listed item into the target branch. At the
        /// end it sets the job status to the lowest asset status and sets completion to 100
        /// percent.
        /// </summary>
        private async Task OnlyCopy(
            TranslationProject writeableJob,
            Workspace workspace,
            CancellationToken cancellationToken)
        {
            // Deduplicates the job's items by content ID and keeps the first reference seen. For
            // example, references 12, 12_5 and 40 reduce to 12 and 40, so a page listed twice with
            // different versions is copied once.
            var contentsInJob = writeableJob.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                                     .GroupBy(x => x.ContentLink.ID)
                                                                     .Select(g => g.First().ContentLink)
                                                                     .ToList();

            // The content area is replaced and rebuilt from the deduplicated list; the new list
            // reaches storage only with the job save at the end of the method.
            writeableJob.Content = new ContentArea();

            foreach (var reference in contentsInJob)
            {
                // Get, not TryGet, is used, so a reference that no longer resolves throws and
                // faults the whole copy; deleted items are only dropped from the list.
                var content = _contentRepository.Get<IContent>(reference);
                if (!content.IsDeleted)
                {
                    writeableJob.Content.Items.Add(new ContentAreaItem() { ContentLink = reference });
                }
            }

            _logger.LogInfoLion(writeableJob, "Created Job in Capi Success!!!");

            var sourceLanguageSelector = new LanguageSelector(writeableJob.SourceLanguage);

            // Each remaining item is loaded in the job's source language through a
            // LanguageSelector.
            var sourceContents = writeableJob.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                            .Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector))
                                                            .ToList();

            // With no items left, NotExistContentException is thrown and the fault continuation in
            // SendJobAsync records it.
            if (!sourceContents.Any())
            {
                throw new NotExistContentException();
            }

            // TargetLanguages is a comma-separated list such as "de,fr", which gives two passes.
            // The parts are not trimmed, so "de, fr" gives " fr" as the second code.
            var targetLanguages = writeableJob.TargetLanguages.Split(',');

            // In grouped mode, one asset per target language holds every source item; otherwise
            // there is one asset per item and language.
            if (workspace.UseGroupedAssetHandling)
            {
                foreach (var lang in targetLanguages)
                {
                    // GetDefault creates a new, unsaved asset with the job as its parent.
                    var asset = _contentRepository.GetDefault<TranslationProjectAsset>(writeableJob.ContentLink);
                    // TargetLanguage holds the code that LanguageMapping.Get returns from the
                    // workspace mapping XML, while EPiServerTargetLanguage keeps the CMS language
                    // code. The import and publish filters compare against the mapped value.
                    asset.TargetLanguage = (LanguageMapping.Get(lang, workspace.LanguageMappingXML));
                    asset.EPiServerTargetLanguage = lang;
                    // Grouped copy assets are named after the job ID, e.g. job 57 gives
                    // "copygroup_57" for every target language.
                    asset.Name = "copygroup_" + writeableJob.ContentLink.ID.ToString();
                    asset.RequestId = "No Request ID";
                    asset.AssetStatus = AssetEnum.InTranslation;

                    // The asset must be saved first so it has a reference;
                    // AddSuccessSendingContentToAsset then reloads it and fills
                    // SuccessSendContents with every source item.
                    var assetRef = _contentRepository.Save(asset, SaveAction.Save, AccessLevel.NoAccess);

                    this.AddSuccessSendingContentToAsset(assetRef, sourceContents);
                    _logger.LogInfoLion(asset, "Send Copy Success!!!");
                }
            }
            else
            {
                // Per-item assets are built in memory with their single content link and are
                // logged.
                foreach (var item in sourceContents)
                {
                    foreach (var lang in targetLanguages)
                    {
                        var asset = _contentRepository.GetDefault<TranslationProjectAsset>(writeableJob.ContentLink);
                        asset.TargetLanguage = (LanguageMapping.Get(lang, workspace.LanguageMappingXML));
                        asset.EPiServerTargetLanguage = lang;
                        asset.Name = item.Name;
                        asset.RequestId = "No Request ID";
                        asset.AssetStatus = AssetEnum.InTranslation;
                        asset.SuccessSendContents = new ContentArea();
                        asset.SuccessSendContents.Items.Add(new ContentAreaItem() { ContentLink = item.ContentLink });
                        _contentRepository.Save(asset, SaveAction.Save, AccessLevel.NoAccess);

                        _logger.LogInfoLion(asset, "Send Copy Success!!!");
                    }
                }
            }

            // Re-reads the job's saved child assets, skips empty links and clones each one so it
            // can be changed and saved again.
            var contentAssets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                                                          .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                          .Select(x => x.CreateWritableClone() as TranslationProjectAsset)
                                                          .ToList();

            // Counts the assets that had a send list and were processed; used only to choose the
            // final log message.
            var index = 0;

            foreach (var writeableAsset in contentAssets)
            {
                // Assets with no SuccessSendContents are left untouched and do not count toward
                // index.
                if (writeableAsset.SuccessSendContents != null)
                {
                    // The target selector comes from each asset's CMS language code; the source
                    // culture comes from the job.
                    var oldTargetLanguageSelector = new LanguageSelector(writeableAsset.EPiServerTargetLanguage);
                    var OriginalLanguage = CultureInfo.GetCultureInfo(writeableJob.SourceLanguage);
                    int count = 0;
                    writeableAsset.SuccessImportedContents = new ContentArea();
                    writeableAsset.FailedImportedContents = new ContentArea();

                    foreach (var item in writeableAsset.SuccessSendContents.Items)
                    {
                        // Items that cannot be loaded in the source culture are skipped without
                        // being recorded as failures.
                        if (_contentRepository.TryGet(item.ContentLink, OriginalLanguage, out IContent sourceContent))
                        {
                            // Items whose content type is marked unavailable, and deleted items,
                            // are skipped silently and not counted.
                            if (!_contentTypeRepository.Load(sourceContent.ContentTypeID).IsAvailable)
                            {
                                continue;
                            }

                            if (sourceContent.IsDeleted)
                            {
                                continue;
                            }

                            // The copy starts from the version that GetContentDataLastVersion
                            // returns for the source language.
                            var content = sourceContent.GetContentDataLastVersion<ContentData>(writeableJob.SourceLanguage);

                            // ImportOption "1" turns on merging in CopyLionContentArea, so items
                            // already in the target's content areas are kept; any other value
                            // leaves them out.
                            var isMergeProperty = writeableJob.ImportOption == "1";
                            // CreateLanguageBranch gives a new writable instance for the target
                            // language, and the unversioned Get gives the current target content.
                            // CreateLanguageBranchAndCopy uses the branch instance instead when
                            // that current content is null.
                            var oldTargetVersion = _contentRepository.CreateLanguageBranch<ContentData>(((IContent)content).ContentLink, oldTargetLanguageSelector);
                            var existContent = _contentRepository.Get<ContentData>(((IContent)content).ContentLink.ToReferenceWithoutVersion(), oldTargetLanguageSelector);

                            var writeableContent = CreateLanguageBranchAndCopy(content, oldTargetVersion, existContent, isMergeProperty, workspace, oldTargetLanguageSelector);

                            // Saved with SkipValidation only; the returned reference is then made
                            // the common draft, which is the version editors open.
                            var savedContent = _contentRepository.Save(writeableContent as IContent, SaveAction.SkipValidation, AccessLevel.NoAccess);

                            _contentVersionRepository.SetCommonDraft(savedContent);

                            // When the job is tied to a CMS project (ProjectId above zero), the
                            // new draft is also added to that project.
                            if (writeableJob.ProjectId > 0)
                                _lionEditorService.AddContentToProject(writeableJob.ProjectId, writeableContent);

                            // Records the saved draft's reference, including its version, as
                            // imported for this asset.
                            writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem() { ContentLink = savedContent });
                            count++;
                        }
                    }

                    // Saves the asset together with its SuccessImportedContents list.
                    _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);

                    // Zero copied items is not an error; it is only logged.
                    if (count == 0)
                    {
                        _logger.LogInfoLion(writeableAsset, "No Content Imported!!!");
                    }

                    // The asset is marked imported with a UTC timestamp; a later publish run
                    // selects it by this Imported status.
                    writeableAsset.IsError = false;
                    writeableAsset.AssetStatus = AssetEnum.Imported;
                    writeableAsset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                    _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    index++;

                    _logger.LogInfoLion(writeableAsset, "Import Asset Success!!!");
                }
            }

            if (index == 0)
            {
                _logger.LogInfoLion(writeableJob, "No Asset Imported!!!");
            }
            else
            {
                _logger.LogInfoLion(writeableJob, "Import Job Success!!!");
            }
            // The job status becomes the numerically lowest asset status, so the least advanced
            // asset sets the job status. With no child assets, Min throws
            // InvalidOperationException and the task faults.
            var projectAssets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                                                                              .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            writeableJob.Status = projectAssets.Min(s => (int)s.AssetStatus);
            writeableJob.PercentageCompleted = 100;
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }
        /// <summary>
        /// Performs the remote side of a send under a per-job lock. It creates the remote job,
        /// stores the returned job ID and workspace settings on the job, and prunes the content
        /// list. It then creates and uploads the per-language requests, uploads support files, and
        /// submits. The finally block releases the semaphore if it was acquired and removes its
        /// entry once no other send of the job uses it.
        /// </summary>
        private async Task SendJobAndRequestToCapiAsync(
            TranslationProject writeableJob,
            Workspace workspace,
            CancellationToken cancellationToken)
        {
            // The key is the job's content ID as a string, so all versions of one job share one
            // semaphore.
            var semaphoreKey = writeableJob.ContentLink.ID.ToString();
            SemaphoreSlim semaphore;

            // The lock guards only the get-or-add of the semaphore; the wait for it happens
            // outside the lock so other jobs are not blocked.
            lock (_jobSemaphores)
            {
                if (!_jobSemaphores.TryGetValue(semaphoreKey, out semaphore))
                {
                    // Initial and maximum count of 1 lets one send per job run at a time.
                    semaphore = new SemaphoreSlim(1, 1);
                    _jobSemaphores[semaphoreKey] = semaphore;
                }
                _jobSemaphoreUsers[semaphoreKey] = (_jobSemaphoreUsers.TryGetValue(semaphoreKey, out var users) ? users : 0) + 1;
            }

            var acquired = false;
            try
            {
                // A second send of the same job waits here until the first releases the semaphore.
                await semaphore.WaitAsync(cancellationToken);
                acquired = true;

                // The stored job is read again after entering, because a send that finished
                // meanwhile may have moved the status past InProgress. In that case nothing is
                // sent.
                var storedJob = _contentRepository.Get<TranslationProject>(writeableJob.ContentLink);
                if (storedJob.Status > (int)ProjectStatusEnum.InProgress)
                {
                    return;
                }


                var lionJob = new LionJobModel<TranslationProject>(writeableJob);

                var writeableWorkspace = workspace.CreateWritableClone() as Workspace;
                // A workspace without a fingerprint gets a new GUID, saved at once, so later sends
                // reuse the same value in the connector name.
                if (string.IsNullOrEmpty(workspace.FingerPrintValue) && writeableWorkspace != null)
                {
                    writeableWorkspace.FingerPrintValue = Guid.NewGuid().ToString();
                    _contentRepository.Save(writeableWorkspace, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                }

                // The site name is taken from the first site definition; if there is none, or it
                // has no name, the workspace's CMSName with trailing slashes removed is used, e.g.
                // "Intranet/" gives "Intranet".
                var siteName = _siteDefinitionRepository.List().ToList().FirstOrDefault()?.Name;
                if (string.IsNullOrEmpty(siteName))
                {
                    siteName = workspace.CMSName?.TrimEnd('/');
                }

                // Both collections can be null when the workspace or job has no analysis codes;
                // AddAnalysisCodeValue receives them as they are.
                var analysisCodeNames = workspace.AnalysisCodes?.Select(x => x.Name).Distinct();
                // Null entries in the job's analysis codes are dropped before mapping them to the
                // API model.
                var capiAnalysisCodes = lionJob.CurrentJob.AnalysisCode?.Where(x => x != null).Select(
                           x => new CapiAnalysisCode { Name = x.Name, Value = x.Value }).ToList();

                // ConnectorName joins the workspace fingerprint, the product word and the site
                // name, e.g. "<fingerprint> Garveno Intranet Connector". It is read from the
                // writable workspace clone, which carries either the existing or the newly saved
                // fingerprint.
                var requestModel = new PostJobRequestDto
                {
                    JobName = lionJob.CurrentJob.Name,
                    PoReference = lionJob.CurrentJob.PoReference,
                    DueDate = lionJob.CurrentJob.EndDate,
                    ShouldQuote = lionJob.CurrentJob.IsQuote,
                    ProviderId = lionJob.CurrentJob.ProviderId,
                    ConnectorName = writeableWorkspace.FingerPrintValue + " Garveno " + siteName + " Connector",
                    ConnectorVersion = ConnectorHelper.GetConnectorInfo().ConnectorVersion,
                    ServiceType = _contentApiServiceType
                };

                // Missing client, creator and special instruction values are sent as "N/A", and a
                // missing PO reference as an empty string, so every metadata key is always
                // present.
                var extendMetadata = new ExtendedMetadata
                {
                    {"Client", lionJob.CurrentJob.JobClient ?? "N/A"},
                    {"Creator", lionJob.CurrentJob.JobCreator ?? "N/A"},
                    {"SpecialInstruction", lionJob.CurrentJob.SpecialInstruction ?? "N/A"},
                    {"POReference", lionJob.CurrentJob.PoReference ?? ""}

                }.AddAnalysisCodeValue(analysisCodeNames, capiAnalysisCodes);

                requestModel.ExtendedMetadata = extendMetadata;


                // A null response or one without a job ID stops the send with
                // CannotCreateCapiJobException before the job is changed.
                var job = await _capiService.PostJobCapiApiAsync(requestModel, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (job == null || string.IsNullOrEmpty(job.JobId))
                {
                    throw new CannotCreateCapiJobException();
                }

                // Records the remote job ID and the workspace settings in force at send time on
                // the job itself; the job is not saved here but later, in SubmitJobAsync.
                writeableJob.JobId = job.JobId;
                writeableJob.UseGroupedAssetHandling = workspace.UseGroupedAssetHandling;
                writeableJob.IsIncludeGetaContent = workspace.IsIncludeGetaContent;
                writeableJob.IsCopyMediaFiles = workspace.IsCopyMediaFiles;
                writeableJob.IsCopyDocumentFiles = workspace.IsCopyDocumentFiles;
                writeableJob.SendCompletedJob = workspace.SendCompletedJob;
                writeableJob.RestrictTranslatePropertyIds = workspace.RestrictTranslatePropertyIds;
                writeableJob.RestrictCopyPropertyIds = workspace.RestrictCopyPropertyIds;
                writeableJob.TranslationServiceStatus = job.StatusCode;

                // Same deduplication by content ID as in OnlyCopy, followed by dropping deleted
                // items.
                var contentsInJob = writeableJob.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                                         .GroupBy(x => x.ContentLink.ID)
                                                                         .Select(g => g.First().ContentLink)
                                                                         .ToList();

                writeableJob.Content = new ContentArea();

                foreach (var reference in contentsInJob)
                {
                    var content = _contentRepository.Get<IContent>(reference);
                    if (!content.IsDeleted)
                    {
                        writeableJob.Content.Items.Add(new ContentAreaItem() { ContentLink = reference });
                    }
                }


                _logger.LogInfoLion(writeableJob, "Created Job in Capi Success!!!");

                // Order matters: the requests and support files must be posted to the remote job
                // before it is submitted, and each step needs the JobId stored above.
                await CreateAndSendAssetsOfJobAsync(writeableJob, workspace, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                _logger.LogInfoLion(writeableJob, "Created Requests in Capi Success!!!");

                await UploadSupportAssetsAsync(writeableJob, workspace, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                await SubmitJobAsync(writeableJob, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                _logger.LogInfoLion(writeableJob, "Send Job And Requests Success!!!");
            }
            finally
            {
                // Runs on success, failure and early return alike. The entry is removed once no
                // other send of the job holds or awaits it, so the table keeps no entry for a job
                // after its last send ends.
                if (acquired) semaphore.Release();

                lock (_jobSemaphores)
                {
                    if (--_jobSemaphoreUsers[semaphoreKey] == 0)
                    {
                        _jobSemaphores.Remove(semaphoreKey);
                        _jobSemaphoreUsers.Remove(semaphoreKey);
                    }
                }
            }
        }
        #endregion

        #region import
        /// <summary>
        /// Starts importing the downloaded translations for all target languages, or only for one
        /// mapped language code. The matching assets are moved to Importing before the background
        /// import starts, and the method returns without awaiting it.
        /// </summary>
        public async Task ImportJobAsync(int jobId, string lang, CancellationToken cancellationToken = default)
        {
            var job = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            // The workspace is found the same way as in SendJobAsync, as the first Workspace child
            // of the root page.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var writeableAssets = _contentRepository.GetChildren<TranslationProjectAsset>(job.ContentLink)
                                                                   .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                                   .Select(x => x.CreateWritableClone() as TranslationProjectAsset).ToList();
            // Validation runs before any state change; the asset clones it receives are the same
            // objects changed below.
            _lionJobValidatorService.IsJobValidToImport(job, workspace, writeableAssets);

            var writeableJob = job.CreateWritableClone() as TranslationProject;
            // An empty lang means a full import: only then is the DoImport timestamp written to
            // the job.
            if (string.IsNullOrEmpty(lang))
            {
                writeableJob.DoImport = DateTime.Now.ToUniversalTime();
                _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }

            var writeableAssetsToBeImported = new List<TranslationProjectAsset>();
            foreach (var writeableAsset in writeableAssets)
            {
                // lang is compared with the mapped code, not the CMS code. For example, if the
                // mapping gives "de-DE" for "de", passing "de-DE" selects assets whose
                // EPiServerTargetLanguage is "de".
                if (string.IsNullOrEmpty(lang) || LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) == lang)
                {
                    // Only assets in ReadyForImport are taken. Saving them as Importing right away
                    // means a second call made meanwhile does not select the same asset.
                    if (writeableAsset.AssetStatus == AssetEnum.ReadyForImport)
                    {
                        writeableAsset.AssetStatus = AssetEnum.Importing;
                        _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                        writeableAssetsToBeImported.Add(writeableAsset);
                    }
                }
            }

            // Not awaited; a fault is logged against the job without the exception object.
            ImportContentsOfJobAsync(workspace, writeableJob, writeableAssetsToBeImported, lang, cancellationToken).ContinueWith(t =>
            {
                _logger.LogErrorLion(job, "Import Job Failed!!!");
            }, TaskContinuationOptions.OnlyOnFaulted)
                    .ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        #region Publish
        /// <summary>
        /// Starts publishing the imported target drafts for all languages or one mapped language.
        /// It uses the same selection pattern as ImportJobAsync but takes assets in Imported status
        /// and moves them to Publishing.
        /// </summary>
        public async Task PublishJobAsync(int jobId, string lang, CancellationToken cancellationToken = default)
        {
            var job = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));

            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var writeableAssets = _contentRepository.GetChildren<TranslationProjectAsset>(job.ContentLink)
                                                                   .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                                   .Select(x => x.CreateWritableClone() as TranslationProjectAsset).ToList();

            _lionJobValidatorService.IsJobValidToPublish(job, workspace, writeableAssets);

            var writeableJob = job.CreateWritableClone() as TranslationProject;
            // Only a full publish, with an empty lang, writes the DoPublish timestamp to the job.
            if (string.IsNullOrEmpty(lang))
            {
                writeableJob.DoPublish = DateTime.Now.ToUniversalTime();
                _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }

            var writeableAssetsToBePublish = new List<TranslationProjectAsset>();
            foreach (var writeableAsset in writeableAssets)
            {
                if (string.IsNullOrEmpty(lang) || LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) == lang)
                {
                    // Saving the Publishing status at once keeps a second request from selecting
                    // the same asset.
                    if (writeableAsset.AssetStatus == AssetEnum.Imported)
                    {
                        writeableAsset.AssetStatus = AssetEnum.Publishing;
                        _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                        writeableAssetsToBePublish.Add(writeableAsset);
                    }
                }
            }

            // Runs in the background; a fault is logged with its exception and no job fields are
            // changed here.
            PublishContentsOfJobAsync(workspace, writeableJob, writeableAssetsToBePublish, lang, cancellationToken).ContinueWith(t =>
            {
                _logger.LogErrorLion(job, t.Exception, "Publish Job Failed!!!");
            }, TaskContinuationOptions.OnlyOnFaulted)
                    .ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion

        /// <summary>
        /// Cancellation is delegated entirely to ProjectHelper.CancelAsync with the job's
        /// reference.
        /// </summary>
        public async Task CancelJobAsync(int jobId, CancellationToken cancellationToken = default)
        {
            await ProjectHelper.CancelAsync(new ContentReference(jobId), _contentRepository, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        #region privates

        /// <summary>
        /// Imports each selected asset's downloaded XML into target drafts and sorts the assets
        /// into approved and rejected request lists. It then tells the remote API about both lists
        /// and updates the job status. One failed asset does not stop the others, but any failure
        /// makes the method throw after the notifications are scheduled.
        /// </summary>
        private async Task ImportContentsOfJobAsync(
            Workspace workspace,
            TranslationProject writeableJob,
            List<TranslationProjectAsset> writeableAssets,
            string lang,
            CancellationToken cancellationToken = default)
        {
            var approveRequests = new List<string>();
            var rejectRequests = new List<string>();
            int successAssets = 0;
            bool hasFailed = false;
            // The language filter is applied again here, although the callers pass lists already
            // filtered the same way.
            foreach (var writeableAsset in writeableAssets)
            {
                if (string.IsNullOrEmpty(lang) || LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) == lang)
                {
                    // Assets without downloaded XML are skipped with no status change in this
                    // method.
                    if (writeableAsset.DownloadedXML != null)
                    {
                        try
                        {
                            ImportContentsFromXml(writeableAsset, workspace, writeableJob, new LanguageSelector(writeableJob.SourceLanguage));
                            writeableAsset.IsError = false;
                            writeableAsset.AssetStatus = AssetEnum.Imported;
                            // The timestamp is in UTC; the RequestId is queued for approval only
                            // after the import succeeded.
                            writeableAsset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                            _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                            approveRequests.Add(writeableAsset.RequestId);
                            successAssets++;
                            _logger.LogInfoLion(writeableAsset, "Import Asset Success!!!");
                        }
                        catch (Exception ex)
                        {
                            // ImportContentsFromXml reports per-item failures as an
                            // AggregateException, so its inner messages are joined with newlines,
                            // e.g. two failures "A" and "B" become "A\nB".
                            var message = ex.Message;
                            if (ex is AggregateException aggregateEx)
                            {
                                message = string.Join("\n", aggregateEx.InnerExceptions.Select(ie => ie.Message).ToList());
                            }

                            hasFailed = true;
                            rejectRequests.Add(writeableAsset.RequestId);
                            writeableAsset.ImportedDate = null;
                            // A failed asset goes back to ReadyForImport with IsError set, so a
                            // later import call selects it again.
                            writeableAsset.AssetStatus = AssetEnum.ReadyForImport;
                            writeableAsset.IsError = true;
                            writeableAsset.ServiceErrorMessage = message;
                            _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                            _logger.LogErrorLion(writeableAsset, ex, "Import Asset Failed!!!");
                        }
                    }
                }
            }

            // Both notifications run on the thread pool and are not awaited; RejectDeliveriesAsync
            // returns early for an empty list, but approval is posted even when approveRequests is
            // empty.
            Task.Run(() => RejectDeliveriesAsync(writeableJob.JobId, rejectRequests, cancellationToken))
                .ContinueWith(t =>
                {
                    _logger.LogErrorLion(writeableJob, t.Exception, "Send Reject Requests Failed!!!");
                }, TaskContinuationOptions.OnlyOnFaulted)
                .ConfigureAwait(continueOnCapturedContext: false);

            Task.Run(() => DeliveryApprovalAsync(writeableJob.JobId, approveRequests, cancellationToken))
                .ContinueWith(t =>
                {
                    _logger.LogErrorLion(writeableJob, t.Exception, "Send Reject Requests Failed!!!");
                }, TaskContinuationOptions.OnlyOnFaulted)
                .ConfigureAwait(continueOnCapturedContext: false);

            // The throw happens after the notifications are scheduled, so they still go out, but
            // the job status below is not recomputed in that case.
            if (hasFailed)
            {
                throw new CannotImportJobException();
            }

            if (successAssets == 0)
            {
                _logger.LogInfoLion(writeableJob, "No Asset Imported!!!");
            }
            else
            {
                _logger.LogInfoLion(writeableJob, "Import Job Success!!!");
            }
            // The job status is recomputed from the stored assets as the lowest AssetStatus value,
            // as in OnlyCopy.
            var allAssets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                                                                              .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            writeableJob.Status = allAssets.Min(s => (int)s.AssetStatus);
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Publishes the target-language common drafts listed for each selected asset and records
        /// per-asset results. Then, if the workspace asks for it, it approves all remote requests
        /// and completes the remote job. The job status is recomputed at the end. Per-content
        /// failures make it throw before any job fields are cleared.
        /// </summary>
        private async Task PublishContentsOfJobAsync(
            Workspace workspace,
            TranslationProject writeableJob,
            List<TranslationProjectAsset> writeableAssets,
            string lang,
            CancellationToken cancellationToken = default)
        {
            int successAssets = 0;
            bool hasFailed = false;
            foreach (var writeableAsset in writeableAssets)
            {
                if (string.IsNullOrEmpty(lang) || LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) == lang)
                {
                    // Fresh result lists per asset, so results from an earlier publish attempt are
                    // discarded.
                    writeableAsset.PublishedContents = new ContentArea();
                    writeableAsset.FailedPublishContents = new ContentArea();
                    var success = 0;
                    var exceptions = new List<Exception>();
                    var contentReferences = new List<ContentReference>();

                    try
                    {
                        // A failure while collecting references is recorded for this asset and
                        // leaves an empty list, so the asset ends with an error and no publish
                        // attempts.
                        contentReferences = GetPublishableContents(writeableAsset, writeableJob);
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }


                    foreach (var contentReference in contentReferences.ToList())
                    {
                        // This Get is outside the try, so a reference that cannot be loaded ends
                        // the whole method with that exception instead of marking the asset.
                        if(ContentReference.IsNullOrEmpty(contentReference) || _contentRepository.Get<IContent>(contentReference).IsDeleted)
                        {
                            continue;
                        }
                        try
                        {
                            // With Publishable set to "1", a target is published only when the
                            // source language's common draft is itself published; otherwise this
                            // item counts as failed.
                            if (writeableJob.Publishable == "1"
                                && _contentVersionRepository.LoadCommonDraft(contentReference, writeableJob.SourceLanguage).Status != VersionStatus.Published)
                            {
                                throw new OnlyPublishIfSourceContentPublishedException();
                            }

                            // Only a target common draft is published; items with no draft in the
                            // target language are skipped and count neither as published nor as
                            // failed.
                            var contentDraft = _contentVersionRepository.LoadCommonDraft(contentReference, writeableAsset.EPiServerTargetLanguage);
                            if (contentDraft == null || ContentReference.IsNullOrEmpty(contentDraft.ContentLink) || !contentDraft.IsCommonDraft)
                            {
                                continue;
                            }

                            // The draft version is loaded, cloned and saved with Publish, which
                            // makes that version the published one.
                            var content = _contentRepository.Get<ContentData>(contentDraft.ContentLink).CreateWritableClone() as IContent;
                            _contentRepository.Save(content, SaveAction.Publish | SaveAction.SkipValidation, AccessLevel.NoAccess);

                            writeableAsset.PublishedContents = (writeableAsset.PublishedContents == null ? new ContentArea() : writeableAsset.PublishedContents);
                            // The list records the source-side reference that was selected, not
                            // the draft version that was published.
                            writeableAsset.PublishedContents.Items.Add(new ContentAreaItem() { ContentLink = contentReference });
                            success++;
                        }
                        catch (Exception ex)
                        {
                            hasFailed = true;
                            exceptions.Add(ex);
                            writeableAsset.FailedPublishContents = (writeableAsset.FailedPublishContents == null ? new ContentArea() : writeableAsset.FailedPublishContents);
                            writeableAsset.FailedPublishContents.Items.Add(new ContentAreaItem() { ContentLink = contentReference });
                        }
                    }

                    // The error messages are combined with StringExtension.AddTop. The asset
                    // returns to Imported with IsError set, so a later publish call selects it
                    // again.
                    if (exceptions.Any())
                    {
                        var error = string.Empty;
                        foreach (var exception in exceptions)
                        {
                            error = StringExtension.AddTop(error, exception.Message);
                        }

                        writeableAsset.IsError = true;
                        writeableAsset.AssetStatus = AssetEnum.Imported;
                        writeableAsset.ServiceErrorMessage = error;
                        _logger.LogErrorLion(
                            writeableAsset,
                            new AggregateException(exceptions),
                            "Publish Asset Failed!!!");
                    }
                    else if (success == 0)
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
                    _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                }
            }

            // hasFailed is set only by per-item publish errors. A failure in
            // GetPublishableContents marks the asset but does not make the method throw.
            if (hasFailed)
            {
                throw new CannotPublishJobException();
            }

            // Publish request flags are cleared only when no item failed.
            writeableJob.DoPublish = null;
            writeableJob.DoPublishLanguage = string.Empty;
            writeableJob.Error = false;

            // The remote completion step is optional. Its failures are logged without the
            // exception and do not stop the local status update.
            if (workspace.SendCompletedJob)
            {
                try
                {
                    var _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                    // The Completed status set here is replaced by the lowest asset status
                    // computed at the end of the method.
                    writeableJob.Status = (int)ProjectStatusEnum.Completed;

                    var _instanceContentApiService = new ContentApiService(_apiSetting);
                    var requests = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, writeableJob.JobId).ConfigureAwait(false);
                    // Every request ID listed by the remote API for the job is approved;
                    // completion is then submitted only when the approval returned a result.
                    var arrayRequestIds = new ArrayOfRequestIds
                    {
                        RequestIds = requests.Embedded.Requests.Select(x => x.RequestId).ToList()
                    };

                    var approveResult = await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider, writeableJob.JobId, arrayRequestIds).ConfigureAwait(false);
                    if (approveResult != null)
                    {
                        var job = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, writeableJob.JobId).ConfigureAwait(false);
                        if (job != null)
                            writeableJob.TranslationServiceStatus = job?.StatusCode;
                    }
                    _logger.LogInfoLion(writeableJob, "Submit Complete Job Success!!!");
                }
                catch
                {
                    var errorMessage = "Submit Complete Job Failed!!!";
                    _logger.LogErrorLion(writeableJob, errorMessage);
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
            // Same status rule as import: the job takes the lowest AssetStatus among its stored
            // assets.
            var allAssets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                                                                              .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            writeableJob.Status = allAssets.Min(s => (int)s.AssetStatus);
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Builds the list of references to publish for one asset: ItemRef first when set, then
        /// each successfully imported link whose ID differs from ItemRef and does not appear in
        /// FailedImportedContents. For example, ItemRef 10, imported [10, 20, 30] and failed [30]
        /// give [10, 20].
        /// </summary>
        private static List<ContentReference> GetPublishableContents(TranslationProjectAsset writeableAsset, TranslationProject writeableJob)
        {
            var contentReferences = new List<ContentReference>();
            if (!ContentReference.IsNullOrEmpty(writeableAsset.ItemRef))
            {
                contentReferences.Add(writeableAsset.ItemRef);
            }

            if (writeableAsset.SuccessImportedContents != null && writeableAsset.SuccessImportedContents.Items.Any())
            {
                
                // Only IDs are compared, so different versions of the same content are treated as
                // the same item.
                foreach (var item in writeableAsset.SuccessImportedContents.Items.Where(a => !ContentReference.IsNullOrEmpty(a.ContentLink) && a.ContentLink.ID != writeableAsset.ItemRef?.ID).Select(a => a.ContentLink).ToList())
                {
                    
                    if (writeableAsset.FailedImportedContents == null || !writeableAsset.FailedImportedContents.Items.Any(i => !ContentReference.IsNullOrEmpty(i.ContentLink) && i.ContentLink.ID == item.ID))
                    {
                        contentReferences.Add(item);
                    }
                }
            }

            return contentReferences;
        }

        /// <summary>
        /// Writes one asset's downloaded XML into target-language drafts. Each entry whose ID
        /// resolves to non-deleted source content is imported. Successes and failures are recorded
        /// on the asset and the asset is saved, then any failures are thrown together as an
        /// AggregateException.
        /// </summary>
        private void ImportContentsFromXml(TranslationProjectAsset writeableAsset, Workspace workspace, TranslationProject writeableJob, LanguageSelector sourceLanguage)
        {
            // The target language comes from the asset's CMS language code.
            var targetLanguage = new LanguageSelector(writeableAsset.EPiServerTargetLanguage);

            //Deserialize XML String
            List<IAssetDtoType> wrappedAssets = _lionSerializerService.DeserializeLionFileXml(writeableAsset.DownloadedXML);

            List<Exception> exceptions = new List<Exception>();
            writeableAsset.SuccessImportedContents = new ContentArea();
            writeableAsset.FailedImportedContents = new ContentArea();
            // Entries whose ID cannot be loaded in the source language, or whose content is
            // deleted, are skipped without being listed as failures.
            foreach (var item in wrappedAssets)
            {
                if (_contentRepository.TryGet(new ContentReference(item.Id), sourceLanguage, out IContent existingContent) && !existingContent.IsDeleted)
                {
                    // Import starts from the version that GetContentDataLastVersion returns for
                    // the job's source language, which is also the base CreateLanguageBranch uses.
                    var sourceLatestVersionContent = existingContent.GetContentDataLastVersion<ContentData>(writeableJob.SourceLanguage);
                    try
                    {
                        var importedRef = ImportContent(workspace, sourceLatestVersionContent, targetLanguage, writeableJob, item, writeableAsset);
                        writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem()
                        {
                            ContentLink = importedRef
                        });
                    }
                    catch (SqlException sex) when (sex.Number == 1205)
                    {

                        //Deadlock handling and retry
                        var message = $"The connector retried to import it";
                        // SQL Server error 1205 marks this session as a deadlock victim. The asset
                        // is flagged with a retry message and ImportContent is repeated. A retry
                        // that is again a deadlock victim is repeated; any other retry error is
                        // recorded as a failure and ends the loop.
                        writeableAsset.ImportedDate = null;
                        writeableAsset.AssetStatus = AssetEnum.ReadyForImport;
                        writeableAsset.IsError = true;
                        writeableAsset.ServiceErrorMessage = message;
                        _logger.LogErrorLion(writeableAsset, sex, message);

                        ContentReference importedRef = null;

                        do
                        {
                            try
                            {
                                importedRef = ImportContent(workspace, sourceLatestVersionContent, targetLanguage, writeableJob, item, writeableAsset);
                            }
                            catch (SqlException retryEx) when (retryEx.Number == 1205)
                            {
                                //ignore the deadlock and retry
                            }
                            catch (Exception retryEx)
                            {
                                exceptions.Add(retryEx);
                                writeableAsset.FailedImportedContents.Items.Add(new ContentAreaItem() { ContentLink = existingContent.ContentLink });
                                break;
                            }
                        } while (ContentReference.IsNullOrEmpty(importedRef));

                        if (!ContentReference.IsNullOrEmpty(importedRef))
                        {
                            writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem() { ContentLink = importedRef });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other error is collected, and the source content's reference is
                        // listed as failed; GetPublishableContents later uses this list to leave
                        // the item out.
                        exceptions.Add(ex);
                        writeableAsset.FailedImportedContents = (writeableAsset.FailedImportedContents == null ? new ContentArea() : writeableAsset.FailedImportedContents);
                        writeableAsset.FailedImportedContents.Items.Add(new ContentAreaItem() { ContentLink = existingContent.ContentLink });
                    }
                }
            }

            // The asset is saved before throwing, so partial success and failure lists persist
            // even when the import as a whole fails.
            _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            if (exceptions.Any())
            {
                throw new AggregateException(exceptions);
            }

            if (writeableAsset.SuccessImportedContents.Items.Count == 0)
            {
                _logger.LogInfoLion(writeableAsset, "No Content Imported!!!");
            }
        }

        /// <summary>
        /// Imports one XML entry. It creates a target branch copy of the source, applies the
        /// translated values from the XML, saves them as a new version and marks that version as
        /// the common draft, then adds it to the CMS project when the job has one.
        /// </summary>
        private ContentReference ImportContent(
            Workspace workspace,
            ContentData sourceContent,
            LanguageSelector targetLanguage,
            TranslationProject writeableJob,
            IAssetDtoType xmlContent,
            TranslationProjectAsset writeableAsset)
        {
            // ImportOption "1" keeps existing target content-area items during the copy, as in
            // OnlyCopy.
            var isMergeProperty = writeableJob.ImportOption == "1";
            var oldTargetVersion = _contentRepository.CreateLanguageBranch<ContentData>(((IContent)sourceContent).ContentLink, targetLanguage);
            // The current target content is loaded without a version so the copy can merge with
            // what the target already has.
            var existContent = _contentRepository.Get<ContentData>(((IContent)sourceContent).ContentLink.ToReferenceWithoutVersion(), targetLanguage);
            
            ContentData writeableContent;
            try
            {
                writeableContent = CreateLanguageBranchAndCopy(
                   sourceContent,
                   oldTargetVersion,
                   existContent,
                   isMergeProperty,
                   workspace,
                   targetLanguage);
            }
            catch (Exception ex)
            {
                // Any copy error is rethrown as CannotCreateLanguageBranchException with the
                // original as inner exception, so the caller records it as a per-item failure.
                throw new CannotCreateLanguageBranchException(ex);
            }

            // Translated values from the XML are applied after the plain copy, so they override
            // the copied source values for the properties they cover.
            _lionSerializerService.DeserializeAndUpdateProperties(writeableContent, sourceContent, xmlContent, writeableJob.IsIgnoreErrorProperty, writeableAsset, writeableJob, workspace);

            // ForceNewVersion makes every import a new target version instead of overwriting the
            // current one; SetCommonDraft then makes it the version editors see.
            var savedTargetRef = _contentRepository.Save(writeableContent as IContent, SaveAction.ForceNewVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);

            _contentVersionRepository.SetCommonDraft(savedTargetRef);

            if (writeableJob.ProjectId > 0)
                _lionEditorService.AddContentToProject(writeableJob.ProjectId, writeableContent);

            return savedTargetRef;
        }

        /// <summary>
        /// Fills a new target instance from the source content. It copies the name and four page
        /// shortcut properties. For each CLR property defined beyond ContentData, restricted-copy
        /// properties are taken as they are and block properties are copied recursively. Other
        /// properties are copied only when they are writable, have a value, carry CultureSpecific,
        /// are language specific and lack Ignore. Content areas go through CopyLionContentArea;
        /// other values are converted through the object serializer. Returns the same instance it
        /// was given as newWriteableTarget.
        /// </summary>
        private ContentData CreateLanguageBranchAndCopy(
            ContentData sourceContent,
            ContentData newWriteableTarget,
            ContentData lastestTargetVersion,
            bool isMerge,
            Workspace workspace,
            LanguageSelector targetLanguage)
        {

            // When the target language has no current version, the new branch instance stands in
            // as the "latest" target, so merges then keep only what the branch already holds.
            lastestTargetVersion = lastestTargetVersion ?? newWriteableTarget;

            // The check follows the fallback, so a null new instance always throws, whether or not
            // a current target exists.
            if (newWriteableTarget is null)
            {
                throw new Exception($"Failed to create a writable  clone of {sourceContent.GetIdentity()?.ToString()}");
            }

            var sourceContentType = sourceContent.GetType();

            try
            {
                // A name copy failure, e.g. on a block that is not IContent, is logged and does
                // not stop the property copy.
                if (newWriteableTarget is IContent)
                {
                    ((IContent)newWriteableTarget).Name = ((IContent)sourceContent).Name;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorLion("Failed to set name when creating copy of content.\n" + ex.ToString());
            }

            var properties = sourceContent.Property.ToList();
            foreach (var property in properties)
            {
                // These four built-in page properties are copied by name, without the culture
                // checks below, so the target's shortcut settings are the source's.
                if (property.Name == "PageShortcutType" || property.Name == "PageTargetFrame" || property.Name == "PageLinkURL" || property.Name == "PageShortcutLink")
                {
                    newWriteableTarget.Property[property.Name].Value = sourceContent.Property[property.Name].Value;
                }
            }

            // Source PropertyData entries with IsPropertyData set; used below to find the entry
            // that belongs to a CLR property by name.
            var sourcePropertiesLangSpecific = properties.Where(x => x.IsPropertyData).ToList();

            // Reflection lists the public CLR properties of the source's runtime type minus those
            // declared on ContentData. A page's own Heading property is kept, while the base
            // Property collection is left out.
            var sourceContentProps = sourceContentType.GetProperties().Where(x => !typeof(ContentData).GetProperties().Select(y => y.Name).Contains(x.Name));

            // For IContent this loads the unversioned content in the target language; for a nested
            // block it is the source block itself. The restricted-copy branch below reads its
            // values from here.
            var publishedSourceContent = !(sourceContent is IContent) ? sourceContent : _contentRepository.Get<ContentData>(((sourceContent as IContent).ContentLink).ToReferenceWithoutVersion(), targetLanguage);

            foreach (var property in sourceContentProps)
            {
                // The target property's value type is the type the serialized value is converted
                // back into; it is null when the target has no property of that name.
                var contentType = newWriteableTarget.Property[property.Name]?.PropertyValueType;

                // get the property to copy from the user selected restrictions.
                if (workspace.RestrictCopyPropertyIds != null && sourceContent.Property[property.Name] != null && publishedSourceContent != null && workspace.RestrictCopyPropertyIds.Contains(sourceContent.Property[property.Name].PropertyDefinitionID))
                {
                    // Properties listed in the workspace's RestrictCopyPropertyIds are copied from
                    // publishedSourceContent whatever their culture attributes. The continue skips
                    // all the later checks for them.
                    var propertyValue = _objectSerializer.Serialize(publishedSourceContent.Property[property.Name].Value);
                    var deserializedValue = _objectSerializer.Deserialize(propertyValue, contentType);
                    newWriteableTarget[property.Name] = deserializedValue;
                    newWriteableTarget.Property[property.Name].IsModified = true;
                    continue;
                }

                // Custom attributes of the CLR property, used below for the CultureSpecific and
                // Ignore checks.
                var customAttributes = Attribute.GetCustomAttributes(property);
                var sourcePropertyThatIsLangSpecific = sourcePropertiesLangSpecific.FirstOrDefault(c => c.Name == property.Name);

                // Block properties are copied by recursing with the matching sub-block from the
                // source, new target and latest target. Their own properties then go through the
                // same rules, and the block property itself needs no CultureSpecific attribute.
                if (typeof(BlockData).IsAssignableFrom(property.PropertyType) || property.PropertyType.IsSubclassOf(typeof(BlockData)))
                {
                    var sourceBlock = sourceContent[property.Name] as ContentData;
                    var lastestTargetBlock = lastestTargetVersion[property.Name] as ContentData;
                    var newTargetBlock = newWriteableTarget[property.Name] as ContentData;
                    newWriteableTarget[property.Name] = CreateLanguageBranchAndCopy(
                        sourceBlock,
                        newTargetBlock,
                        lastestTargetBlock,
                        isMerge,
                        workspace,
                        targetLanguage);
                }
                else
                {
                    // The checks run in this order, and a property that fails any one of them
                    // keeps the value the new branch instance already had.
                    if (!property.CanWrite) continue;
                    if (sourcePropertyThatIsLangSpecific is null || sourceContent[property.Name] == null) continue;

                    // Contains relies on Attribute.Equals, which compares an attribute's type and
                    // field values, not object identity.
                    if (!customAttributes.Contains(new CultureSpecificAttribute())) continue;
                    if (!sourcePropertyThatIsLangSpecific.IsLanguageSpecific) continue;
                    if (customAttributes.Contains(new IgnoreAttribute())) continue;

                    // Content areas are rebuilt item by item so media filtering and merging apply;
                    // every other value type goes through serialization.
                    if (sourceContent.Property[property.Name] is PropertyContentArea sourceContentArea)
                    {
                        newWriteableTarget[property.Name] = CopyLionContentArea(
                            sourceContentArea,
                            workspace,
                            newWriteableTarget,
                            property.Name,
                            isMerge,
                            lastestTargetVersion);
                    }
                    else
                    {
                        // serialize the value
                        var propertyValue = _objectSerializer.Serialize(sourceContent.Property[property.Name].Value);

                        // Deserializing into the target's own value type converts the source value
                        // into a separate object for the target. IsModified is then set so the
                        // save writes the property.
                        var deserializedValue = _objectSerializer.Deserialize(propertyValue, contentType);

                        newWriteableTarget[property.Name] = deserializedValue;
                        newWriteableTarget.Property[property.Name].IsModified = true;
                    }
                }
            }

            return newWriteableTarget;
        }

        /// <summary>
        /// Builds the target content area for one property. It starts from the items already in the
        /// new target's area, adds the source items that pass the media filter and, when merging,
        /// adds items from the latest target whose IDs are not yet present. Render settings travel
        /// with each copied item.
        /// </summary>
        private ContentArea CopyLionContentArea(
            PropertyContentArea sourceContentArea,
            Workspace workspace,
            ContentData newWriteableTarget,
            string name,
            bool isMerge,
            ContentData lastestTargetVersion)
        {
            var sourceValue = (sourceContentArea as PropertyData).Value as ContentArea;
            var targetOldValue = lastestTargetVersion[name] as ContentArea;
            var targetNewValue = newWriteableTarget[name] as ContentArea;
            // Missing areas on either target instance are treated as empty.
            if (targetOldValue == null) targetOldValue = new ContentArea();

            if (targetNewValue == null) targetNewValue = new ContentArea();

            foreach (var item in sourceValue.Items.Where(c =>
            {
                if (ContentReference.IsNullOrEmpty(c.ContentLink))
                {
                    return false;
                }

                // Only media items are filtered; any other content, such as a block or page, is
                // always copied.
                if (_contentRepository.TryGet(c.ContentLink, out MediaData media))
                {
                    var selected = false;

                    // Media is kept when its MIME type's top-level category matches an enabled
                    // flag. For example, "image/png" needs IsCopyMediaFiles, while
                    // "application/pdf" needs IsCopyDocumentFiles.
                    if (workspace.IsCopyMediaFiles)
                    {
                        if (media.MimeType.StartsWith("image") || media.MimeType.StartsWith("video") || media.MimeType.StartsWith("audio"))
                        {
                            selected = true;
                        }
                    }

                    if (workspace.IsCopyDocumentFiles)
                    {
                        if (media.MimeType.StartsWith("application") || media.MimeType.StartsWith("text") || media.MimeType.StartsWith("font"))
                        {
                            selected = true;
                        }
                    }

                    return selected;
                }

                return true;
            }).ToList())
            {
                targetNewValue.Items.Add(new ContentAreaItem() { ContentLink = item.ContentLink, RenderSettings = item.RenderSettings });
            }

            // Merging matches by content ID only. Source [5, 7] and old target [7, 9] give [5, 7,
            // 9], with 7 keeping the source item's render settings.
            if (isMerge)
            {
                foreach (var item in targetOldValue.Items.Where(c => !ContentReference.IsNullOrEmpty(c.ContentLink)).ToList())
                {
                    if (!targetNewValue.Items.Any(w => w.ContentLink.ID == item.ContentLink.ID))
                    {
                        targetNewValue.Items.Add(new ContentAreaItem() { ContentLink = item.ContentLink, RenderSettings = item.RenderSettings });
                    }
                }
            }

            return targetNewValue;
        }

        /// <summary>
        /// Applies the same media filter and merge rule as CopyLionContentArea to a list of content
        /// references. If the target's stored list is not a List&lt;ContentReference&gt;, the
        /// as-cast gives null and a new empty list is used.
        /// </summary>
        private List<ContentReference> CopyLionContentReferenceList(
            PropertyContentReferenceList sourceContentReferenceList,
            Workspace workspace,
            ContentData newWriteableTarget,
            string name,
            bool isMerge,
            ContentData lastestTargetVersion)
        {
            var sourceValue = (sourceContentReferenceList as PropertyData).Value as IList<ContentReference>;
            var targetOldValue = lastestTargetVersion[name] as IList<ContentReference>;
            var targetNewValue = newWriteableTarget[name] as List<ContentReference>;
            if (targetOldValue == null) targetOldValue = new List<ContentReference>();

            if (targetNewValue == null) targetNewValue = new List<ContentReference>();

            foreach (var reference in sourceValue.Where(c =>
            {
                if (ContentReference.IsNullOrEmpty(c))
                {
                    return false;
                }

                if (_contentRepository.TryGet(c, out MediaData media))
                {
                    var selected = false;

                    if (workspace.IsCopyMediaFiles)
                    {
                        if (media.MimeType.StartsWith("image") || media.MimeType.StartsWith("video") || media.MimeType.StartsWith("audio"))
                        {
                            selected = true;
                        }
                    }

                    if (workspace.IsCopyDocumentFiles)
                    {
                        if (media.MimeType.StartsWith("application") || media.MimeType.StartsWith("text") || media.MimeType.StartsWith("font"))
                        {
                            selected = true;
                        }
                    }

                    return selected;
                }

                return true;
            }).ToList())
            {
                targetNewValue.Add(reference);
            }

            if (isMerge)
            {
                foreach (var reference in targetOldValue.Where(c => !ContentReference.IsNullOrEmpty(c)).ToList())
                {
                    // The merge compares IDs only, as for content areas, so an old reference with
                    // the same ID but another version is not added.
                    if (!targetNewValue.Any(w => w.ID == reference.ID))
                    {
                        targetNewValue.Add(reference);
                    }
                }
            }

            return targetNewValue;
        }

        /// <summary>
        /// Posts approval for the given request IDs in one call; the list is sent even when it is
        /// empty.
        /// </summary>
        private async Task DeliveryApprovalAsync(
            string jobId,
            List<string> approveRequests,
            CancellationToken cancellationToken = default)
        {
            var arrayRequestIds = new ArrayOfRequestIds
            {
                RequestIds = approveRequests
            };
            await _capiService.PutApproveRequestCapiApiAsync(jobId, arrayRequestIds, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Rejects failed deliveries in one call and does nothing for an empty list.
        /// </summary>
        private async Task RejectDeliveriesAsync(
            string jobId,
            List<string> faildRequests,
            CancellationToken cancellationToken = default)
        {
            if (faildRequests.Count == 0)
            {
                return;
            }

            await _capiService.PutRejectRequestCapiApiAsync(jobId, faildRequests, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Submits the remote job when the validator allows it. It then stores the returned
        /// provider reference, job ID and tracking ID, derives the completion percentage from the
        /// returned status code, clears IsSending and Error, and saves the job. When the validator
        /// refuses, the job is left as it is, still marked as sending.
        /// </summary>
        private async Task SubmitJobAsync(TranslationProject job, CancellationToken cancellationToken = default)
        {
            var allowSendToTranslation = await _lionJobValidatorService.IsAllowSendToTranslation(job, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (allowSendToTranslation)
            {
                var translationJob = await _capiService.PutSubmitJobCapiApiAsync(job.JobId, job.ProviderId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                // A null submit response throws CannotSubmitCapiJobException, which the fault
                // continuation in SendJobAsync records.
                if (translationJob == null)
                {
                    throw new CannotSubmitCapiJobException();
                }

                // The job passed in is already a writable clone on the normal send path; a clone
                // is made only when it is read-only.
                var writeableJob = job;
                if (job.IsReadOnly)
                {
                    writeableJob = job.CreateWritableClone() as TranslationProject;
                }

                writeableJob.GarnoNexID = translationJob.ProviderReference;
                writeableJob.JobId = translationJob.JobId;
                writeableJob.GlobalTrackingId = translationJob.GlobalTrackingId;

                // The stored job is read again, so a cancel saved during the send keeps the status
                // from being moved to Sent.
                if (!IsCancelled(writeableJob))
                {
                    writeableJob.Status = (int)ProjectStatusEnum.Sent;
                }

                // The string status code is parsed into JobStatusCodeEnum, and ProjectHelper maps
                // it to a completion percentage.
                writeableJob.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(EnumExtension.ToEnum<JobStatusCodeEnum>(translationJob.StatusCode));
                writeableJob.TranslationServiceStatus = translationJob.StatusCode;
                writeableJob.IsSending = false;
                writeableJob.Error = false;
                _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }
        }

        /// <summary>
        /// Loads the job's items in the source language, drops nulls and throws
        /// NotExistContentException when none remain. It then hands the list to the grouped or
        /// per-item upload path, depending on the workspace setting.
        /// </summary>
        private async Task CreateAndSendAssetsOfJobAsync(
            TranslationProject job,
            Workspace workspace,
            CancellationToken cancellationToken = default)
        {
            var sourceLanguageSelector = new LanguageSelector(job.SourceLanguage);
            var sourceContents = job.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                                   .Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector))
                                                   .Where(x => x != null)
                                                   .ToList();

            if (!sourceContents.Any())
            {
                throw new NotExistContentException();
            }

            if (workspace.UseGroupedAssetHandling)
            {
                await CreateAndSendGroupAssetsAsync(sourceContents, job, workspace, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                await CreateAndSendEachAssetAsync(sourceContents, job, workspace, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }


        /// <summary>
        /// Per-item mode: for each source item and each target language it serializes the item,
        /// uploads one XML file, creates one remote request and builds an asset record with the
        /// request's IDs. An item that serializes to neither a page nor a block is still uploaded,
        /// with no assets in the XML.
        /// </summary>
        private async Task CreateAndSendEachAssetAsync(
            List<IContent> sourceContents,
            TranslationProject job,
            Workspace workspace,
            CancellationToken cancellationToken = default)
        {
            // The target language list is split once on commas and reused for every item.
            var targetLanguages = job.TargetLanguages.Split(',');
            foreach (var content in sourceContents.AsEnumerable())
            {
                if (content != null)
                {
                    // The newest saved version in the item's own language branch is used. Versions
                    // saved as de 10:00, en 11:00 and de 12:00 give de 12:00 for a German item.
                    // First throws when the branch has no version.
                    var latestConentRef = _contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved).First(x => x.LanguageBranch == content.LanguageBranch()).ContentLink;
                    var sourceLatestVersionContent = _contentRepository.Get<IContent>(latestConentRef);
                    if (sourceLatestVersionContent != null)
                    {
                        // The serializer decides whether the item becomes a Page or a Block
                        // element; only those two types are placed into the XML project.
                        var wrappedAsset = _lionSerializerService.SerializeIContent(sourceLatestVersionContent, job, workspace);

                        // The XML carries the mapped source language, the SEO flag as "Yes" or
                        // "No" and the current environment name marked as not to be translated.
                        var xmlJob = new Garveno.Translate.Xml.TranslationProject
                        {
                            NameElement = job.Name,
                            Information = new Information
                            {
                                SourceLanguage = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                                SEOTranslation = job.SEOTranslation ? "Yes" : "No"
                            },
                            Environment = new UrlSegmentProperty
                            {
                               Data = _dxpApplicationContextService.GetCurrentEnvironment().ToString(),
                               Translate = false    
                            }
                        };

                        if (wrappedAsset is Page wrappedPage)
                        {
                            xmlJob.PageAssets = wrappedPage != null ? new[] { (Page)wrappedAsset } : Array.Empty<Page>();
                        }
                        else
                        {
                            if (wrappedAsset is Block wrappedBlock)
                            {
                                xmlJob.BlockAssets = wrappedBlock != null ? new[] { (Block)wrappedAsset } : Array.Empty<Block>();
                            }
                        }

                        // The same XML object is reused for each language; only
                        // Information.TargetLanguage changes between files.
                        foreach (var lang in targetLanguages)
                        {
                            xmlJob.Information.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);

                            var xmlWithUTF8Encoding = new Utf8StringWriter();
                            var ns = new XmlSerializerNamespaces();
                            // An empty prefix and namespace stop XmlSerializer from writing its
                            // default xsi and xsd namespace declarations on the root element.
                            ns.Add("", "");
                            _wrappedAssetSerializer.Serialize(xmlWithUTF8Encoding, xmlJob, ns);
                            // UTF8Encoding(false) gives bytes without a byte order mark.
                            var xmlBytesWithUTF8Encoding = new UTF8Encoding(false).GetBytes(xmlWithUTF8Encoding.ToString());

                            // Characters other than ASCII letters, digits and whitespace are
                            // removed from the name. A page named "Über uns!" with language "de"
                            // gives "ber uns_de.xml".
                            var sourceFileRequestModel = new SourceFile()
                            {
                                JobId = job.JobId,
                                Filename = Regex.Replace(sourceLatestVersionContent.Name, @"[^a-zA-Z0-9\s]", String.Empty) + "_" + lang + ".xml",
                                Filetype = _translationFileExtension,
                                FileId = null
                            };

                            var fileId = await _capiService.PostSourceFileCapiApiAsync(sourceFileRequestModel, xmlBytesWithUTF8Encoding, StorageUploadSetting.Setting.TusClient, "notsupport", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            // Each request targets a single language, gets a new GUID as its
                            // target native ID and points at the file just uploaded; WordCount is
                            // sent as 0.
                            var createRequestModel = new CreateRequestFileAndKeyValue()
                            {
                                RequestName = sourceLatestVersionContent.Name,
                                SourceNativeId = job.JobId,
                                SourceNativeLanguageCode = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                                TargetNativeLanguageCodes = new List<string>() { LanguageMapping.Get(lang, workspace.LanguageMappingXML) },
                                TargetNativeIds = new List<string>() { Guid.NewGuid().ToString() },
                                FmsFileId = fileId.FileId,
                                WordCount = 0
                            };

                            var request = await _capiService.PostRequestCapiApiAsync(job.JobId, createRequestModel, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            if (request == null)
                            {
                                throw new Exception();
                            }

                            // The asset takes its AssetID, Name and RequestId from the first
                            // request in the response; it keeps the item it was built for in
                            // SuccessSendContents.
                            var asset = _contentRepository.GetDefault<TranslationProjectAsset>(job.ContentLink);
                            asset.TargetLanguage = (LanguageMapping.Get(lang, workspace.LanguageMappingXML));
                            asset.EPiServerTargetLanguage = lang;
                            asset.AssetID = request.Embedded.Requests.FirstOrDefault().TargetNativeId;
                            asset.Name = request.Embedded.Requests.FirstOrDefault().RequestId;
                            asset.RequestId = request.Embedded.Requests.FirstOrDefault().RequestId;
                            asset.AssetStatus = AssetEnum.InTranslation;
                            asset.SuccessSendContents = new ContentArea();
                            asset.SuccessSendContents.Items.Add(new ContentAreaItem() { ContentLink = content.ContentLink });
                            _contentRepository.Save(asset, SaveAction.Save, AccessLevel.NoAccess);

                            _logger.LogInfoLion(asset, "Send Success!!!");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grouped mode: every page and block of the job goes into one XML project, which is
        /// uploaded once per target language with one request each. One saved asset per language
        /// records all the original source items.
        /// </summary>
        private async Task CreateAndSendGroupAssetsAsync(
            List<IContent> sourceContents,
            TranslationProject job,
            Workspace workspace,
            CancellationToken cancellationToken = default)
        {
            // The XML header matches the per-item path: job name, mapped source language, SEO flag
            // and current environment.
            var xmlJob = new Garveno.Translate.Xml.TranslationProject { NameElement = job.Name };
            xmlJob.Information = new Information
            {
                SourceLanguage = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                SEOTranslation = job.SEOTranslation ? "Yes" : "No",
            };
            VeltatiaEnvironment currentEnv = _dxpApplicationContextService.GetCurrentEnvironment();
            xmlJob.Environment = new UrlSegmentProperty
            {
               Data = currentEnv.ToString(),
               Translate = false
            };

            var pages = new List<Page>();
            var commerceNodes = new List<CommerceNode>();
            var blocks = new List<Block>();

            var targetLanguages = job.TargetLanguages.Split(',');

            // newContent starts as a copy of the job's items and is passed by reference to
            // SerializePageWithNestedContents. The block pass below works from whatever list that
            // call leaves.
            List<IContent> newContent = new List<IContent>(sourceContents);
            foreach (var content in sourceContents.AsEnumerable())
            {
                if (content != null)
                {
                    var latestConentRef =  _contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved).First(x => x.LanguageBranch == content.LanguageBranch()).ContentLink;
                    var sourceLatestVersionContent = _contentRepository.Get<IContent>(latestConentRef);
                    if (sourceLatestVersionContent != null)
                    {
                        // The result is cast directly to Page, so a null result is skipped and any
                        // other type throws InvalidCastException.
                        var wrappedPage = (Page)_lionSerializerService.SerializePageWithNestedContents(sourceLatestVersionContent, job, workspace, ref newContent);
                        if (wrappedPage != null)
                        {
                            pages.Add(wrappedPage);
                        }
                    }
                }
            }

            // Every entry left in newContent is offered to the block serializer; entries for which
            // it returns null are left out of the XML.
            foreach (var content in newContent.AsEnumerable())
            {
                if (content != null)
                {
                    var latestConentRef = _contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved).First(x => x.LanguageBranch == content.LanguageBranch()).ContentLink;
                    var sourceLatestVersionContent = _contentRepository.Get<IContent>(latestConentRef);
                    if (sourceLatestVersionContent != null)
                    {
                        var wrappedBlock = (Block)_lionSerializerService.SerializeBlockWithNestedContents(sourceLatestVersionContent, job, workspace);
                        if (wrappedBlock != null)
                        {
                            blocks.Add(wrappedBlock);
                        }
                    }
                }
            }

            xmlJob.PageAssets = pages.ToArray();
            xmlJob.BlockAssets = blocks.ToArray();
            // commerceNodes is not added to in this method, so the commerce node array is always
            // empty here.
            xmlJob.CommerceNodeAssets = commerceNodes.ToArray();

            foreach (var lang in targetLanguages)
            {
                // Only the target language changes between the per-language files, since the page
                // and block arrays are fixed above.
                xmlJob.Information.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);

                var xmlWithUTF8Encoding = new Utf8StringWriter();
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                _wrappedAssetSerializer.Serialize(xmlWithUTF8Encoding, xmlJob, ns);
                var xmlBytesWithUTF8Encoding = new UTF8Encoding(false).GetBytes(xmlWithUTF8Encoding.ToString());

                // The file name comes from the job name, e.g. job "Spring Launch #2" with "fr"
                // gives "Spring Launch 2_fr.xml".
                var sourceFileRequestModel = new SourceFile()
                {
                    JobId = job.JobId,
                    Filename = Regex.Replace(job.Name, @"[^a-zA-Z0-9\s]", String.Empty) + "_" + lang + ".xml",
                    Filetype = _translationFileExtension,
                    FileId = null
                };

                var fileId = await _capiService.PostSourceFileCapiApiAsync(sourceFileRequestModel, xmlBytesWithUTF8Encoding, StorageUploadSetting.Setting.TusClient, "notsupport", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                var createRequestModel = new CreateRequestFileAndKeyValue()
                {
                    RequestName = job.Name,
                    SourceNativeId = job.JobId,
                    SourceNativeLanguageCode = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                    TargetNativeLanguageCodes = new List<string>() { LanguageMapping.Get(lang, workspace.LanguageMappingXML) },
                    TargetNativeIds = new List<string>() { Guid.NewGuid().ToString() },
                    FmsFileId = fileId.FileId,
                    WordCount = 0
                };

                // A null request response throws CannotCreateCapiJobException and stops the
                // remaining languages; files and requests already posted stay with the remote job.
                var request = await _capiService.PostRequestCapiApiAsync(job.JobId, createRequestModel, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (request == null)
                {
                    throw new CannotCreateCapiJobException();
                }

                var asset = _contentRepository.GetDefault<TranslationProjectAsset>(job.ContentLink);
                asset.TargetLanguage = (LanguageMapping.Get(lang, workspace.LanguageMappingXML));
                asset.EPiServerTargetLanguage = lang;
                asset.AssetID = request.Embedded.Requests.FirstOrDefault().TargetNativeId;
                asset.Name = request.Embedded.Requests.FirstOrDefault().RequestId;
                asset.RequestId = request.Embedded.Requests.FirstOrDefault().RequestId;
                asset.AssetStatus = AssetEnum.InTranslation;

                // The asset is saved before its send list is filled, because
                // AddSuccessSendingContentToAsset reloads it by reference. It receives the
                // original sourceContents, not newContent.
                var assetRef = _contentRepository.Save(asset, SaveAction.Save, AccessLevel.NoAccess);

                this.AddSuccessSendingContentToAsset(assetRef, sourceContents);
                _logger.LogInfoLion(asset, "Send Success!!!");
            }
        }

        /// <summary>
        /// Update Assets - success send contents
        /// </summary>
        /// <param name="contentReference"></param>
        /// <param name="contents"></param>
        public void AddSuccessSendingContentToAsset(ContentReference contentReference, List<IContent> contents)
        {
            // Reloads and clones the saved asset, then replaces its send list with one item per
            // content. Saving with ForceCurrentVersion keeps it to a single asset version.
            var asset = (_contentRepository.Get<TranslationProjectAsset>(contentReference)).CreateWritableClone() as TranslationProjectAsset;
            asset.SuccessSendContents = new ContentArea();
            foreach (var content in contents)
            {
                asset.SuccessSendContents.Items.Add(new ContentAreaItem() { ContentLink = content.ContentLink });
            }

            _contentRepository.Save(asset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Uploads each support file attached to the job and registers it as a support asset for
        /// every target language. A null response from either call throws and stops the rest. A job
        /// with no support files returns at once.
        /// </summary>
        private async Task UploadSupportAssetsAsync(
            TranslationProject job,
            Workspace workspace,
            CancellationToken cancellationToken = default)
        {
            if (job?.SupportAsset == null || !job.SupportAsset.Any())
            {
                return;
            }

            foreach (var reference in job.SupportAsset)
            {
                // Only the ID is used, so the media's current version is loaded whatever version
                // the stored reference names.
                var mediaData = _contentRepository.Get<MediaData>(new ContentReference(reference.ID));
                // The whole binary is read into memory from the blob store before upload.
                var sourceData = _blobFactory.GetBlob(mediaData.BinaryData.ID).ReadAllBytes();
                var sourceFileRequestModel = new SourceFile()
                {
                    JobId = job.JobId,
                    Filename = Regex.Replace(Path.GetFileNameWithoutExtension(mediaData.Name), @"[^a-zA-Z0-9\s]", String.Empty) + Path.GetExtension(mediaData.Name),
                    Filetype = Path.GetExtension(mediaData.Name),
                    FileId = null
                };

                var resultSourceFile = await _capiService.PostSourceFileCapiApiAsync(sourceFileRequestModel, sourceData, StorageUploadSetting.Setting.TusClient, workspace.BrivarixNetworkSharePath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (resultSourceFile == null)
                {
                    throw new Exception();
                }

                var supportAssetRequestModel = new CreateSupportAsset
                {
                    SourceNativeLanguageCode = job.SourceLanguage,
                    TargetNativeLanguageCodes = job.TargetLanguages.Split(',').ToList(),
                    FmsFileId = resultSourceFile.FileId
                };

                var resSupportAsset = await _capiService.PostSupportAssetsCapiApiAsync(job.JobId, supportAssetRequestModel, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (resSupportAsset == null)
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Prepares a job for a fresh send. It records the current user as creator, clears the
        /// error fields and saves, then deletes every child of the job, which removes all existing
        /// assets. The second argument of DeleteChildren forces the deletion even when other
        /// content refers to those children.
        /// </summary>
        private void ResetJobIfResend(TranslationProject writeableJob)
        {
            // Runs synchronously inside SendJobAsync, so the principal is that of the caller
            // starting the send.
            writeableJob.JobCreator = EPiServer.Security.PrincipalInfo.CurrentPrincipal.Identity.Name;
            writeableJob.Error = false;
            writeableJob.ErrorMessage = string.Empty;
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            _contentRepository.DeleteChildren(writeableJob.ContentLink, true, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Reads the stored job by ID alone, ignoring any in-memory changes, and reports whether
        /// its saved status is Cancelled.
        /// </summary>
        private bool IsCancelled(TranslationProject translationProject)
        {
            var job = _contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            return job != null && job.Status == (int)ProjectStatusEnum.Cancelled;
        }

        /// <summary>
        /// Builds a slash-separated location path by walking up the parent chain recursively,
        /// caching each loaded content item by ID in dict. The root's name becomes empty and a
        /// "Content Assets" folder is shown as "For this page". Root &gt; Start &gt; News gives
        /// "/Start/News".
        /// </summary>
        private string FindLocation(Dictionary<int, IContent> dict, int id)
        {
            string s = string.Empty;

            IContent content;
            // Uncached IDs are loaded and added to the cache, so repeated calls over the same tree
            // load each ancestor only once.
            if (!dict.ContainsKey(id))
            {
                ContentReference parentId = new ContentReference(id);
                content = _contentRepository.Get<IContent>(parentId);
                if (content != null)
                {
                    dict.Add(content.ContentLink.ID, content);
                }
            }
            else
            {
                content = dict[id];
            }

            if (content != null)
            {
                var currentNodeName = content.Name == "Root" ? string.Empty :
                    content.Name == "Content Assets" ? "For this page" :
                    content.Name;

                // Recursion stops at content with no parent link; that node's display name alone
                // starts the path.
                if (!ContentReference.IsNullOrEmpty(content.ParentLink))
                {
                    s = FindLocation(dict, content.ParentLink.ID) + "/" + currentNodeName;
                }
                else
                {
                    s = currentNodeName;
                }
            }

            return s;
        }

        #endregion
    }
}
