/*
 * Sends a translation project to the external Capi service, one call at a time per project ID. It
 * first reads the stored project and stops if its status is already at or past Sending. It then
 * builds a job request from project and workspace fields, copies workspace options onto the
 * project and rebuilds its content list. Once the service returns a JobId, it serializes content
 * to XML, either as one grouped document or one per item. It uploads one file and creates one
 * request per target language, uploads support media, and finally submits the job and saves the
 * returned status. The steps must run in this order because every upload, request and the submit
 * need the JobId from job creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.Web;
using Microsoft.Extensions.Logging;
// ReSharper disable PossibleMultipleEnumeration

namespace Garveno.Translate
{
    /// <summary>
    /// Methods run in a fixed sequence: SendJobAndRequestToCapiAsync, GetXmlJobsData,
    /// CreateAndSendLionRequestAsync for each XML document, UploadSupportAssetsAsync, then
    /// SubmitJobAsync. The project passed in is modified in memory throughout and saved only at the
    /// end of SubmitJobAsync.
    /// </summary>
    public class LionSendService : ILionSendService
    {
        // Lock object for _jobSemaphores dictionary
        private static readonly object _semaphoreLock = new object();

        // Dictionary to hold semaphores for each job
        private static readonly Dictionary<string, SemaphoreSlim> _jobSemaphores = new Dictionary<string, SemaphoreSlim>();

        // Number of callers holding or waiting on each job's semaphore
        private static readonly Dictionary<string, int> _jobSemaphoreUsers = new Dictionary<string, int>();

        private readonly IContentRepository _contentRepository;
        private readonly ISiteDefinitionRepository _siteDefinitionRepository;
        private readonly IContentVersionRepository _contentVersionRepository;
        private readonly IBlobFactory _blobFactory;
        private readonly ICapiService _capiService;
        private readonly ILionSerializerService _lionSerializerService;
        private readonly IDxpApplicationContextService _dxpApplicationContextService;
        private readonly ILionJobValidatorService _lionJobValidatorService;
        private readonly ILogger _logger;

        /// <summary>
        /// Sent as ServiceType on every job request this class creates.
        /// </summary>
        private const string _contentApiServiceType = "Translate File";
        /// <summary>
        /// Used as Filetype for each XML source file; the filename's ".xml" suffix is appended as a
        /// literal, not built from this constant.
        /// </summary>
        private const string _translationFileExtension = "xml";

        public LionSendService(IContentRepository contentRepository,
            ISiteDefinitionRepository siteDefinitionRepository,
            IContentVersionRepository contentVersionRepository,
            IBlobFactory blobFactory,
            ICapiService capiService,
            ILionSerializerService lionSerializerService,
            IDxpApplicationContextService dxpApplicationContextService,
            ILionJobValidatorService jobValidatorService,
            ILogger<LionSendService> logger)
        {
            _contentRepository = contentRepository;
            _siteDefinitionRepository = siteDefinitionRepository;
            _contentVersionRepository = contentVersionRepository;
            _blobFactory = blobFactory;
            _capiService = capiService;
            _lionSerializerService = lionSerializerService;
            _dxpApplicationContextService = dxpApplicationContextService;
            _lionJobValidatorService = jobValidatorService;
            _logger = logger;
        }

        /// <summary>
        /// The lock guards only the dictionary; the semaphore makes concurrent calls for the same
        /// project wait for each other. A second caller re-reads the stored status after the first
        /// finishes, so it returns early once the first has saved Sending.
        /// </summary>
        public async Task SendJobAndRequestToCapiAsync(TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken)
        {
            SemaphoreSlim semaphore;
            lock (_semaphoreLock)
            {
                // Keyed by the integer content ID as text, so every version of one project shares
                // a key; for example, ContentLink 123_45 maps to "123".
                if (!_jobSemaphores.TryGetValue(writeableJob.ContentLink.ID.ToString(), out semaphore))
                {
                    semaphore = new SemaphoreSlim(1, 1);
                    _jobSemaphores[writeableJob.ContentLink.ID.ToString()] = semaphore;
                }

                _jobSemaphoreUsers.TryGetValue(writeableJob.ContentLink.ID.ToString(), out var users);
                _jobSemaphoreUsers[writeableJob.ContentLink.ID.ToString()] = users + 1;
            }

            var acquired = false;
            try
            {
                // Waiting happens outside the dictionary lock, so callers for other projects are
                // not blocked while this one waits.
                await semaphore.WaitAsync(cancellationToken);
                acquired = true;

                // dont send when job is cancel
                if (_contentRepository.Get<TranslationProject>(writeableJob.ContentLink).Status >= (int)TranslationStatus.Sending)
                {
                    // Returning here still runs the finally block, which releases the semaphore
                    // and removes the entry once no other caller uses it.
                    return;
                }

                var lionJobModel = new LionJobModel<TranslationProject>(writeableJob);

                // A fingerprint is generated only once per workspace and saved as the current
                // version, skipping validation and access checks. If the workspace already has
                // one, the clone carries it into ConnectorName.
                var writeableWorkspace = workspace.CreateWritableClone() as Workspace;
                if (string.IsNullOrEmpty(workspace.FingerPrintValue) && writeableWorkspace != null)
                {
                    writeableWorkspace.FingerPrintValue = Guid.NewGuid().ToString();
                    _contentRepository.Save(writeableWorkspace, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                }

                // Takes the name of the first site definition. If there is none or it is empty, it
                // falls back to the workspace CMSName with trailing slashes trimmed, for example
                // "Main//" becomes "Main".
                string siteName = _siteDefinitionRepository.List().ToList().FirstOrDefault()?.Name;
                if (string.IsNullOrEmpty(siteName))
                {
                    siteName = workspace.CMSName?.TrimEnd('/');
                }

                // Workspace code names are de-duplicated, and the job's null codes are dropped.
                // Both sets are passed together to AddAnalysisCodeValue when building the extended
                // metadata.
                var analysisCodeNames = workspace.AnalysisCodes?.Select(x => x.Name).Distinct();

                var capiAnalysisCodes = lionJobModel.CurrentJob.AnalysisCode?.Where(x => x != null)
                    .Select(x => new FenbeRio.Optimizely.ContentApi.Models.CapiAnalysisCode
                    {
                        Name = x.Name,
                        Value = x.Value
                    })
                    .ToList();

                // ConnectorName joins fingerprint, product and site; for example, fingerprint
                // "abc" and site "Main" give "abc Garveno Main Connector". A missing client,
                // creator or instruction is sent as "N/A", and a missing PO reference as an empty
                // string.
                var postJobRequestDto = new FenbeRio.Dto.PostJobRequestDto
                {
                    JobName = lionJobModel.CurrentJob.Name,
                    PoReference = lionJobModel.CurrentJob.PoReference,
                    DueDate = lionJobModel.CurrentJob.EndDate,
                    ShouldQuote = lionJobModel.CurrentJob.IsQuote,
                    ProviderId = lionJobModel.CurrentJob.ProviderId,
                    ConnectorName = writeableWorkspace.FingerPrintValue + " Garveno " + siteName + " Connector",
                    ConnectorVersion = FenbeRio.Optimizely.Workspace.Helpers.ConnectorHelper.GetConnectorInfo().ConnectorVersion,
                    ServiceType = _contentApiServiceType,
                    ExtendedMetadata = new FenbeRio.Optimizely.ContentApi.Models.ExtendedMetadata
                        {
                            { "Client", lionJobModel.CurrentJob.JobClient ?? "N/A" },
                            { "Creator", lionJobModel.CurrentJob.JobCreator ?? "N/A" },
                            { "SpecialInstruction", lionJobModel.CurrentJob.SpecialInstruction ?? "N/A" },
                            { "POReference", lionJobModel.CurrentJob.PoReference ?? "" }
                        }
                        .AddAnalysisCodeValue(analysisCodeNames, capiAnalysisCodes!)
                };

                // The workspace options are copied onto the project, so the project saved in
                // SubmitJobAsync records the settings used for this send.
                writeableJob.UseGroupedAssetHandling = workspace.UseGroupedAssetHandling;
                writeableJob.IsIncludeGetaContent = workspace.IsIncludeGetaContent;
                writeableJob.IsCopyMediaFiles = workspace.IsCopyMediaFiles;
                writeableJob.IsCopyDocumentFiles = workspace.IsCopyDocumentFiles;
                writeableJob.SendCompletedJob = workspace.SendCompletedJob;
                writeableJob.RestrictTranslatePropertyIds = workspace.RestrictTranslatePropertyIds;
                writeableJob.RestrictCopyPropertyIds = workspace.RestrictCopyPropertyIds;

                // Drops empty links and keeps the first item per content ID. For example, items
                // 10, 10 (another version) and 12 reduce to links for 10 and 12.
                var deduplicatedIds = writeableJob.Content.Items
                    .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                    .GroupBy(x => x.ContentLink.ID)
                    .Select(g => g.First().ContentLink)
                    .ToList();

                // The content list is rebuilt from the de-duplicated links. Items whose content is
                // marked deleted are left out, so they are neither serialized nor credited on any
                // request.
                writeableJob.Content = new ContentArea();

                foreach (var content in deduplicatedIds)
                {
                    if (_contentRepository.Get<IContent>(content).IsDeleted)
                    {
                        continue;
                    }

                    writeableJob.Content.Items.Add(new ContentAreaItem { ContentLink = content });
                }

                // The job is created before any file is built or uploaded, because sourceFile,
                // request and support-asset calls all carry the JobId returned here.
                var capiJobResponse = await _capiService.PostJobCapiApiAsync(postJobRequestDto, cancellationToken);

                if (capiJobResponse == null || string.IsNullOrEmpty(capiJobResponse.JobId))
                {
                    // A null response or empty JobId stops the whole send before any file is
                    // uploaded.
                    throw new CannotCreateCapiJobException();
                }

                // These values exist only on the in-memory project until SubmitJobAsync saves it.
                writeableJob.JobId = capiJobResponse.JobId;
                writeableJob.TranslationServiceStatus = capiJobResponse.StatusCode;

                MicrosoftLogger.LogInfoLion(_logger, writeableJob, "Created Job in Capi Success!!!");

                // Built from the rebuilt, de-duplicated content list, not from the items
                // originally on the project.
                var lionXmlJobs = GetXmlJobsData(writeableJob, workspace);

                foreach (var xmlData in lionXmlJobs)
                {
                    // Documents are sent one after another, and each one uploads a file per target
                    // language.
                    await CreateAndSendLionRequestAsync(xmlData, writeableJob, workspace, cancellationToken);
                }

                MicrosoftLogger.LogInfoLion(_logger, writeableJob, "Created Requests in Capi Success!!!");

                // Upload support assets to Capi
                await UploadSupportAssetsAsync(writeableJob, workspace, cancellationToken);

                // submit job
                await SubmitJobAsync(writeableJob, cancellationToken);

                MicrosoftLogger.LogInfoLion(_logger, writeableJob, "Send Job And Requests Success!!!");
            }
            finally
            {
                // Releases the semaphore and, once no other caller holds or waits on it, removes
                // its entry, so the dictionary does not keep an entry for every project ever sent.
                if (acquired)
                {
                    semaphore.Release();
                }
                lock (_semaphoreLock)
                {
                    if (--_jobSemaphoreUsers[writeableJob.ContentLink.ID.ToString()] == 0)
                    {
                        _jobSemaphores.Remove(writeableJob.ContentLink.ID.ToString());
                        _jobSemaphoreUsers.Remove(writeableJob.ContentLink.ID.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Loads each linked item in the project's source language and drops items that return
        /// null. The grouped-asset setting then decides between one document and one document per
        /// item.
        /// </summary>
        private List<Xml.TranslationProject> GetXmlJobsData(TranslationProject writeableJob, Workspace workspace)
        {
            var sourceLanguageSelector = new LanguageSelector(writeableJob.SourceLanguage);

            var mainContents = writeableJob.Content.Items
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector))
                .Where(x => x != null)
                .ToList();

            if (workspace.UseGroupedAssetHandling)
            {
                // One translation request for all items
                return new List<Xml.TranslationProject> { GetOneXmlGroupData(mainContents, writeableJob, workspace) };
            }

            // One request per item
            return GetMultipleXmlSingleData(mainContents, writeableJob, workspace);
        }

        /// <summary>
        /// Builds one XML project in two passes. The first pass serializes pages and hands the
        /// serializer the working contentList by ref, so it can change which items remain. The
        /// second pass serializes every non-null item left in that list as a block. The commerce
        /// node list is never filled, so it is always written as an empty array.
        /// </summary>
        private Xml.TranslationProject GetOneXmlGroupData(List<IContent> contents, TranslationProject job, Workspace workspace)
        {
            var commerceNodeAssets = new List<Xml.CommerceNode>();

            var xmlJob = new Xml.TranslationProject
            {
                NameElement = job.Name,
                Information = new Xml.Information { SourceLanguage = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML), SEOTranslation = job.SEOTranslation ? "Yes" : "No" },
                Environment = new Xml.UrlSegmentProperty { Data = _dxpApplicationContextService.GetCurrentEnvironment().ToString(), Translate = false }
            };
            var pageAssets = new List<Xml.Page>();
            var blockAssets = new List<Xml.Block>();
            // This is a copy, so changes the serializer makes through ref do not alter the
            // collection the page loop is iterating.
            var contentList = new List<IContent>(contents);
            foreach (var content in contents.AsEnumerable())
            {
                // Blocks are skipped here and picked up by the second pass over contentList.
                if (content == null || content is BlockData)
                {
                    continue;
                }

                // Sorts all versions of the item by save time, newest first, keeps those in the
                // item's language branch and takes the first. For example, two "en" versions saved
                // at T1 and T2 (T2 later) resolve to T2. First throws if no version matches that
                // language.
                var contentReference = _contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved).Where(x => x.LanguageBranch == content.LanguageBranch()).First().ContentLink;
                var iContent = _contentRepository.Get<IContent>(contentReference);
                if (iContent != null)
                {
                    // The cast assumes the page serializer returns an Xml.Page.
                    var page = (Xml.Page)_lionSerializerService.SerializePageWithNestedContents(iContent, job, workspace, ref contentList);
                    pageAssets.Add(page);
                }
            }

            foreach (var content in contentList.AsEnumerable())
            {
                if (content != null)
                {
                    var contentReference = _contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved).Where(x => x.LanguageBranch == content.LanguageBranch()).First().ContentLink;
                    var iContent = _contentRepository.Get<IContent>(contentReference);

                    if (iContent != null)
                    {
                        // Anything still in contentList is cast to Xml.Block here.
                        var block = (Xml.Block)_lionSerializerService.SerializeBlockWithNestedContents(iContent, job, workspace);
                        blockAssets.Add(block);
                    }
                }
            }

            xmlJob.PageAssets = pageAssets.ToArray();
            xmlJob.BlockAssets = blockAssets.ToArray();
            xmlJob.CommerceNodeAssets = commerceNodeAssets.ToArray();

            return xmlJob;
        }

        /// <summary>
        /// Produces one XML project per item, each with the same name and header fields as the
        /// grouped form. An item is dropped if its newest version in its language cannot be loaded,
        /// or if serialization returns neither a Page nor a Block.
        /// </summary>
        private List<Xml.TranslationProject> GetMultipleXmlSingleData(List<IContent> contents, TranslationProject job, Workspace workspace)
        {
            var lionXmlJobs = new List<Xml.TranslationProject>();

            foreach (var content in contents.AsEnumerable())
            {
                if (content != null)
                {
                    // Uses the same newest-saved-version rule as the grouped path.
                    var contentReference = _contentVersionRepository.List(content.ContentLink)
                        .OrderByDescending(y => y.Saved)
                        .Where(x => x.LanguageBranch == content.LanguageBranch()).First()
                        .ContentLink;

                    var iContent = _contentRepository.Get<IContent>(contentReference);
                    if (iContent == null)
                    {
                        continue;
                    }

                    var lionAssetDtos = _lionSerializerService.SerializeIContent(iContent, job, workspace);
                    var xmlJob = new Xml.TranslationProject
                    {
                        NameElement = job.Name,
                        Information = new Xml.Information { SourceLanguage = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML), SEOTranslation = job.SEOTranslation ? "Yes" : "No" },
                        Environment = new Xml.UrlSegmentProperty { Data = _dxpApplicationContextService.GetCurrentEnvironment().ToString(), Translate = false }
                    };

                    if (lionAssetDtos is Xml.Page page)
                    {
                        xmlJob.PageAssets = new[] { page };
                        lionXmlJobs.Add(xmlJob);
                    }
                    else if (lionAssetDtos is Xml.Block block)
                    {
                        xmlJob.BlockAssets = new[] { block };
                        lionXmlJobs.Add(xmlJob);
                    }
                }
            }

            return lionXmlJobs;
        }

        /// <summary>
        /// Works out the file name and which content the requests should credit, then sends one
        /// source file and one request per target language. The same xmlData object is reused with
        /// a different target language each time.
        /// </summary>
        private async Task CreateAndSendLionRequestAsync(
            Xml.TranslationProject xmlData,
            TranslationProject job,
            Workspace workspace,
            CancellationToken cancellationToken)
        {
            string fileName = xmlData.NameElement;
            var successContentRefs = new List<ContentReference>();

            // Determine file name and content references
            if (workspace.UseGroupedAssetHandling)
            {
                fileName = xmlData.NameElement;
                // In grouped mode every content link on the project is credited, and the file name
                // stays the project name.
                successContentRefs = job.Content.Items.Select(i => i.ContentLink).ToList();
            }
            else if (xmlData.PageAssets is { Length: > 0 } && !workspace.UseGroupedAssetHandling)
            {
                // Only the ID of the first page asset becomes the credited reference; its Name
                // becomes the file name.
                successContentRefs.Add(new ContentReference(xmlData.PageAssets.FirstOrDefault()!.Id));
                fileName = xmlData.PageAssets.FirstOrDefault()?.Name;
            }
            else if (xmlData.BlockAssets is { Length: > 0 } && !workspace.UseGroupedAssetHandling)
            {
                successContentRefs.Add(new ContentReference(xmlData.BlockAssets.FirstOrDefault()!.Id));
                fileName = xmlData.BlockAssets.FirstOrDefault()?.Name;
            }

            // With nothing to credit, for example a grouped project whose content list is empty,
            // no file is uploaded and no request is created.
            if (successContentRefs.Count == 0)
            {
                return;
            }

            // Languages are split on commas as stored; for example, "de,fr" produces two files and
            // two requests.
            var targetLanguages = job.TargetLanguages.Split(",");
            foreach (var lang in targetLanguages)
            {
                // The target language is set before serializing, so each language's bytes carry
                // that language's mapped code.
                xmlData.Information.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);

                var byteArrayAsset = _lionSerializerService.SerializeToByteAsset(xmlData);

                var sourceFile = new FenbeRio.Optimizely.ContentApi.Models.SourceFile
                {
                    JobId = job.JobId,
                    Filename = Regex.Replace(fileName, "[^a-zA-Z0-9\\s]", string.Empty) + "_" + lang + ".xml",
                    Filetype = _translationFileExtension,
                    FileId = null
                };

                // Passes "notsupport" as the path argument, whereas support uploads pass the
                // workspace's BrivarixNetworkSharePath.
                var postContentApiSourceFileResponse = await _capiService.PostSourceFileCapiApiAsync(
                    sourceFile, byteArrayAsset, StorageUploadSetting.Setting.TusClient, "notsupport", cancellationToken);

                // Each request targets a single language, gets a fresh GUID as its target native
                // id, and links to the file just uploaded by FileId.
                var createRequestInput = new FenbeRio.Optimizely.ContentApi.Models.CreateRequestFileAndKeyValue
                {
                    RequestName = fileName,
                    SourceNativeId = job.JobId,
                    SourceNativeLanguageCode = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                    TargetNativeLanguageCodes = new List<string> { LanguageMapping.Get(lang, workspace.LanguageMappingXML) },
                    TargetNativeIds = new List<string> { Guid.NewGuid().ToString() },
                    FmsFileId = postContentApiSourceFileResponse.FileId,
                    WordCount = 0
                };

                var requestCapiResponse = await _capiService.PostRequestCapiApiAsync(job.JobId, createRequestInput, cancellationToken);
                if (requestCapiResponse == null)
                {
                    throw new Exception();
                }

                // Creates a new request asset under the project, holding both the mapped language
                // code and the raw CMS language. Its AssetID and name come from the first request
                // in the service response.
                var writeableRequest = _contentRepository.GetDefault<TranslationProjectAsset>(job.ContentLink);
                writeableRequest.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                writeableRequest.EPiServerTargetLanguage = lang;
                writeableRequest.AssetID = requestCapiResponse.Embedded.Requests.FirstOrDefault()!.TargetNativeId;
                writeableRequest.Name = requestCapiResponse.Embedded.Requests.FirstOrDefault()?.RequestId;
                writeableRequest.RequestId = requestCapiResponse.Embedded.Requests.FirstOrDefault()?.RequestId;
                writeableRequest.AssetStatus = AssetEnum.InTranslation;

                AddSuccessSendingContentToAsset(writeableRequest, successContentRefs);
                _contentRepository.Save(writeableRequest, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);

                MicrosoftLogger.LogInfoLion(_logger, writeableRequest, "Send Asset Success!!!");
            }
        }

        /// <summary>
        /// Replaces any existing list with one entry per reference, in the given order and keeping
        /// duplicates.
        /// </summary>
        private static void AddSuccessSendingContentToAsset(TranslationProjectAsset writeableRequest, List<ContentReference> contents)
        {
            writeableRequest.SuccessSendContents = new ContentArea();

            foreach (var content in contents)
            {
                writeableRequest.SuccessSendContents.Items.Add(new ContentAreaItem
                {
                    ContentLink = content
                });
            }
        }

        /// <summary>
        /// Does nothing when the project has no support assets. Otherwise each referenced media
        /// item is loaded by ID, its blob bytes are uploaded, and a support asset linked to the
        /// returned FileId is created for the source and all target languages.
        /// </summary>
        private async Task UploadSupportAssetsAsync(TranslationProject job, Workspace workspace, CancellationToken cancellationToken)
        {
            if (job?.SupportAsset == null || !job.SupportAsset.Any())
            {
                return;
            }

            foreach (var reference in job.SupportAsset)
            {
                var mediaData = _contentRepository.Get<MediaData>(new ContentReference(reference.ID));
                var byteArrayBinaryData = _blobFactory.GetBlob(mediaData.BinaryData.ID).ReadAllBytes();

                // Initiate a file upload, we get an id back which identifies our uploaded file
                var sourceFile = new FenbeRio.Optimizely.ContentApi.Models.SourceFile
                {
                    JobId = job.JobId,
                    Filename = Regex.Replace(Path.GetFileNameWithoutExtension(mediaData.Name), "[^a-zA-Z0-9\\s]", string.Empty) + Path.GetExtension(mediaData.Name),
                    Filetype = Path.GetExtension(mediaData.Name),
                    FileId = null
                };

                var postContentApiSourceFileResponse = await _capiService.PostSourceFileCapiApiAsync(sourceFile, byteArrayBinaryData, StorageUploadSetting.Setting.TusClient, workspace.BrivarixNetworkSharePath, cancellationToken);
                if (postContentApiSourceFileResponse == null)
                {
                    throw new Exception();
                }

                // Uses the raw CMS language codes, unlike translation requests, which map codes
                // through LanguageMapping.
                var createSupportAsset = new FenbeRio.Optimizely.ContentApi.Models.CreateSupportAsset
                {
                    SourceNativeLanguageCode = job.SourceLanguage,
                    TargetNativeLanguageCodes = job.TargetLanguages.Split(',').ToList(),
                    FmsFileId = postContentApiSourceFileResponse.FileId
                };

                //Create the support asset with reference to the FileID
                var capiResponse = await _capiService.PostSupportAssetsCapiApiAsync(job.JobId, createSupportAsset, cancellationToken);

                if (capiResponse == null)
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Submits only when the validator allows it; otherwise nothing is submitted or saved, and
        /// the project keeps its earlier status. After submitting, it stores the provider
        /// reference, JobId, tracking id, percentage and status, then saves the project as the
        /// current version.
        /// </summary>
        private async Task SubmitJobAsync(TranslationProject job, CancellationToken cancellationToken)
        {
            // validate job is allowed to send
            var isAllow = await _lionJobValidatorService.IsAllowSendToTranslation(job, cancellationToken);
            if (isAllow)
            {
                var postSubmitCapiResponse = await _capiService.PutSubmitJobCapiApiAsync(job.JobId, job.ProviderId, cancellationToken);

                if (postSubmitCapiResponse == null)
                {
                    throw new CannotSubmitCapiJobException();
                }

                // here we get writable job
                var writableJob = job;
                // The project is saved below, so a read-only instance is replaced with a writable
                // clone first.
                if (job.IsReadOnly)
                {
                    writableJob = job.CreateWritableClone() as TranslationProject;
                }

                writableJob.GarnoNexID = postSubmitCapiResponse.ProviderReference;
                writableJob.JobId = postSubmitCapiResponse.JobId;
                writableJob.GlobalTrackingId = postSubmitCapiResponse.GlobalTrackingId;
                // Checks the stored copy, so a cancellation saved elsewhere while sending was in
                // progress keeps its Cancelled status instead of being overwritten with Sending.
                if (!IsCancelled(writableJob))
                {
                    writableJob.Status = (int)TranslationStatus.Sending;
                }

                // The percentage is derived from the submit response's status code, converted to
                // the job status enum.
                writableJob.PercentageCompleted = FenbeRio.Optimizely.Workspace.Helpers.ProjectHelper.GetCompletePercentageOfTranslation(postSubmitCapiResponse.StatusCode.ToEnum<FenbeRio.Optimizely.ContentApi.Models.JobStatusCodeEnum>());
                writableJob.TranslationServiceStatus = postSubmitCapiResponse.StatusCode;
                writableJob.IsSending = false;
                writableJob.Error = false;
                _contentRepository.Save(writableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }
        }

        /// <summary>
        /// Loads the project by ID alone, which reads the stored version rather than the in-memory
        /// instance being sent.
        /// </summary>
        private bool IsCancelled(TranslationProject translationProject)
        {
            var job = _contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            return job != null && job.Status == (int)TranslationStatus.Cancelled;
        }
    }
}
