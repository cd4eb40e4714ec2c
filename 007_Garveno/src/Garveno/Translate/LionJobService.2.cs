/*
 * Runs translation jobs, which are stored as CMS content, through three stages: send, import and
 * publish. Each stage talks to a remote translation API and records its progress on child asset
 * items under the job. Sending loads the job's distinct, undeleted content. It then does one of
 * two things. It can copy source-language values straight into target-language branches. Or it can
 * serialize the content to XML per target language, upload each file, create a remote request for
 * it and save one asset per request. Importing turns each asset's downloaded XML into new
 * target-language drafts built from the latest source version, then approves or rejects the remote
 * requests. Publishing publishes the common drafts recorded on each asset and can also complete
 * the remote job. The send, import and publish entry points first validate and save status
 * changes, then start the long work without awaiting it, and log any failure in a fault-only
 * continuation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Serialization;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.Routing;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Services;
using FenbeRio.Common;
using FenbeRio.Dto;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using Garveno.Translate.Xml;
using System.Data.SqlClient;

namespace Garveno.Translate
{
    /// <summary>
    /// Keeps no per-job state in fields. The job, the workspace and the asset objects are passed
    /// from method to method as writable clones, and every change reaches storage only through an
    /// explicit Save on the content repository.
    /// </summary>
    public class LionJobService : ILionJobService
    {
        private readonly ILionStorageService _lionStorageService;
        private readonly ILionEditorService _lionEditorService;
        private readonly ILionJobValidatorService _lionJobValidatorService;
        private readonly ILionSerializerService _lionSerializerService;
        private readonly IContentRepository _contentRepository;
        private readonly IBuildHelpers _buildHelpers;
        private readonly IContentTypeRepository _contentTypeRepository;
        /// <summary>
        /// Created in the constructor with a fixed "garveno" logger name instead of being injected.
        /// Every LogInfoLion and LogErrorLion call in this class writes through it.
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
        /// Sent as the ServiceType of every job that SendJobAndRequestToCapiAsync posts to the
        /// translation API.
        /// </summary>
        private const string _contentApiServiceType = "Translate File";
        /// <summary>
        /// Used as the Filetype of every generated translation file. The file names get their
        /// ".xml" suffix separately, as a literal string where each name is built.
        /// </summary>
        private const string _translationFileExtension = "xml";
        /// <summary>
        /// Static, so all instances share it. The constructor rebuilds it each time it runs, and
        /// the last instance built wins. All three asset senders use it to write the outgoing XML.
        /// </summary>
        private static XmlSerializer _wrappedAssetSerializer;
        /// <summary>
        /// This field and the three below it are created on first use inside DeserializeAssets and
        /// then cached for the life of the process. Each one is rooted at a different XML element
        /// type, so incoming files are matched against them in turn.
        /// </summary>
        private static XmlSerializer _tpSerializer;
        private static XmlSerializer _pageSerializer;
        private static XmlSerializer _commerceSerializer;
        private static XmlSerializer _blockSerializer;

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
            IDxpApplicationContextService dxpApplicationContextService
        )
        {
            _lionJobValidatorService = lionJobValidatorService;
            _lionStorageService = lionStorageService;
            _lionEditorService = lionEditorService;
            _lionSerializerService = lionSerializerService;
            _dxpApplicationContextService = dxpApplicationContextService;

            // The logger is not taken from the constructor parameters, so tests cannot replace it
            // through injection.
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

            // Lists the extra types the writer may meet under a TranslationProject root: page,
            // commerce, block and link types, their array forms, and CDATA sections. XmlSerializer
            // must know these to write members typed as arrays, objects or CDATA values.
            _wrappedAssetSerializer =
                new XmlSerializer(
                    typeof(Xml.TranslationProject),
                    new[]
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
                        typeof(XmlCDataSection)
                    }
                );
        }

        /// <summary>
        /// Validates the job, then branches. A copy-only job goes to OnlyCopy. Any other job is
        /// reset and handed to SendJobAndRequestToCapiAsync. In both branches the returned task is
        /// not awaited, so this method completes once the work has started, and callers learn of
        /// failures only from the job's saved Error fields and the log.
        /// </summary>
        public async Task SendJobAsync(int jobId, CancellationToken cancellationToken = default)
        {
            var translationProject = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            // Uses the first Workspace directly under the root page as the configuration for the
            // whole job. If there is no such child, null is passed to the validator and to every
            // method called later.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // validate job can be send
            _lionJobValidatorService.IsJobValidToSend(translationProject, workspace);

            // Every later status and error update is written to this clone, and the fault
            // continuations capture it. That lets them save the error onto the same object the
            // background work has been updating.
            var writeableJob = translationProject.CreateWritableClone() as TranslationProject;

            // Copy-only jobs never contact the translation service. They also skip
            // ResetJobIfResend, so any child assets the job already has are kept.
            if (writeableJob.IsCopySourceToTarget)
            {
                // ContinueWith with OnlyOnFaulted runs the handler only when OnlyCopy throws.
                // t.Exception is the task's AggregateException, so the message saved on the job is
                // that wrapper's message, not the inner exception's.
                OnlyCopy(writeableJob, workspace, cancellationToken)
                .ContinueWith(t =>
                {
                    // The error is written back only while the job's Status is below 3. Either
                    // way, the failure is logged with the full exception.
                    if (writeableJob.Status < 3)
                    {
                        writeableJob.Error = true;
                        writeableJob.ErrorMessage = t.Exception.Message;
                        _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
                    }
                    _logger.LogErrorLion(writeableJob, t.Exception, "Send Job Failed!!!");
                }, TaskContinuationOptions.OnlyOnFaulted)
                .ConfigureAwait(false);
                // Returning here keeps copy jobs from also going through the send path below.
                return;
            }

            // Runs synchronously before the background send starts. Any caller that reads the job
            // right after this method returns therefore sees the reset values: IsSending true,
            // Status 1 and no error.
            ResetJobIfResend(writeableJob);

            // Uses the same fault handling as the copy branch. It catches exceptions from any step
            // of the remote send, including asset creation, support uploads and submission.
            SendJobAndRequestToCapiAsync(writeableJob, workspace, cancellationToken)
                .ContinueWith(t =>
                {
                    if (writeableJob.Status < 3)
                    {
                        writeableJob.Error = true;
                        writeableJob.ErrorMessage = t.Exception.Message;
                        _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
                    }
                    _logger.LogErrorLion(writeableJob, t.Exception, "Send Job Failed!!!");
                }, TaskContinuationOptions.OnlyOnFaulted)
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Validates the job and its assets, moves every selected asset from ReadyForImport to
        /// Importing, and starts ImportContentsOfJobAsync on that list without awaiting it. A null
        /// or empty lang imports every ready asset. Otherwise only assets whose mapped target
        /// language equals lang are imported.
        /// </summary>
        public async Task ImportJobAsync(int jobId, string lang, CancellationToken cancellationToken = default)
        {
            var job = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // Loads writable clones of every child asset that has a content link. The status
            // changes made below are saved from these clones.
            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(job.ContentLink)
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .Select(x => x.CreateWritableClone() as TranslationProjectAsset)
                .ToList();

            _lionJobValidatorService.IsJobValidToImport(job, workspace, assets);

            var writeableJob = job.CreateWritableClone() as TranslationProject;

            // The DoImport timestamp is stamped and saved only for a whole-job import. A
            // single-language import leaves it unchanged.
            if (string.IsNullOrEmpty(lang))
            {
                writeableJob.DoImport = DateTime.Now.ToUniversalTime();
                _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
            }

            var assetsList = new List<TranslationProjectAsset>();
            foreach (var writeableAsset in assets)
            {
                // lang is compared with the code returned by LanguageMapping.Get from the
                // workspace mapping XML, not with the asset's CMS language name. Callers must
                // therefore pass the mapped code.
                if (!string.IsNullOrEmpty(lang) && (LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) != lang))
                {
                    continue;
                }
                // Assets in any status other than ReadyForImport are skipped. An asset that is
                // already Importing is not picked up a second time.
                if (writeableAsset.AssetStatus != AssetEnum.ReadyForImport)
                {
                    continue;
                }
                // Each asset is saved as Importing before the background work starts. Its stored
                // status therefore changes even if the import fails later;
                // ImportContentsOfJobAsync moves a failed asset back to ReadyForImport.
                writeableAsset.AssetStatus = AssetEnum.Importing;
                _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);

                assetsList.Add(writeableAsset);
            }

            // Not awaited. The continuation runs only on fault and logs the unchanged job object
            // without the exception itself. The details of each failed asset are logged inside
            // ImportContentsOfJobAsync.
            ImportContentsOfJobAsync(workspace, writeableJob, assetsList, lang, cancellationToken)
            .ContinueWith(t => { _logger.LogErrorLion(job, "Import Job Failed!!!"); }, TaskContinuationOptions.OnlyOnFaulted)
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Follows the same pattern as ImportJobAsync. Only assets in the Imported status are
        /// chosen, they are moved to Publishing, and PublishContentsOfJobAsync runs in the
        /// background. A null or empty lang selects the whole job and stamps DoPublish.
        /// </summary>
        public async Task PublishJobAsync(int jobId, string lang, CancellationToken cancellationToken = default)
        {
            var job = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(job.ContentLink)
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .Select(x => x.CreateWritableClone() as TranslationProjectAsset)
                .ToList();

            _lionJobValidatorService.IsJobValidToPublish(job, workspace, assets);

            var writeableJob = job.CreateWritableClone() as TranslationProject;

            // DoPublish is set here and later cleared by PublishContentsOfJobAsync, but only once
            // every asset has published without an exception.
            if (string.IsNullOrEmpty(lang))
            {
                writeableJob.DoPublish = DateTime.Now.ToUniversalTime();
                _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
            }

            var assetsList = new List<TranslationProjectAsset>();
            foreach (var writeableAsset in assets)
            {
                if (!string.IsNullOrEmpty(lang) && (LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) != lang))
                {
                    continue;
                }
                // Only assets that finished import successfully are published. Assets still in
                // ReadyForImport, Importing or Publishing are left alone.
                if (writeableAsset.AssetStatus != AssetEnum.Imported)
                {
                    continue;
                }

                // Saved before the background work starts. PublishContentsOfJobAsync later
                // replaces this with Published, or with Imported if something failed.
                writeableAsset.AssetStatus = AssetEnum.Publishing;
                _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);

                assetsList.Add(writeableAsset);
            }

            // Not awaited. The fault continuation logs the job with the exception, which here is
            // the CannotPublishJobException raised once all assets have been processed.
            PublishContentsOfJobAsync(workspace, writeableJob, assetsList, lang, cancellationToken)
            .ContinueWith(t => { _logger.LogErrorLion(job, t.Exception, "Publish Job Failed!!!"); }, TaskContinuationOptions.OnlyOnFaulted)
            .ConfigureAwait(false);
        }

        /// <summary>
        /// The only stage that awaits its work. Cancelling is handed entirely to ProjectHelper,
        /// using the job's content id.
        /// </summary>
        public async Task CancelJobAsync(int jobId, CancellationToken cancellationToken = default)
        {
            await ProjectHelper.CancelAsync(new ContentReference(jobId), _contentRepository, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles a job that copies source content into target languages without using the
        /// translation service. It builds assets in the same shapes the service path builds, marked
        /// InTranslation with a placeholder request id. It then imports them at once by creating
        /// target-language drafts from the latest source versions, and finally recomputes the job
        /// status.
        /// </summary>
        private async Task OnlyCopy(
            TranslationProject writeableJob,
            Workspace workspace,
            CancellationToken cancellationToken)
        {
            // Removes duplicate job items by content id and keeps the first link of each group.
            // For example, items linking to ids 5, 5 and 7 become 5 and 7. Empty links are dropped
            // before grouping.
            var contentList = writeableJob.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).GroupBy(x => x.ContentLink.ID).Select(g => g.First().ContentLink).ToList();
            writeableJob.Content = new ContentArea();
            foreach (var content in contentList)
            {
                // Deleted content is left out of the rebuilt Content area. Only the surviving
                // links go into the assets created below.
                if (_contentRepository.Get<IContent>(content).IsDeleted)
                {
                    continue;
                }
                writeableJob.Content.Items.Add(new ContentAreaItem { ContentLink = content });
            }
            _logger.LogInfoLion(writeableJob, "Created Job in Capi Success!!!");

            // Get Contents
            var sourceLanguageSelector = new LanguageSelector(writeableJob.SourceLanguage);
            // Loads each remaining item in the job's source language. These loaded items become
            // the asset contents and the list checked for emptiness below.
            var contentLanguage = writeableJob.Content.Items
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector))
                .ToList();

            // Raising here faults the task. SendJobAsync's continuation then records the message
            // on the job if its Status is below 3.
            if (!contentLanguage.Any())
            {
                throw new NotExistContentException();
            }

            // TargetLanguages is a comma-separated list and its entries are not trimmed. "en,de"
            // gives "en" and "de", while "en, de" gives "en" and " de".
            var languages = writeableJob.TargetLanguages.Split(',');
            // Grouped handling creates one asset per target language, and each asset lists every
            // content item. Otherwise one asset is created for each pair of content and language.
            if (workspace.UseGroupedAssetHandling)
            {
                foreach (var language in languages)
                {
                    // GetDefault creates a new, unsaved asset under the job. It becomes stored
                    // content only when it is saved below.
                    var writeableAsset = _contentRepository.GetDefault<TranslationProjectAsset>(writeableJob.ContentLink);
                    writeableAsset.TargetLanguage = LanguageMapping.Get(language, workspace.LanguageMappingXML);
                    writeableAsset.EPiServerTargetLanguage = language;
                    writeableAsset.Name = "copygroup_" + writeableJob.ContentLink.ID.ToString();
                    writeableAsset.RequestId = "No Request ID";
                    writeableAsset.AssetStatus = AssetEnum.InTranslation;
                    // The asset is saved first so that it has a reference.
                    // AddSuccessSendingContentToAsset then reloads it and saves its
                    // SuccessSendContents as a separate step.
                    var newContentReference = _contentRepository.Save(writeableAsset, SaveAction.Save);
                    AddSuccessSendingContentToAsset(newContentReference, contentLanguage);
                    _logger.LogInfoLion(writeableAsset, "Send Copy Success!!!");
                }
            }
            else
            {
                // With two content items and three target languages, this loop saves six assets.
                // Each asset holds exactly one content link in SuccessSendContents.
                foreach (var content in contentLanguage)
                {
                    foreach (var language in languages)
                    {
                        var writeableAsset = _contentRepository.GetDefault<TranslationProjectAsset>(writeableJob.ContentLink);
                        writeableAsset.TargetLanguage = LanguageMapping.Get(language, workspace.LanguageMappingXML);
                        writeableAsset.EPiServerTargetLanguage = language;
                        writeableAsset.Name = content.Name;
                        writeableAsset.RequestId = "No Request ID";
                        writeableAsset.AssetStatus = AssetEnum.InTranslation;
                        writeableAsset.SuccessSendContents = new ContentArea();
                        writeableAsset.SuccessSendContents.Items.Add(new ContentAreaItem { ContentLink = content.ContentLink });
                        _contentRepository.Save(writeableAsset, SaveAction.Save);
                        _logger.LogInfoLion(writeableAsset, "Send Copy Success!!!");
                    }
                }
            }

            // Reloads every child asset of the job, including the ones just created. Any assets
            // the job already had are imported again here as well.
            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .Select(x => x.CreateWritableClone() as TranslationProjectAsset)
                .ToList();

            var successAssets = 0;
            foreach (var asset in assets)
            {
                // Assets without SuccessSendContents are skipped. They are not counted and their
                // status is not changed.
                if (asset.SuccessSendContents == null)
                {
                    continue;
                }
                // CultureInfo.GetCultureInfo throws CultureNotFoundException for names it does not
                // know. Such an exception faults the whole copy and is handled by SendJobAsync's
                // continuation.
                var culture = CultureInfo.GetCultureInfo(asset.EPiServerTargetLanguage);
                var sourceCulture = CultureInfo.GetCultureInfo(writeableJob.SourceLanguage);
                var successItemsCount = 0;
                asset.SuccessImportedContents = new ContentArea();
                asset.FailedImportedContents = new ContentArea();
                foreach (var item in asset.SuccessSendContents.Items)
                {
                    // An item is skipped silently in three cases: it cannot be loaded in the
                    // source language, its content type is not available, or it is deleted. The
                    // asset can still end up Imported with no contents.
                    if (!_contentRepository.TryGet<IContent>(item.ContentLink, sourceCulture, out var sourceContent)
                        || !_contentTypeRepository.Load(sourceContent.ContentTypeID).IsAvailable
                        || sourceContent.IsDeleted)
                    {
                        continue;
                    }

                    //Get Data with latest version
                    var latestVersionData = sourceContent.GetContentDataLastVersion<ContentData>(writeableJob.SourceLanguage);


                    // Creates a target-language branch from the latest source version. If the call
                    // returns null, the exception below stops the whole copy, not just this one
                    // item.
                    var writeableData = _contentRepository.CreateLanguageBranch<ContentData>(latestVersionData.ContentLink, culture);
                    if (writeableData == null)
                    {
                        throw new Exception("Failed to create a writable  clone of " + ((IContent)latestVersionData).GetIdentity());
                    }
                    // ImportOption is stored as the string form of the enum's integer value. Only
                    // an exact match with Merge's number turns on merging of content areas.
                    var isMerge = writeableJob.ImportOption == ((int)ImportOption.Merge).ToString();
                    CreateLanguageBranchAndCopy(writeableJob, isMerge, workspace, latestVersionData, writeableData, culture);

                    // Saved with SkipValidation and no Publish flag, so the result is a draft.
                    // SetCommonDraft then makes this version the one editors and the publish stage
                    // open.
                    var newContentReference = _contentRepository.Save(writeableData as IContent, SaveAction.SkipValidation);
                    _contentVersionRepository.SetCommonDraft(newContentReference);

                    //Add Content To Project
                    if (writeableJob.ProjectId > 0)
                    {
                        // Only a positive ProjectId adds the new draft to a CMS project.
                        _lionEditorService.AddContentToProject(writeableJob.ProjectId, writeableData);
                    }

                    // Records the reference of the saved version. GetPublishableContents later
                    // reads these references to decide what gets published.
                    asset.SuccessImportedContents.Items.Add(new ContentAreaItem { ContentLink = newContentReference });
                    successItemsCount++;
                }

                if (successItemsCount == 0)
                {
                    _logger.LogInfoLion(asset, "No Content Imported!!!");
                }

                // The asset is marked Imported whether or not any content was copied. A zero count
                // is only logged.
                asset.IsError = false;
                asset.AssetStatus = AssetEnum.Imported;
                asset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                _contentRepository.Save(asset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
                successAssets += 1;
                _logger.LogInfoLion(asset, "Import Asset Success!!!");
            }

            if (successAssets == 0)
            {
                _logger.LogInfoLion(writeableJob, "No Asset Imported!!!");
            }
            else
            {
                _logger.LogInfoLion(writeableJob, "Import Job Success!!!");
            }


            // Job Status becomes the lowest AssetStatus value among its assets. For example,
            // assets with status values 4 and 5 give the job a Status of 4. If there are no
            // assets, Min throws InvalidOperationException.
            var assetTasks = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .ToList();
            writeableJob.Status = assetTasks.Min(s => (int)s.AssetStatus);
            // Copy jobs finish in one pass, so they are marked fully complete here. The service
            // path takes its percentage from the remote status code instead.
            writeableJob.PercentageCompleted = 100;
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
        }


        /// <summary>
        /// Runs the remote send in a fixed order. It posts the job, rebuilds the job's content
        /// list, creates the file requests and saves an asset for each, uploads any support assets,
        /// and then submits. Each later step uses the JobId returned by the first, so the order
        /// must not change.
        /// </summary>
        private async Task SendJobAndRequestToCapiAsync(TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken)
        {
            var currentJobModel = new LionJobModel<TranslationProject>(writeableJob);
            var workspaceClone = workspace.CreateWritableClone() as Workspace;
            // The fingerprint is generated once and saved on the workspace. Later sends reuse it,
            // so the connector name stays stable between jobs.
            if (string.IsNullOrEmpty(workspace.FingerPrintValue) && workspaceClone != null)
            {
                workspaceClone.FingerPrintValue = Guid.NewGuid().ToString();
                _contentRepository.Save(workspaceClone, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
            }

            // Takes its name from the first site definition. If there is none, it falls back to
            // the workspace's CMSName with any trailing slashes removed.
            var cmsName = _siteDefinitionRepository.List().ToList().FirstOrDefault()?.Name;
            if (string.IsNullOrEmpty(cmsName))
            {
                cmsName = workspace.CMSName?.TrimEnd('/');
            }

            // Both lists may be null. AddAnalysisCodeValue receives them as they are and merges
            // them into the metadata.
            var analysisNameList = workspace.AnalysisCodes?.Select(x => x.Name).Distinct();
            var analysisCodeList = currentJobModel.CurrentJob.AnalysisCode?.Where(x => x != null).Select(x => new CapiAnalysisCode { Name = x.Name, Value = x.Value }).ToList();
            // The connector name has the form "<fingerprint> Garveno <cmsName> Connector". It
            // reads the fingerprint from workspaceClone, so it includes a value generated just
            // above. Missing client, creator and instruction values are sent as "N/A".
            var postJobRequestDto = new PostJobRequestDto
            {
                JobName = currentJobModel.CurrentJob.Name,
                PoReference = currentJobModel.CurrentJob.PoReference,
                DueDate = currentJobModel.CurrentJob.EndDate,
                ShouldQuote = currentJobModel.CurrentJob.IsQuote,
                ProviderId = currentJobModel.CurrentJob.ProviderId,
                ConnectorName = workspaceClone.FingerPrintValue + @" Garveno " + cmsName + " Connector",
                ConnectorVersion = ConnectorHelper.GetConnectorInfo().ConnectorVersion,
                ServiceType = _contentApiServiceType,
                ExtendedMetadata = new ExtendedMetadata
                {
                    {"Client",  currentJobModel.CurrentJob.JobClient ?? "N/A"},
                    {"Creator",  currentJobModel.CurrentJob.JobCreator  ?? "N/A"},
                    {"SpecialInstruction", currentJobModel.CurrentJob.SpecialInstruction ?? "N/A"},
                    {"POReference", currentJobModel.CurrentJob.PoReference ?? ""}
                }.AddAnalysisCodeValue(analysisNameList, analysisCodeList)
            };

            // Send Job
            var postJobResult = await _capiService.PostJobCapiApiAsync(postJobRequestDto, cancellationToken).ConfigureAwait(false);
            // A null result or an empty JobId stops the send before any content or asset work
            // begins.
            if (postJobResult == null || string.IsNullOrEmpty(postJobResult.JobId))
            {
                throw new CannotCreateCapiJobException();
            }

            // The remote JobId is kept only on the in-memory job clone here. It is written to
            // storage when SubmitJobAsync saves the job.
            writeableJob.JobId = postJobResult.JobId;
            writeableJob.TranslationServiceStatus = postJobResult.StatusCode;

            // Removes duplicates by content id and drops deleted items, as OnlyCopy does, so each
            // content item is sent once.
            var contentList = writeableJob.Content.Items
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .GroupBy(x => x.ContentLink.ID)
                .Select(g => g.First().ContentLink)
                .ToList();

            writeableJob.Content = new ContentArea();
            foreach (var content in contentList)
            {
                if (_contentRepository.Get<IContent>(content).IsDeleted)
                {
                    continue;
                }
                writeableJob.Content.Items.Add(new ContentAreaItem { ContentLink = content });
            }
            // This message is logged after the remote job has been created and the content list
            // rebuilt.
            _logger.LogInfoLion(writeableJob, "Created Job in Capi Success!!!");

            // Create And Send Assets
            await CreateAndSendAssetsOfJobAsync(writeableJob, workspace, cancellationToken)
            .ConfigureAwait(false);
            _logger.LogInfoLion(writeableJob, "Created Requests in Capi Success!!!");

            // Upload Support Assets
            await UploadSupportAssetsAsync(writeableJob, workspace, cancellationToken)
            .ConfigureAwait(false);

            // SubmitJobAsync may do nothing if the validator does not allow submission. In that
            // case the job keeps the Status 1 set by ResetJobIfResend.
            await SubmitJobAsync(writeableJob, cancellationToken)
            .ConfigureAwait(false);
            _logger.LogInfoLion(writeableJob, "Send Job And Requests Success!!!");
        }

        /// <summary>
        /// Imports each selected asset that has downloaded XML. Successful assets are marked
        /// Imported and queued for remote approval. Failed assets are returned to ReadyForImport
        /// with their error message and queued for rejection. The method raises
        /// CannotImportJobException if any asset failed, and otherwise recomputes the job status.
        /// </summary>
        private async Task ImportContentsOfJobAsync(Workspace workspace, TranslationProject writeableJob, List<TranslationProjectAsset> writeableAssets, string lang, CancellationToken cancellationToken = default)
        {
            List<string> approveRequests = new List<string>();
            List<string> rejectRequests = new List<string>();
            var successAssets = 0;

            var hasErrors = false;
            foreach (var writeableAsset in writeableAssets)
            {
                // Repeats the language filter that the caller already applied, so passing a
                // pre-filtered list has no further effect.
                if (!string.IsNullOrEmpty(lang) && (LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) != lang))
                {
                    continue;
                }
                // An asset with no DownloadedXML is skipped. It keeps the Importing status saved
                // by ImportJobAsync and is added to neither request list.
                if (writeableAsset.DownloadedXML == null)
                {
                    continue;
                }

                // Fresh areas are set so that each import attempt records only its own successes
                // and failures.
                writeableAsset.SuccessImportedContents = new ContentArea();
                writeableAsset.FailedImportedContents = new ContentArea();
                try
                {
                    // ImportContentFromXml saves the asset itself and throws AggregateException if
                    // any content item failed. That lands in the catch below.
                    ImportContentFromXml(writeableAsset, workspace, writeableJob, new LanguageSelector(writeableJob.SourceLanguage));

                    writeableAsset.IsError = false;
                    writeableAsset.AssetStatus = AssetEnum.Imported;
                    writeableAsset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                    _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);

                    // The RequestId is queued for approval only after the asset has been saved as
                    // Imported.
                    approveRequests.Add(writeableAsset.RequestId);
                    successAssets += 1;
                    _logger.LogInfoLion(writeableAsset, "Import Asset Success!!!");
                }
                catch (Exception e)
                {
                    // For an AggregateException, the stored message joins the inner exceptions'
                    // messages with newlines. Each failed content item then shows up on its own
                    // line.
                    var message = e.Message as string;
                    if (e is AggregateException aggregateException)
                    {
                        message = string.Join("\n", aggregateException.InnerExceptions.Select(ie => ie.Message).ToList());
                    }
                    hasErrors = true;
                    rejectRequests.Add(writeableAsset.RequestId);
                    writeableAsset.ImportedDate = null;
                    // Moving the asset back to ReadyForImport lets a later ImportJobAsync call
                    // pick it up again.
                    writeableAsset.AssetStatus = AssetEnum.ReadyForImport;
                    writeableAsset.IsError = true;
                    writeableAsset.ServiceErrorMessage = message;
                    _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
                    _logger.LogErrorLion(writeableAsset, e, "Import Asset Failed!!!");
                }
            }

            // Both calls run on the thread pool and are not awaited, so approval and rejection go
            // on in parallel with the rest of this method. RejectDeliveriesAsync does nothing for
            // an empty list, while DeliveryApprovalAsync is always called.
            Task.Run(() => RejectDeliveriesAsync(writeableJob.JobId, rejectRequests, cancellationToken))
            .ContinueWith(t => { _logger.LogErrorLion(writeableJob, t.Exception, "Send Reject Requests Failed!!!"); }, TaskContinuationOptions.OnlyOnFaulted)
                .ConfigureAwait(false);

            Task.Run(() => DeliveryApprovalAsync(writeableJob.JobId, approveRequests, cancellationToken))
            .ContinueWith(t => { _logger.LogErrorLion(writeableJob, t.Exception, "Send Reject Requests Failed!!!"); }, TaskContinuationOptions.OnlyOnFaulted)
                .ConfigureAwait(false);

            // Raised after the asset saves and the approval and rejection dispatches. Those
            // effects stay in place, but the job status is not recomputed on this path.
            if (hasErrors)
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

            // Sets the job Status to the lowest status among its assets, as in OnlyCopy. This is
            // saved only when every asset imported without error.
            var assetTasks = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .ToList();
            writeableJob.Status = assetTasks.Min(s => (int)s.AssetStatus);
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
        }

        /// <summary>
        /// Publishes, for each selected asset, the target-language common drafts of its recorded
        /// content. Failures are gathered per asset: an asset with any failure goes back to
        /// Imported, and one with none becomes Published. It raises CannotPublishJobException once
        /// all assets are saved if any single publish failed. Otherwise it clears the publish
        /// request, optionally completes the remote job, and recomputes the job status.
        /// </summary>
        private async Task PublishContentsOfJobAsync(Workspace workspace, TranslationProject writeableJob, List<TranslationProjectAsset> writeableAssets, string lang, CancellationToken cancellationToken = default)
        {
            var successAssets = 0;

            var publishSuccess = true;
            foreach (var writeableAsset in writeableAssets)
            {
                if (!string.IsNullOrEmpty(lang) && (LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) != lang))
                {
                    continue;
                }
                // Fresh areas are set so that each asset records only the results of this publish
                // run.
                writeableAsset.PublishedContents = new ContentArea();
                writeableAsset.FailedPublishContents = new ContentArea();
                var publishContentsCount = 0;
                var exceptionList = new List<Exception>();
                var publishableContents = new List<ContentReference>();
                // A failure while building the list is recorded and leaves the list empty. The
                // asset then counts as failed below, but publishSuccess stays true, so the
                // job-level exception is not raised for it.
                try
                {
                    publishableContents = GetPublishableContents(writeableAsset, writeableJob);
                }
                catch (Exception ex)
                {
                    exceptionList.Add(ex);
                }
                // publish content
                foreach (var contentReference in publishableContents.ToList())
                {
                    // Empty references and deleted content are skipped. They count as neither
                    // published nor failed.
                    if (ContentReference.IsNullOrEmpty(contentReference) || _contentRepository.Get<IContent>(contentReference).IsDeleted)
                    {
                        continue;
                    }
                    try
                    {
                        // Publishable stores the integer value of the enum as a string. In the
                        // mode where source content must be published first, an unpublished source
                        // common draft throws. That is recorded as a failure for this item only.
                        if (writeableJob.Publishable == ((int)PublishableEnum.PublishContentsOnlyIfSourceLanguageIsPublished).ToString()
                            && _contentVersionRepository.LoadCommonDraft(contentReference, writeableJob.SourceLanguage).Status != VersionStatus.Published)
                        {
                            throw new OnlyPublishIfSourceContentPublishedException();
                        }

                        var contentDraft = _contentVersionRepository.LoadCommonDraft(contentReference, writeableAsset.EPiServerTargetLanguage);
                        // Content with no target-language common draft is skipped without counting
                        // as a failure.
                        if (contentDraft == null || ContentReference.IsNullOrEmpty(contentDraft.ContentLink) || !contentDraft.IsCommonDraft)
                        {
                            continue;
                        }

                        // Loads the exact draft version through its versioned link and saves a
                        // writable clone with Publish. This publishes that draft and not whatever
                        // version is currently published.
                        var content = _contentRepository.Get<ContentData>(contentDraft.ContentLink).CreateWritableClone() as IContent;
                        _contentRepository.Save(content, SaveAction.Publish | SaveAction.SkipValidation);
                        writeableAsset.PublishedContents = (writeableAsset.PublishedContents == null)
                            ? new ContentArea()
                            : writeableAsset.PublishedContents;
                        // Records the unversioned reference that was checked, not the draft's
                        // versioned link.
                        writeableAsset.PublishedContents.Items.Add(new ContentAreaItem { ContentLink = contentReference });
                        publishContentsCount += 1;
                    }
                    catch (Exception ex)
                    {
                        publishSuccess = false;
                        exceptionList.Add(ex);
                        writeableAsset.FailedPublishContents = (writeableAsset.FailedPublishContents == null)
                            ? new ContentArea()
                            : writeableAsset.FailedPublishContents;
                        writeableAsset.FailedPublishContents.Items.Add(new ContentAreaItem { ContentLink = contentReference });
                    }
                }
                // Each message is added with AddTop into a single string. An asset with any
                // failure is returned to Imported so that a later PublishJobAsync call can select
                // it again.
                if (exceptionList.Any())
                {
                    var exceptionMessages = "";
                    foreach (var exception in exceptionList)
                    {
                        exceptionMessages = exceptionMessages.AddTop(exception.Message);
                    }

                    writeableAsset.IsError = true;
                    writeableAsset.AssetStatus = AssetEnum.Imported;
                    writeableAsset.ServiceErrorMessage = exceptionMessages;
                    _logger.LogErrorLion(writeableAsset, new AggregateException(exceptionList), "Publish Asset Failed!!!");
                }
                else if (publishContentsCount == 0)
                {
                    // No content published and no errors still counts as Published. It does not
                    // add to successAssets.
                    writeableAsset.AssetStatus = AssetEnum.Published;
                    writeableAsset.IsError = false;
                    _logger.LogInfoLion(writeableAsset, "No Content Published!!!");
                }
                else
                {
                    writeableAsset.AssetStatus = AssetEnum.Published;
                    writeableAsset.IsError = false;
                    writeableAsset.PublishedDate = DateTime.Now.ToUniversalTime();
                    successAssets += 1;
                    _logger.LogInfoLion(writeableAsset, "Publish Asset Success!!!");
                }
                _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
            }

            // Raised only after every asset has been saved. On this path DoPublish stays set and
            // the job status is not recomputed.
            if (!publishSuccess)
            {
                throw new CannotPublishJobException();
            }
            // These cleared values are saved only at the end of the method, together with the
            // recomputed status.
            writeableJob.DoPublish = null;
            writeableJob.DoPublishLanguage = string.Empty;
            writeableJob.Error = false;

            if (workspace.SendCompletedJob)
            {
                try
                {
                    // Builds a separate ContentApiService from the workspace's API settings
                    // instead of using the injected service.
                    var _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                    writeableJob.Status = 7;
                    var _instanceContentApiService = new ContentApiService(_apiSetting);
                    var translationRequest = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, writeableJob.JobId).ConfigureAwait(false);
                    // Approves every request the remote service lists for the job, not only the
                    // ones handled in this run.
                    var requestIdsDto = new ArrayOfRequestIds { RequestIds = translationRequest.Embedded.Requests.Select(x => x.RequestId).ToList() };
                    if (await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider, writeableJob.JobId, requestIdsDto).ConfigureAwait(false) != null)
                    {
                        // The remote job is completed only when the approval call returns a
                        // non-null result. The returned status code is stored on the job.
                        var result = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, writeableJob.JobId).ConfigureAwait(false);
                        if (result != null)
                        {
                            writeableJob.TranslationServiceStatus = result?.StatusCode;
                        }
                    }
                    _logger.LogInfoLion(writeableJob, "Submit Complete Job Success!!!");
                }
                catch
                {
                    const string message = "Submit Complete Job Failed!!!";
                    _logger.LogErrorLion(writeableJob, message);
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

            var assetTasks = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink)
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .ToList();
            // The Status of 7 set while completing is replaced here by the lowest asset status
            // before the save.
            writeableJob.Status = assetTasks.Min(s => (int)s.AssetStatus);
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
        }


        #region Utilities
        /// <summary>
        /// Collects the asset's ItemRef when it is set, then each successfully imported reference
        /// whose id differs from ItemRef and does not appear among the failed imports. For example,
        /// ItemRef 10, successes 10, 11 and 12, and failures 12 give 10 and 11.
        /// </summary>
        private static List<ContentReference> GetPublishableContents(TranslationProjectAsset writeableAsset, TranslationProject writeableJob)
        {
            var publishableContents = new List<ContentReference>();
            if (!ContentReference.IsNullOrEmpty(writeableAsset.ItemRef))
            {
                publishableContents.Add(writeableAsset.ItemRef);
            }

            if (writeableAsset.SuccessImportedContents != null && writeableAsset.SuccessImportedContents.Items.Any())
            {
                var importedContentReferences = writeableAsset.SuccessImportedContents
                    .Items.Where(a => !ContentReference.IsNullOrEmpty(a.ContentLink) &&
                                        a.ContentLink.ID != writeableAsset.ItemRef?.ID)
                    .Select(a => a.ContentLink)
                    .ToList();

                foreach (var item in importedContentReferences)
                {
                    if (writeableAsset.FailedImportedContents != null && writeableAsset.FailedImportedContents.Items.Any(i => !ContentReference.IsNullOrEmpty(i.ContentLink) && i.ContentLink.ID == item.ID))
                    {
                        continue;
                    }
                    publishableContents.Add(item);
                }
            }

            return publishableContents;
        }
        /// <summary>
        /// Reads a downloaded file whose root may be a full TranslationProject, a single Page, a
        /// CommerceNode or a Block, and flattens it into a list of asset entries. If no serializer
        /// recognises the root, the result is empty.
        /// </summary>
        private List<IAssetDtoType> DeserializeAssets(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            var results = new List<IAssetDtoType>();

            // Each serializer is assigned to its static field on first use and reused afterwards.
            // XmlSerializer construction is costly, and each of the four covers a different root
            // element.
            var tpSerializer = _tpSerializer = _tpSerializer ?? new XmlSerializer(typeof(Xml.TranslationProject),
                                                  new[]
                                                  {
                                                      typeof(GenericString[]),
                                                      typeof(Block),
                                                      typeof(Block[]),
                                                      typeof(Link),
                                                      typeof(Link[]),
                                                      typeof(XmlCDataSection)
                                                  }
                                                );
            var pageSerializer = _pageSerializer = _pageSerializer ?? new XmlSerializer(typeof(Page),
                                                    new[]
                                                    {
                                                        typeof(GenericString[]),
                                                        typeof(Block),
                                                        typeof(Block[]),
                                                        typeof(Link),
                                                        typeof(Link[]),
                                                        typeof(XmlCDataSection)
                                                    }
                                                  );
            var commerceSerializer = _commerceSerializer = _commerceSerializer ?? new XmlSerializer(typeof(CommerceNode),
                                                    new[]
                                                    {
                                                        typeof(GenericString[]),
                                                        typeof(Block),
                                                        typeof(Block[]),
                                                        typeof(Link),
                                                        typeof(Link[]),
                                                        typeof(XmlCDataSection)
                                                    }
                                                  );
            var blockSerializer = _blockSerializer = _blockSerializer ?? new XmlSerializer(typeof(Block),
                                                    new[]
                                                    {
                                                        typeof(GenericString[]),
                                                        typeof(Block),
                                                        typeof(Block[]),
                                                        typeof(Link),
                                                        typeof(Link[]),
                                                        typeof(XmlCDataSection)
                                                    }
                                                  );

            // CanDeserialize checks whether the reader is positioned on an element this serializer
            // can read. The serializers are tried in a fixed order, and the first match decides
            // the branch.
            if (tpSerializer.CanDeserialize(reader))
            {
                var tp = (Xml.TranslationProject)tpSerializer.Deserialize(reader);

                if (tp.PageAssets != null)
                {
                    results.AddRange(tp.PageAssets.Where(p => p != null));
                }

                if (tp.CommerceNodeAssets != null)
                {
                    results.AddRange(tp.CommerceNodeAssets.Where(cm => cm != null));
                }

                if (tp.BlockAssets != null)
                {
                    results.AddRange(tp.BlockAssets.Where(b => b != null));
                }

                // Iterates over a snapshot because results grows inside the loop. An included
                // block is added only if no entry with the same Id is there yet. For example, two
                // pages that both include block 42 add it only once.
                foreach (IAssetDtoType asset in new List<IAssetDtoType>(results.Where(a => a != null)))
                {
                    if (asset.IncludedBlocks != null)
                    {
                        results.AddRange(
                            asset.IncludedBlocks.Where(b => !results.Any(a => a.Id == b.Id)));
                    }
                }
            }
            else if (pageSerializer.CanDeserialize(reader))
            {
                var page = (Page)pageSerializer.Deserialize(reader);

                results.Add(page);
            }
            else if (commerceSerializer.CanDeserialize(reader))
            {
                var page = (CommerceNode)commerceSerializer.Deserialize(reader);

                results.Add(page);
            }
            else if (blockSerializer.CanDeserialize(reader))
            {
                var block = (Block)blockSerializer.Deserialize(reader);

                results.Add(block);
            }

            // Deserialize stops reading at the end of the root element, so the reader can be
            // disposed here once the results are built.
            reader.Dispose();
            return results;
        }
        #endregion

        /// <summary>
        /// Imports the content from XML
        /// </summary>
        /// <param name="writeableAsset">The asset.</param>
        /// <param name="job">The job.</param>
        private void ImportContentFromXml(TranslationProjectAsset writeableAsset, Workspace workspace, TranslationProject job, LanguageSelector sourceLanguage)
        {
            // Imports every entry of the asset's XML into a new target-language version of the
            // matching source content. Successes and failures are recorded on the asset, the asset
            // is saved, and an AggregateException is thrown if any entry failed.
            var culture = CultureInfo.GetCultureInfo(writeableAsset.EPiServerTargetLanguage);
            var xcontents = DeserializeAssets(writeableAsset.DownloadedXML);
            var successItemsCount = 0;
            var exceptionList = new List<Exception>();
            foreach (var xcontent in xcontents)
            {
                // Entries whose Id does not resolve in the source language, or whose content is
                // deleted, are skipped. They go into neither area.
                if (!_contentRepository.TryGet<IContent>(new ContentReference(xcontent.Id), sourceLanguage, out var sourceContent) || sourceContent.IsDeleted)
                {
                    continue;
                }

                //Get Data with latest version
                var sourceData = sourceContent.GetContentDataLastVersion<ContentData>(job.SourceLanguage);

                try
                {
                    // Each entry is imported from the latest source version, not from the version
                    // the file was built from.
                    var newContentReference = ImportContent(workspace, sourceData, sourceLanguage, culture, job, xcontent, writeableAsset);
                    writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem { ContentLink = newContentReference });
                    successItemsCount++;
                }
                catch (SqlException ex) when (ex.Number == 1205)
                {
                    // SQL Server error 1205 is the deadlock-victim error. The asset's error fields
                    // are set first and then the same import is retried. If the retry succeeds,
                    // the caller later clears IsError and sets the status to Imported.
                    var message = "The connector retried to import it";
                    writeableAsset.ImportedDate = null;
                    writeableAsset.AssetStatus = AssetEnum.ReadyForImport;
                    writeableAsset.IsError = true;
                    writeableAsset.ServiceErrorMessage = message;
                    _logger.LogErrorLion(writeableAsset, ex, message);
                    // Retry to import
                    ContentReference newContentReference = null;
                    // The loop ends only when ImportContent returns a non-empty reference, or
                    // throws something other than a 1205 error. Such an exception leaves this
                    // catch block and the whole method.
                    do
                    {
                        try
                        {
                            newContentReference = ImportContent(workspace, sourceData, sourceLanguage, culture, job, xcontent, writeableAsset);
                        }
                        catch (SqlException retryEx) when (retryEx.Number == 1205)
                        {
                        }
                    } while (ContentReference.IsNullOrEmpty(newContentReference));
                    writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem { ContentLink = newContentReference });
                    successItemsCount++;
                }
                catch (Exception ex)
                {
                    // All other errors are collected so the remaining entries still get imported.
                    // The failed entry is recorded by its source content link.
                    exceptionList.Add(ex);
                    writeableAsset.FailedImportedContents = writeableAsset.FailedImportedContents ?? new ContentArea();
                    writeableAsset.FailedImportedContents.Items.Add(new ContentAreaItem { ContentLink = sourceContent.ContentLink });
                }
            }

            // Saving before throwing keeps the recorded successes and failures even when the
            // caller handles the import as failed.
            _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);

            if (exceptionList.Any())
            {

                // ImportContentsOfJobAsync splits this into one message line per inner exception.
                throw new AggregateException(exceptionList);
            }
            if (successItemsCount == 0)
            {
                _logger.LogInfoLion(writeableAsset, "No Content Imported!!!");
            }
        }

        /// <summary>
        /// Imports the content.
        /// </summary>
        /// <param name="sourceContent">Content of the source.</param>
        /// <param name="sourceLanguage"></param>
        /// <param name="targetLanguage">The target language.</param>
        /// <param name="project"></param>
        /// <param name="xmlContent">Content of the XML.</param>
        /// <returns></returns>
        /// <exception cref="Exception">Failed to create a writable  clone of {sourceContent.GetIdentity()}.</exception>
        private ContentReference ImportContent(Workspace workspace, ContentData sourceContent, LanguageSelector sourceLanguage, CultureInfo targetLanguage, TranslationProject project, IAssetDtoType xmlContent, TranslationProjectAsset asset)
        {
            // Creates the target-language branch and takes a writable clone. If the cast to
            // ContentData gives null, the exception below is thrown.
            var writeableData = _contentRepository.CreateLanguageBranch<ContentData>(sourceContent.ContentLink, targetLanguage).CreateWritableClone() as ContentData;
            if (writeableData == null)
            {
                throw new Exception("Failed to create a writable  clone of " + ((IContent)sourceContent).GetIdentity());
            }

            var isMerge = project.ImportOption == ((int)ImportOption.Merge).ToString();
            // Culture-specific values are copied from the source first, and the translated XML
            // values are applied over them afterwards. Reversing the order would overwrite the
            // translations with source text.
            CreateLanguageBranchAndCopy(project, isMerge, workspace, sourceContent, writeableData, targetLanguage);

            DeserializeContent(writeableData, sourceContent, sourceLanguage, targetLanguage, xmlContent, project.IsIgnoreErrorProperty, project, asset, workspace);
            // ForceNewVersion makes every import a new version, so earlier target-language drafts
            // are kept. SetCommonDraft then marks this version as the common draft that the
            // publish stage looks for.
            var newContentReference = _contentRepository.Save(writeableData as IContent, SaveAction.ForceNewVersion | SaveAction.SkipValidation);
            _contentVersionRepository.SetCommonDraft(newContentReference);

            //Add Content To Project
            if (project.ProjectId > 0)
            {
                _lionEditorService.AddContentToProject(project.ProjectId, writeableData);
            }

            return newContentReference;
        }

        #region NewContent - Copy System Property And Property writable
        /// <summary>
        /// Prepares a writable target-language item from its source. It copies the name and four
        /// shortcut-related properties, then each culture-specific typed property declared beyond
        /// ContentData. Local block properties are handled by recursion, properties restricted by
        /// the workspace keep the target's existing value, and content areas are merged or appended
        /// depending on isMerge. Any error except a failure to set the name becomes
        /// CannotCreateLanguageBranchException.
        /// </summary>
        private void CreateLanguageBranchAndCopy(
            TranslationProject job,
            bool isMerge,
            Workspace workspace,
            ContentData sourceContent,
            ContentData writeable,
            CultureInfo targetLanguage)
        {
            // Reflection uses the runtime type, so the properties found are the ones declared on
            // the concrete content type.
            var type = sourceContent.GetType();
            try
            {
                // A failure to set the name is only logged. The copy goes on and the item keeps
                // its default name.
                if (writeable is IContent content)
                {
                    content.Name = ((IContent)sourceContent).Name;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorLion("Failed to set name when creating copy of content.\n" + e.ToString());
            }

            try
            {
                // Copy data of system property
                foreach (var property in sourceContent.Property.ToList())
                {
                    // These four built-in properties are copied whether or not they are
                    // culture-specific, so the target-language branch gets the source's shortcut
                    // and link settings.
                    if (property.Name == "PageShortcutType" || property.Name == "PageTargetFrame" || property.Name == "PageLinkURL" || property.Name == "PageShortcutLink")
                    {
                        writeable.Property[property.Name].Value = sourceContent.Property[property.Name].Value;
                    }
                }

                // Holds the property-data entries of the source. A typed property is copied only
                // if a matching entry with the same name exists here.
                var propertiesDes = sourceContent.Property.Where(x => x.IsPropertyData).ToList();
                // Leaves out every property name that ContentData itself declares, so only the
                // content type's own properties are considered.
                var properties = type.GetProperties().Where(x => !typeof(ContentData).GetProperties().Select(y => y.Name).Contains(x.Name));
                // For content items, this loads the target-language version through an unversioned
                // link, as the place to read restricted values from. For a local block, which is
                // not IContent, the source block itself is used.
                var destination = !(sourceContent is IContent) ? sourceContent : _contentRepository.Get<ContentData>(((IContent)sourceContent as IContent)
                        .ContentLink.ToReferenceWithoutVersion(), targetLanguage);
                foreach (var property in properties)
                {
                    // A property listed in RestrictCopyPropertyIds keeps the value read from the
                    // destination instead of the source value. It is not overwritten by the
                    // translated copy.
                    if (workspace.RestrictCopyPropertyIds != null && sourceContent.Property[property.Name] != null
                        && workspace.RestrictCopyPropertyIds.Contains(sourceContent.Property[property.Name].PropertyDefinitionID))
                    {
                        if (destination != null)
                        {
                            writeable[property.Name] = destination[property.Name];
                        }
                        continue;
                    }

                    var propAttributes = Attribute.GetCustomAttributes(property);
                    bool? isLanguageSpecific = null;
                    var property2 =
                        propertiesDes.FirstOrDefault(c => c.Name == property.Name);
                    // A local block is not copied as a whole. The method recurses into it with the
                    // writable block instance, and the writable block is assigned back so the
                    // changes stay.
                    if (typeof(BlockData).IsAssignableFrom(property.PropertyType) ||
                        property.PropertyType.IsSubclassOf(typeof(BlockData)))
                    {
                        var sourceProp = sourceContent[property.Name] as ContentData;

                        if (property2 != null)
                        {
                            var writeableProp = writeable[property.Name] as ContentData;
                            CreateLanguageBranchAndCopy(job, isMerge, workspace, sourceProp, writeableProp, targetLanguage);
                            writeable[property.Name] = writeableProp;
                        }
                        continue;
                    }
                    if (property2 != null)
                    {
                        isLanguageSpecific = property2.IsLanguageSpecific;
                    }
                    // The CultureSpecific attribute is used as a fallback only when there is no
                    // matching property data. In that case the condition below still skips the
                    // property, because it also requires property2.
                    if (!isLanguageSpecific.HasValue &&
                        propAttributes.Contains(new CultureSpecificAttribute()))
                    {
                        isLanguageSpecific = true;
                    }

                    // A property is copied only if it is writable, its source value is not null,
                    // it has property data, that data is language-specific, it has the
                    // CultureSpecific attribute and it lacks the Ignore attribute. Contains
                    // compares attributes with Attribute.Equals, which compares their field
                    // values.
                    if (!property.CanWrite || sourceContent[property.Name] == null || property2 == null ||
                        !isLanguageSpecific.Value ||
                        !propAttributes.Contains(new CultureSpecificAttribute()) ||
                        propAttributes.Contains(new IgnoreAttribute()))
                    {
                        continue;
                    }

                    if (isMerge)
                    {
                        var sourceContentArea = sourceContent[property.Name] as ContentArea;
                        if (sourceContentArea != null)
                        {
                            var writeableContentArea = writeable[property.Name] as ContentArea;
                            if (writeableContentArea == null)
                            {
                                writeableContentArea = new ContentArea();
                            }
                            // Keeps the ids already in the target area so that merging adds only
                            // the missing items.
                            var writeableIds = writeableContentArea.Items.Select(c => c.ContentLink.ID).ToList();
                            // When IsCopyAssets is false, items that resolve as MediaData are left
                            // out. Empty links are always left out.
                            foreach (var itemInSource in sourceContentArea.Items.Where(c => !ContentReference.IsNullOrEmpty(c.ContentLink) && (job.IsCopyAssets || !_contentRepository.TryGet<MediaData>(c.ContentLink, out _))).ToList())
                            {
                                // For example, a target area holding 3 and a source area holding 3
                                // and 4 merge into 3 and 4.
                                if (!writeableIds.Contains(itemInSource.ContentLink.ID))
                                {
                                    writeableContentArea.Items.Add(new ContentAreaItem { ContentLink = itemInSource.ContentLink });
                                }
                            }
                            writeable[property.Name] = writeableContentArea;
                        }
                        else
                        {
                            // Values that are not content areas are copied as they are in both
                            // modes.
                            writeable[property.Name] = sourceContent[property.Name];
                        }
                    }
                    else
                    {
                        var sourceContentArea = sourceContent[property.Name] as ContentArea;
                        if (sourceContentArea != null)
                        {
                            var writeableContentArea = writeable[property.Name] as ContentArea;
                            if (writeableContentArea == null)
                            {
                                writeableContentArea = new ContentArea();
                            }
                            // Without merge, source items are appended to whatever the target area
                            // already holds, with no id check. A target of 3 with source items 3
                            // and 4 gives 3, 3 and 4.
                            foreach (var itemInSource in sourceContentArea.Items.Where(c => !ContentReference.IsNullOrEmpty(c.ContentLink) && (job.IsCopyAssets || !_contentRepository.TryGet<MediaData>(c.ContentLink, out _))).ToList())
                            {
                                writeableContentArea.Items.Add(new ContentAreaItem { ContentLink = itemInSource.ContentLink });
                            }
                            writeable[property.Name] = writeableContentArea;
                        }
                        else
                        {
                            writeable[property.Name] = sourceContent[property.Name];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wrapping the error lets ImportContent's callers record one kind of failure for
                // the whole copy step.
                throw new CannotCreateLanguageBranchException(ex);
            }
        }
        #endregion
        #region Deserialize Content
        /// <summary>
        /// Deserializes the content from xml
        /// </summary>
        /// <param name="writeableData">The variation.</param>
        /// <param name="sourceData">The content property.</param>
        /// <param name="sourceLanguage"></param>
        /// <param name="targetLanguage">The target language.</param>
        /// <param name="xmlContent">Content of the XML.</param>
        /// <param name="isIgnoreErrorProperty"></param>
        /// <param name="job"></param>
        /// <param name="asset"></param>
        /// <param name="workspace"></param>
        private void DeserializeContent(ContentData writeableData,
                                    ContentData sourceData,
                                    LanguageSelector sourceLanguage,
                                    CultureInfo targetLanguage,
                                    IAssetDtoType xmlContent,
                                    bool isIgnoreErrorProperty,
                                    TranslationProject job,
                                    TranslationProjectAsset asset,
                                    Workspace workspace)
        {
            // Sets the translated name only when one is given and the item is writable content.
            // Otherwise the source name set earlier stays.
            if (!string.IsNullOrEmpty(xmlContent.Name) && (writeableData is IContent) && !writeableData.IsReadOnly)
            {
                ((IContent)writeableData).Name = xmlContent.Name;
            }

            // Each translated property is set in turn. A failure in one either stops the whole
            // item or is logged and skipped, depending on isIgnoreErrorProperty.
            if (xmlContent.Properties.Property != null)
            {
                foreach (var xproperty in xmlContent.Properties.Property)
                {
                    try
                    {
                        SetPropertyValue(writeableData, sourceData, xproperty.Id, xproperty.Data, sourceLanguage, targetLanguage, workspace);
                    }
                    catch (Exception e)
                    {
                        // FindLocation gets a new, empty cache, so the content path is looked up
                        // again for every failed property.
                        var exception =
                            new CannotSetPropertyException(xproperty.Id,
                                FindLocation(new Dictionary<int, IContent>(), ((IContent)writeableData).ContentLink.ID),
                                xproperty.Type, targetLanguage.Name, e
                                );
                        // With isIgnoreErrorProperty set, the failure is logged against both the
                        // job and the asset, and the remaining properties are still applied.
                        if (!isIgnoreErrorProperty)
                        {
                            throw exception;
                        }
                        _logger.LogErrorLion(job, exception.Message);
                        _logger.LogErrorLion(asset, exception);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="writeableData">The variation.</param>
        /// <param name="sourceData">The content.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="data">The data.</param>
        /// <param name="sourceLanguage"></param>
        /// <param name="targetLanguage">The target language.</param>
        /// <returns></returns>
        private bool SetPropertyValue(ContentData writeableData, ContentData sourceData, string propertyName, object data, LanguageSelector sourceLanguage, CultureInfo targetLanguage, Workspace workspace)
        {
            // Writes one translated value into writeableData and returns whether it counts as set.
            // A dotted name is resolved through local block properties, a value is chosen by the
            // shape of the XML data, and the property is marked modified so the save keeps it.
            if (writeableData == null || sourceData == null)
            {
                return false;
            }

            // Properties in RestrictTranslatePropertyIds keep the value copied from the source,
            // and the translation is thrown away.
            if (workspace.RestrictTranslatePropertyIds != null
                && writeableData.Property[propertyName] != null
                && workspace.RestrictTranslatePropertyIds.Contains(writeableData.Property[propertyName].PropertyDefinitionID))
            {
                return false;
            }
            // Attributes are read from the runtime type's base type. A property with SelectOne on
            // that type is never changed by a translation.
            var propInfo = writeableData.GetType().BaseType.GetProperties().FirstOrDefault(p => p.Name == propertyName);
            if (propInfo != null)
            {
                var isSelectOne = propInfo.GetCustomAttributes(false).Any(attr => attr is SelectOneAttribute);
                if (isSelectOne)
                {
                    return false;
                }
            }

            var isSuccess = false;
            var log = LogHelper.GetLogger();
            // IndexOf greater than 0 means a dot appears after the first character, so a name with
            // a leading dot is treated as a plain name. For "Hero.Heading", the code recurses into
            // the block property "Hero" with the name "Heading". For "A.B.C", the nested name is
            // "B.C".
            if (propertyName.IndexOf(".") > 0)
            {
                var names = propertyName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var writeableBlock = writeableData[names[0]] as ContentData;
                var sourceBlock = sourceData[names[0]] as ContentData;
                var nestedPropertyName = string.Join(".", names.Skip(1));
                if (sourceBlock == null || writeableBlock == null)
                {
                    var message =
                        $"Failed to get reference to BlockData property {names[0]} on content {writeableData.GetType().Name}. It may the property was removed from content type definition";
                    _logger.LogErrorLion(message);
                    return false;
                }
                var isSuccessful = SetPropertyValue(writeableBlock, sourceBlock, nestedPropertyName, data, sourceLanguage,
                    targetLanguage, workspace);
                // Marking the containing block property as modified makes the change inside the
                // block count when the parent item is saved.
                if (isSuccessful && writeableData.Property[names[0]] != null && !writeableData.Property[names[0]].IsModified)
                {
                    writeableData.Property[names[0]].IsModified = true;
                }

                if (writeableData.Property[names[0]] != null && writeableData.Property[names[0]].IsModified)
                {
                    return true;
                }
                return isSuccessful;
            }

            var propType = writeableData.Property[propertyName]?.PropertyValueType;
            if (propType != null)
            {
                // Content areas are never replaced from translation XML. The method returns true
                // without writing, so the value copied earlier stays.
                if (typeof(ContentArea).IsAssignableFrom(propType) || propType.IsSubclassOf(typeof(ContentArea)))
                {
                    return true;
                }
            }
            if (data is Link[])
            {
                // Each Link becomes a LinkItem. A missing Target gives a null target, but
                // Href.Value is read without a null check.
                var newVal = new LinkItemCollection();
                foreach (var l in (Link[])data)
                {
                    newVal.Add(new LinkItem
                    {
                        Href = l.Href.Value,
                        Title = l.Title,
                        Target = l.Target?.Value,
                        Text = l.Text
                    });
                }
                writeableData[propertyName] = newVal;
                writeableData.Property[propertyName].IsModified = true;
                isSuccess = true;
            }
            else if (data is Link)
            {
                var link = (Link)data;
                var newVal = new LinkItem
                {
                    Href = link.Href.Value,
                    Title = link.Title,
                    Target = link.Target?.Value,
                    Text = link.Text
                };
                writeableData[propertyName] = newVal;
                writeableData.Property[propertyName].IsModified = true;
                isSuccess = true;
            }
            else if (data is GenericString[])
            {
                // Stores a lazy sequence of each string's Item. It is evaluated when the property
                // value is read.
                writeableData[propertyName] = ((GenericString[])data).Select(s => s.Item);
                writeableData.Property[propertyName].IsModified = true;
                isSuccess = true;
            }
            else if (data is Block[])
            {
                // Each referenced shared block is updated and saved as its own target-language
                // content item. Nothing is written to this property, and true is returned once all
                // blocks are processed.
                foreach (var block in (Block[])data)
                {
                    var contentReference = new ContentReference(block.Id);
                    var sourceBlock = _contentRepository.Get<BlockData>(contentReference, sourceLanguage);
                    // If no target-language version is found, a new language branch is created for
                    // the block.
                    var writableBlock = _contentRepository.Get<BlockData>(contentReference, targetLanguage);
                    if (writableBlock == null)
                    {
                        writableBlock = _contentRepository.CreateLanguageBranch<BlockData>(contentReference, targetLanguage);
                    }

                    var contentDataMemberWithoutBlockDataMember = ((IContent)writableBlock).GetType()
                        .GetProperties()
                        .Where(x => !typeof(BlockData).GetProperties().Select(y => y.Name).Contains(x.Name));

                    // The block's translated properties are applied to a writable clone. Each one
                    // goes through this same method, so restrictions, dotted names and data shapes
                    // are handled the same way for nested values.
                    var clone = writableBlock.CreateWritableClone();
                    if (block.Properties.Property != null)
                    {
                        foreach (var xproperty in block.Properties.Property)
                        {
                            SetPropertyValue(clone, sourceBlock, xproperty.Id, xproperty.Data, sourceLanguage, targetLanguage, workspace);
                        }
                    }
                    // Copy Contentarea and Contentreference
                    foreach (var contentPropInfo in contentDataMemberWithoutBlockDataMember
                           .Where(x => x.PropertyType.Name == "ContentArea" || x.PropertyType.Name == "ContentReference")
                           .ToList())
                    {
                        // Culture-specific ContentArea and ContentReference properties of the
                        // block are copied from the source-language block, because the translation
                        // XML carries no values for them.
                        var translatePolicy = Attribute.GetCustomAttributes(contentPropInfo);
                        if (!contentPropInfo.CanWrite || !translatePolicy.Contains(new CultureSpecificAttribute()))
                        {
                            continue;
                        }
                        clone[contentPropInfo.Name] = sourceBlock[contentPropInfo.Name];
                    }
                    ((IContent)clone).Name = block.Name;
                    // Saved as a plain draft with SkipValidation, not published and not set as the
                    // common draft.
                    _contentRepository.Save((IContent)clone, SaveAction.Save | SaveAction.SkipValidation);
                }
                isSuccess = true;
            }
            else if (data is XmlNode[])
            {
                // Node data is read from the first node only and HTML-decoded. List-typed
                // properties are parsed as JSON, and all other properties get the decoded text.
                var serializer = _objectSerializerFactory.GetSerializer("application/json");
                if (propType == typeof(IList<ContentReference>))
                {
                    var value = serializer.Deserialize(HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value), typeof(IList<ContentReference>));
                    writeableData[propertyName] = value;
                    writeableData.Property[propertyName].IsModified = true;
                    isSuccess = true;
                }
                else if (propType != null && propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    var value = serializer.Deserialize(HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value), propType);

                    writeableData[propertyName] = value;
                    writeableData.Property[propertyName].IsModified = true;
                    isSuccess = true;
                }
                else
                {
                    writeableData[propertyName] = HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value);
                    writeableData.Property[propertyName].IsModified = true;
                    isSuccess = true;
                }
            }
            else
            {
                // Any other data is assigned unchanged. If the property does not exist, reading
                // Property[propertyName] throws, and the caller's handler deals with that.
                writeableData[propertyName] = data;
                writeableData.Property[propertyName].IsModified = true;
                isSuccess = true;
            }
            return isSuccess;
        }
        #endregion
        #region CAPI
        /// <summary>
        /// Always calls the service, even when the list is empty, unlike the reject path below.
        /// </summary>
        private async Task DeliveryApprovalAsync(string jobId, List<string> approveRequests, CancellationToken cancellationToken = default)
        {
            var requestIdsDto = new ArrayOfRequestIds { RequestIds = approveRequests };
            await _capiService.PutApproveRequestCapiApiAsync(jobId, requestIdsDto, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// An empty list means no asset failed, so the call to the service is skipped.
        /// </summary>
        private async Task RejectDeliveriesAsync(string jobId, List<string> faildRequests, CancellationToken cancellationToken = default)
        {
            if (faildRequests.Count == 0)
            {
                return;
            }

            await _capiService.PutRejectRequestCapiApiAsync(jobId, faildRequests, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Runs only when the validator allows the job to be sent for translation. It submits the
        /// remote job and saves the returned provider reference, ids, status code and completion
        /// percentage, and clears the sending and error flags.
        /// </summary>
        private async Task SubmitJobAsync(TranslationProject job, CancellationToken cancellationToken = default)
        {
            if (await _lionJobValidatorService.IsAllowSendToTranslation(job, cancellationToken).ConfigureAwait(false))
            {
                // submit complete order CAPI API 
                var submitJobResult = await _capiService.PutSubmitJobCapiApiAsync(job.JobId, job.ProviderId, cancellationToken).ConfigureAwait(false);
                if (submitJobResult == null)
                {
                    throw new CannotSubmitCapiJobException();
                }
                // save form again when done
                var writeableTP = job;
                // Only read-only instances are cloned. The job passed in from the send path is
                // already writable, so it is updated in place.
                if (job.IsReadOnly)
                {
                    writeableTP = job.CreateWritableClone() as TranslationProject;
                }
                writeableTP.GarnoNexID = submitJobResult.ProviderReference;
                writeableTP.JobId = submitJobResult.JobId;
                writeableTP.GlobalTrackingId = submitJobResult.GlobalTrackingId;
                // IsCancelled reads the stored job. A cancellation saved while the send was
                // running keeps its status, while the other fields are still overwritten.
                if (!IsCancelled(writeableTP))
                {
                    writeableTP.Status = 2;
                }
                // The completion percentage comes from ProjectHelper's mapping of the returned
                // status code to JobStatusCodeEnum.
                writeableTP.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(submitJobResult.StatusCode.ToEnum<JobStatusCodeEnum>());
                writeableTP.TranslationServiceStatus = submitJobResult.StatusCode;
                writeableTP.IsSending = false;
                writeableTP.Error = false;
                _contentRepository.Save(writeableTP, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
            }
        }

        /// <summary>
        /// Loads the job's items in the source language and drops any that are null. It throws if
        /// none are left, and otherwise sends them as one file per language or one file per item
        /// and language, following the workspace setting.
        /// </summary>
        private async Task CreateAndSendAssetsOfJobAsync(TranslationProject job, Workspace workspace, CancellationToken cancellationToken = default)
        {
            var sourceLanguageSelector = new LanguageSelector(job.SourceLanguage);
            var contents = job.Content.Items
                .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                .Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector))
                .Where(x => x != null)
                .ToList();

            if (!contents.Any())
            {
                throw new NotExistContentException();
            }
            if (workspace.UseGroupedAssetHandling)
            {
                await CreateAndSendGroupAssetsAsync(contents, job, workspace, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await CreateAndSendEachAssetAsync(contents, job, workspace, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends one file and one remote request for each pair of item and language, and saves an
        /// asset for each. A second pass does the same for the items left in the list that the
        /// serializer received by reference.
        /// </summary>
        private async Task CreateAndSendEachAssetAsync(List<IContent> contents, TranslationProject job, Workspace workspace, CancellationToken cancellationToken = default)
        {
            var targetLanguages = job.TargetLanguages.Split(',');
            // Starts as a copy of the items and is passed by reference to the serializer on every
            // call. Whatever it holds after the first loop is what the second loop sends.
            var onlyBlocksBeChooseSpecific = new List<IContent>(contents);
            foreach (var content in contents)
            {
                if (content == null)
                {
                    continue;
                }
                // Picks the most recently saved version in the item's own language. First throws
                // InvalidOperationException if the item has no version in that language.
                var contentReference = _contentVersionRepository.List(content.ContentLink)
                    .OrderByDescending(y => y.Saved)
                    .First(x => x.LanguageBranch == content.LanguageBranch())
                    .ContentLink;

                var latestVersionContent = _contentRepository.Get<IContent>(contentReference);
                if (latestVersionContent == null)
                {
                    continue;
                }

                var page = (Page)_lionSerializerService.SerializePageWithNestedContents(latestVersionContent, job, workspace, ref onlyBlocksBeChooseSpecific);
                var xmlJob =
                   new Xml.TranslationProject()
                   {
                       NameElement = job.Name,
                       Information = new Information
                       {
                           SourceLanguage = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                           SEOTranslation = job.SEOTranslation ? "Yes" : "No"
                       },
                       PageAssets = (page != null) ? new[] { page } : new Page[] { },
                       Environment = new UrlSegmentProperty
                       {
                           Data = _dxpApplicationContextService.GetCurrentEnvironment().ToString(),
                           Translate = false
                       }
                   };

                // The same XML object is reused for every language, with only TargetLanguage
                // changed, so each file differs only in its target language.
                foreach (var lang in targetLanguages)
                {
                    xmlJob.Information.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                    var txtWriter = new Utf8StringWriter();
                    var ns = new XmlSerializerNamespaces();
                    // Mapping an empty prefix to an empty namespace stops XmlSerializer from
                    // writing its default xsi and xsd declarations on the root.
                    ns.Add(String.Empty, String.Empty);
                    _wrappedAssetSerializer.Serialize(txtWriter, xmlJob, ns);
                    // UTF8Encoding(false) writes no byte-order mark, so the uploaded bytes start
                    // directly with the XML.
                    byte[] inputFile = new UTF8Encoding(false).GetBytes(txtWriter.ToString());
                    // Removes every character that is not an ASCII letter, digit or whitespace.
                    // For example, "Home Page!" with the language "de" becomes "Home Page_de.xml".
                    var _file = new SourceFile()
                    {
                        JobId = job.JobId,
                        Filename = Regex.Replace(latestVersionContent.Name, @"[^a-zA-Z0-9\s]", string.Empty) + "_" + lang + ".xml",
                        Filetype = _translationFileExtension,
                        FileId = null
                    };
                    var sourceFile = await _capiService.PostSourceFileCapiApiAsync(_file, inputFile, StorageUploadSetting.ApiUpload, "notsupport", cancellationToken).ConfigureAwait(false);
                    // Each request gets a new GUID as its single target id, and a word count of 0.
                    var createRequestFileDto =
                    new CreateRequestFileAndKeyValue
                    {
                        RequestName = latestVersionContent.Name,
                        SourceNativeId = job.JobId,
                        SourceNativeLanguageCode = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                        TargetNativeLanguageCodes = new List<string> { LanguageMapping.Get(lang, workspace.LanguageMappingXML) },
                        TargetNativeIds = new List<string>() { Guid.NewGuid().ToString() },
                        FmsFileId = sourceFile.FileId,
                        WordCount = 0
                    };
                    // Send Request To CAPI API
                    var translationRequest = await _capiService.PostRequestCapiApiAsync(job.JobId, createRequestFileDto, cancellationToken).ConfigureAwait(false);
                    if (translationRequest == null)
                    {
                        throw new Exception();
                    }

                    // Save Data of Job Asset
                    var writeableAsset = _contentRepository.GetDefault<TranslationProjectAsset>(job.ContentLink);
                    writeableAsset.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                    writeableAsset.EPiServerTargetLanguage = lang;
                    // Stores the ids of the first request in the response. The asset's Name and
                    // RequestId are both set to the request id.
                    writeableAsset.AssetID = translationRequest.Embedded.Requests.FirstOrDefault().TargetNativeId;
                    writeableAsset.Name = translationRequest.Embedded.Requests.FirstOrDefault().RequestId;
                    writeableAsset.RequestId = translationRequest.Embedded.Requests.FirstOrDefault().RequestId;
                    writeableAsset.AssetStatus = AssetEnum.InTranslation;
                    writeableAsset.SuccessSendContents = new ContentArea();
                    writeableAsset.SuccessSendContents.Items.Add(new ContentAreaItem { ContentLink = content.ContentLink });
                    _contentRepository.Save(writeableAsset, SaveAction.Save);
                    _logger.LogInfoLion(writeableAsset, "Send Success!!!");
                }
            }

            // Runs the same file, request and asset steps as the first loop for the items left in
            // the list after the first pass.
            foreach (var content in onlyBlocksBeChooseSpecific)
            {
                if (content == null)
                {
                    continue;
                }
                var contentReference = _contentVersionRepository.List(content.ContentLink)
                    .OrderByDescending(y => y.Saved)
                    .First(x => x.LanguageBranch == content.LanguageBranch())
                    .ContentLink;
                var latestVersionContent = _contentRepository.Get<IContent>(contentReference);
                if (latestVersionContent == null)
                {
                    continue;
                }
                var page = (Page)_lionSerializerService.SerializePageWithNestedContents(latestVersionContent, job, workspace, ref onlyBlocksBeChooseSpecific);
                var xmlJob =
                new Xml.TranslationProject()
                {
                    NameElement = job.Name,
                    Information = new Information
                    {
                        SourceLanguage = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                        SEOTranslation = job.SEOTranslation ? "Yes" : "No"
                    },
                    PageAssets = (page != null) ? new[] { page } : new Page[] { },
                    Environment = new UrlSegmentProperty
                    {
                        Data = _dxpApplicationContextService.GetCurrentEnvironment().ToString(),
                        Translate = false
                    }
                };

                foreach (var lang in targetLanguages)
                {
                    xmlJob.Information.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);

                    var txtWriter = new Utf8StringWriter();
                    var ns = new XmlSerializerNamespaces();
                    ns.Add(String.Empty, String.Empty);
                    _wrappedAssetSerializer.Serialize(txtWriter, xmlJob, ns);
                    byte[] inputFile = new UTF8Encoding(false).GetBytes(txtWriter.ToString());
                    var _file = new SourceFile()
                    {
                        JobId = job.JobId,
                        Filename = Regex.Replace(latestVersionContent.Name, @"[^a-zA-Z0-9\s]", string.Empty) + "_" + lang + ".xml",
                        Filetype = _translationFileExtension,
                        FileId = null
                    };
                    var sourceFileResponse = await _capiService.PostSourceFileCapiApiAsync(_file, inputFile, StorageUploadSetting.ApiUpload, "notsupport", cancellationToken).ConfigureAwait(false);
                    var createRequestFileDto =
                     new CreateRequestFileAndKeyValue
                     {
                         RequestName = latestVersionContent.Name,
                         SourceNativeId = job.JobId,
                         SourceNativeLanguageCode = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                         TargetNativeLanguageCodes = new List<string> { LanguageMapping.Get(lang, workspace.LanguageMappingXML) },
                         TargetNativeIds = new List<string>() { Guid.NewGuid().ToString() },
                         FmsFileId = sourceFileResponse.FileId,
                         WordCount = 0
                     };
                    var translationRequest = await _capiService.PostRequestCapiApiAsync(job.JobId, createRequestFileDto, cancellationToken).ConfigureAwait(false);
                    if (translationRequest == null)
                    {
                        throw new Exception();
                    }

                    // Save Data of Job Asset
                    var writeableAsset = _contentRepository.GetDefault<TranslationProjectAsset>(job.ContentLink);
                    writeableAsset.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                    writeableAsset.EPiServerTargetLanguage = lang;
                    writeableAsset.AssetID = translationRequest.Embedded.Requests.FirstOrDefault().TargetNativeId;
                    writeableAsset.Name = translationRequest.Embedded.Requests.FirstOrDefault().RequestId;
                    writeableAsset.RequestId = translationRequest.Embedded.Requests.FirstOrDefault().RequestId;
                    writeableAsset.AssetStatus = AssetEnum.InTranslation;
                    writeableAsset.SuccessSendContents = new ContentArea();
                    writeableAsset.SuccessSendContents.Items.Add(new ContentAreaItem { ContentLink = content.ContentLink });
                    _contentRepository.Save(writeableAsset, SaveAction.Save);
                    _logger.LogInfoLion(writeableAsset, "Send Success!!!");
                }
            }
        }

        /// <summary>
        /// Builds one XML file holding every page and every remaining block, then sends one copy
        /// per target language. Each copy creates one remote request and one asset that lists all
        /// of the job's items.
        /// </summary>
        private async Task CreateAndSendGroupAssetsAsync(List<IContent> contents, TranslationProject job, Workspace workspace, CancellationToken cancellationToken = default)
        {
            var xmlJob =
            new Xml.TranslationProject()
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
            var pages = new List<Page>();
            var commerceNodes = new List<CommerceNode>();
            var blocks = new List<Block>();
            var targetLanguages = job.TargetLanguages.Split(',');
            // Passed by reference while the pages are serialized. What it holds afterwards decides
            // which items are also serialized as standalone blocks.
            var onlyBlocksShouldChoose = new List<IContent>(contents);
            foreach (var content in contents)
            {
                if (content == null)
                {
                    continue;
                }
                var contentReference = _contentVersionRepository.List(content.ContentLink)
                    .OrderByDescending(y => y.Saved)
                    .First(x => x.LanguageBranch == content.LanguageBranch())
                    .ContentLink;
                var latestVersionContent = _contentRepository.Get<IContent>(contentReference);
                if (latestVersionContent == null)
                {
                    continue;
                }
                var page = (Page)_lionSerializerService.SerializePageWithNestedContents(latestVersionContent, job, workspace, ref onlyBlocksShouldChoose);
                pages.Add(page);
            }
            foreach (var content in onlyBlocksShouldChoose)
            {
                if (content == null)
                {
                    continue;
                }
                var contentReference = _contentVersionRepository.List(content.ContentLink)
                    .OrderByDescending(y => y.Saved)
                    .First(x => x.LanguageBranch == content.LanguageBranch())
                    .ContentLink;
                var latestVersionContent = _contentRepository.Get<IContent>(contentReference);
                if (latestVersionContent == null)
                {
                    continue;
                }

                var block = (Block)_lionSerializerService.SerializeBlockWithNestedContents(latestVersionContent, job, workspace);
                blocks.Add(block);
            }
            xmlJob.PageAssets = pages.ToArray();
            xmlJob.BlockAssets = blocks.ToArray();
            xmlJob.CommerceNodeAssets = commerceNodes.ToArray();
            // Only TargetLanguage changes between languages. The page and block arrays are built
            // once and shared by every file.
            foreach (var lang in targetLanguages)
            {
                xmlJob.Information.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                var txtWriter = new Utf8StringWriter();
                var ns = new XmlSerializerNamespaces();
                ns.Add(String.Empty, String.Empty);
                _wrappedAssetSerializer.Serialize(txtWriter, xmlJob, ns);
                byte[] inputFile = new UTF8Encoding(false).GetBytes(txtWriter.ToString());
                // Grouped files are named after the job, so for the job "Spring Launch" and the
                // language "fr" the name is "Spring Launch_fr.xml".
                var _file = new SourceFile()
                {
                    JobId = job.JobId,
                    Filename = Regex.Replace(job.Name, @"[^a-zA-Z0-9\s]", string.Empty) + "_" + lang + ".xml",
                    Filetype = _translationFileExtension,
                    FileId = null
                };
                var sourceFile = await _capiService.PostSourceFileCapiApiAsync(_file, inputFile, StorageUploadSetting.ApiUpload, "notsupport", cancellationToken).ConfigureAwait(false);
                var createRequestFileDto =
                new CreateRequestFileAndKeyValue
                {
                    RequestName = job.Name,
                    SourceNativeId = job.JobId,
                    SourceNativeLanguageCode = LanguageMapping.Get(job.SourceLanguage, workspace.LanguageMappingXML),
                    TargetNativeLanguageCodes = new List<string> { LanguageMapping.Get(lang, workspace.LanguageMappingXML) },
                    TargetNativeIds = new List<string>() { Guid.NewGuid().ToString() },
                    FmsFileId = sourceFile.FileId,
                    WordCount = 0
                };

                // Send Request To CAPI API
                var translationRequest = await _capiService.PostRequestCapiApiAsync(job.JobId, createRequestFileDto, cancellationToken).ConfigureAwait(false);
                if (translationRequest == null)
                {
                    throw new CannotCreateCapiJobException();
                }

                // Save Data of Job Asset
                var writeableAsset = _contentRepository.GetDefault<TranslationProjectAsset>(job.ContentLink);
                writeableAsset.TargetLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                writeableAsset.EPiServerTargetLanguage = lang;
                writeableAsset.AssetID = translationRequest.Embedded.Requests.FirstOrDefault().TargetNativeId;
                writeableAsset.Name = translationRequest.Embedded.Requests.FirstOrDefault().RequestId;
                writeableAsset.RequestId = translationRequest.Embedded.Requests.FirstOrDefault().RequestId;
                writeableAsset.AssetStatus = AssetEnum.InTranslation;
                // The asset must be saved before AddSuccessSendingContentToAsset is called,
                // because that method loads the asset by the returned reference.
                var contentReferenceFromWriteableAsset = _contentRepository.Save(writeableAsset, SaveAction.Save);
                AddSuccessSendingContentToAsset(contentReferenceFromWriteableAsset, contents);
                _logger.LogInfoLion(writeableAsset, "Send Success!!!");
            }
        }
        /// <summary>
        /// Loads the saved asset, replaces its SuccessSendContents with a link to each given item,
        /// and saves it as the current version. Any items it listed before are discarded.
        /// </summary>
        public void AddSuccessSendingContentToAsset(ContentReference contentReference, List<IContent> contents)
        {
            var writeableAsset =
                _contentRepository.Get<TranslationProjectAsset>(contentReference).CreateWritableClone() as
                    TranslationProjectAsset;
            writeableAsset.SuccessSendContents = new ContentArea();
            foreach (var content in contents)
            {
                writeableAsset.SuccessSendContents.Items.Add(new ContentAreaItem { ContentLink = content.ContentLink });
            }
            _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
        }
        /// <summary>
        /// Uploads each media file attached to the job and registers it as a support asset for all
        /// target languages. Any null response from the service stops the send.
        /// </summary>
        private async Task UploadSupportAssetsAsync(TranslationProject job, Workspace workspace, CancellationToken cancellationToken = default)
        {
            if (job?.SupportAsset == null || !job.SupportAsset.Any())
            {
                return;
            }

            foreach (var item in job.SupportAsset)
            {
                var mediaData = _contentRepository.Get<MediaData>(new ContentReference(item.ID));
                // Reads the whole binary of the media file into memory before uploading it.
                var inputFile = _blobFactory.GetBlob(mediaData.BinaryData.ID).ReadAllBytes();
                // Cleans only the base name and keeps the extension, so "Style guide (v2).pdf"
                // becomes "Style guide v2.pdf". Filetype here includes the dot, as in ".pdf".
                var sourceFile = new SourceFile
                {
                    JobId = job.JobId,
                    Filename = Regex.Replace(Path.GetFileNameWithoutExtension(mediaData.Name), @"[^a-zA-Z0-9\s]", string.Empty) + Path.GetExtension(mediaData.Name),
                    Filetype = Path.GetExtension(mediaData.Name),
                    FileId = null
                };
                var sourceFileResponse = await _capiService.PostSourceFileCapiApiAsync(sourceFile, inputFile, StorageUploadSetting.ApiUpload, workspace.BrivarixNetworkSharePath, cancellationToken).ConfigureAwait(false);
                if (sourceFileResponse == null)
                {
                    throw new Exception();
                }
                // Languages are sent as the raw CMS codes from the job, not through
                // LanguageMapping as the translation requests are.
                var createSupportAsset = new CreateSupportAsset
                {
                    SourceNativeLanguageCode = job.SourceLanguage,
                    TargetNativeLanguageCodes = job.TargetLanguages.Split(',').ToList(),
                    FmsFileId = sourceFileResponse.FileId
                };
                var postSupportResult = await _capiService.PostSupportAssetsCapiApiAsync(job.JobId, createSupportAsset, cancellationToken).ConfigureAwait(false);
                if (postSupportResult == null)
                {
                    throw new Exception();
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets a job ready for a new remote send. It removes the job's child content, including
        /// previous assets, records the current user as creator, and sets Status 1, IsSending true
        /// and no error before saving.
        /// </summary>
        private void ResetJobIfResend(TranslationProject writeableJob)
        {
            _contentRepository.DeleteChildren(writeableJob.ContentLink, true);
            writeableJob.JobCreator = PrincipalInfo.CurrentPrincipal.Identity.Name;
            writeableJob.IsSending = true;
            writeableJob.Status = 1;
            writeableJob.Error = false;
            writeableJob.ErrorMessage = String.Empty;
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation);
        }

        /// <summary>
        /// Reads the stored job by id, without version, so a cancellation saved by another request
        /// while a send is running is seen.
        /// </summary>
        private bool IsCancelled(TranslationProject translationProject)
        {
            var serverTranslationProject = _contentRepository
                .Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));

            return serverTranslationProject != null && serverTranslationProject.Status == (int)TranslationProject.StatusEnum.Cancelled;
        }

        /// <summary>
        /// Builds a slash-separated path of names from the top of the tree down to the given
        /// content by following ParentLink recursively, with dict caching each loaded item. If Root
        /// has an empty ParentLink, content "Hero" under "Content Assets" under "Root" gives "/For
        /// this page/Hero".
        /// </summary>
        private string FindLocation(Dictionary<int, IContent> dict, int id)
        {
            var path = string.Empty;
            IContent currentItem;

            if (!dict.ContainsKey(id))
            {
                var contentReference = new ContentReference(id);
                currentItem = _contentRepository.Get<IContent>(contentReference);

                if (currentItem != null)
                    dict.Add(currentItem.ContentLink.ID, currentItem);
            }
            else
            {
                currentItem = dict[id];
            }

            if (currentItem != null)
            {
                // The root's name becomes an empty segment, and a "Content Assets" folder is shown
                // as "For this page".
                var name = currentItem.Name == "Root" ? String.Empty : currentItem.Name == "Content Assets" ? "For this page" : currentItem.Name;

                if (!ContentReference.IsNullOrEmpty(currentItem.ParentLink))
                {
                    path = FindLocation(dict, currentItem.ParentLink.ID) + "/" + name;
                }
                else
                {
                    path = name;
                }
            }
            return path;
        }
    }
}
