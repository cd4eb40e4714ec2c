/*
 * Drives the background work of a translation connector. It sends translation projects to a remote
 * content API, imports the translated XML back into target-language branches, publishes the
 * imported drafts and refreshes project statistics. The public Start methods find the first
 * Workspace under the root page and walk its TranslationProject children. Each project goes to a
 * private Do…Item method that edits a writable clone and saves it back with ForceCurrentVersion.
 * Remote calls go through the static _apiSetting and _instanceContentApiService fields, so an API
 * setting must already be stored before sending, archiving or status calls; many methods replace
 * the shared service instance. Importing and publishing a single project run inside a Polly retry
 * that tries the work up to three times.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using Garveno.Translate.Extensions;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Polly;
using Polly.Retry;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Blobs;
using EPiServer.Logging;
using EPiServer.Web;
using FenbeRio.EPiServer;
using FenbeRio.EPiServer.Constants;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Newtonsoft.Json;
using Constants = FenbeRio.EPiServer.Constants.Common;
using Page = Garveno.Translate.Xml.Page;
using Block = Garveno.Translate.Xml.Block;
using Link = Garveno.Translate.Xml.Link;
using GenericString = Garveno.Translate.Xml.GenericString;
using IAssetDtoType = Garveno.Translate.Xml.IAssetDtoType;
using UrlSegmentProperty = Garveno.Translate.Xml.UrlSegmentProperty;


namespace Garveno.Translate.Helpers
{
    /// <summary>
    /// Because the class is static, it can host the extension methods it declares: HasMethod,
    /// ForEachAsync and RemoveLangFromDoPublishField. All of its state lives in static fields that
    /// every caller shares.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Built on first use in WrapAssets and reused afterwards. The framework does not cache
        /// XmlSerializer instances created with an extra-types array, so each new one would
        /// generate another serialization assembly.
        /// </summary>
        private static XmlSerializer _wrappedAssetSerializer;
        
        /// <summary>
        /// Timestamp format for lines written into asset and project Log fields: day before month,
        /// 12-hour clock with an AM/PM designator. In this class it is always applied to UTC time.
        /// </summary>
        private const string FormatDate = "dd/MM/yyyy hh:mm tt";
        /// <summary>
        /// Sent as the ServiceType of every job created in SendJobToContentApi.
        /// </summary>
        private const string ContentApiServiceType = "Translate File";
        /// <summary>
        /// Used both as the Filetype and as the file-name suffix of uploaded source files, so their
        /// names end in .xml.
        /// </summary>
        private const string TranslationFileExtension = "xml";

        private static readonly string _typeName = "Garveno/Translate/TranslationBackgroundWorkJob";
        private static readonly string _assemblyName = null;
        public static readonly string SplitChar = " - ";
        private static readonly ISourceXmlParser sourceXmlParser;
        /// <summary>
        /// Shared API setting that nearly every remote call reads. SetApiSetting, DoPublishItem and
        /// ApproveCompletedJob replace it. SendJobToContentApi, ArchiveProject and the upload
        /// helpers only read it, so it must already be set when they run.
        /// </summary>
        private static SyneRex.ContentApi.Models.ApiSetting _apiSetting;
        /// <summary>
        /// Shared service instance. Most remote methods build a fresh one and store it here.
        /// AllowSendToTranslation, RequestAdd, RequestAddFile and the two upload methods use
        /// whichever instance was stored last instead of creating their own.
        /// </summary>
        private static SyneRex.ContentApi.Services.IContentApiService _instanceContentApiService;
        /// <summary>
        /// Fetched once when the type initializes, then passed into most of the service instances
        /// created below.
        /// </summary>
        private static readonly FenbeRio.Common.Services.GarvenoLogService _garvenoLogService = ConnectorHelper.GetGarvenoLogService();
        #region public startimport
        /// <summary>
        /// Entry point for a scheduled import over all projects. With no Workspace child under the
        /// root page it does nothing; otherwise DoImports handles every project that has queued
        /// import languages.
        /// </summary>
        public static void StartImport()
        {
            var contentRepos = ServiceLocator.Current.GetInstance<IContentRepository>();

            var workspace =
                contentRepos.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            
            DoImports(contentRepos, workspace);
        }
        /// <summary>
        /// Imports one given project through the same Polly wrapper as the batch path. The project
        /// passed in is cloned inside DoImportItem and is never modified directly.
        /// </summary>
        public static void StartImportItem(TranslationProject project)
        {
            var contentRepos = ServiceLocator.Current.GetInstance<IContentRepository>();

            var workspace =
                contentRepos.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }

            DoImportItemWithPolly(contentRepos, workspace, project);
        }
        #endregion

        #region public startpublish
        /// <summary>
        /// Publishes every project with queued publish languages. Like the import entry point, it
        /// returns silently when no Workspace exists.
        /// </summary>
        public static async Task StartPublish()
        { 
            var contentRepos = ServiceLocator.Current.GetInstance<IContentRepository>();

            var workspace =
                contentRepos.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            
            await DoPublish(contentRepos, workspace);
        }

        /// <summary>
        /// Single-project publish. DoPublishItemWithPolly logs any failure inside, so failures
        /// never reach the caller.
        /// </summary>
        public static async Task StartPublishItem(TranslationProject project)
        {
            var contentRepos = ServiceLocator.Current.GetInstance<IContentRepository>();

            var workspace =
                contentRepos.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }

            await DoPublishItemWithPolly(contentRepos, workspace, project);
        }
        #endregion

        #region public start Project Send
        /// <summary>
        /// Sends every project whose Status marks it as scheduled for sending. The trailing
        /// Task.Yield only forces an asynchronous continuation and adds no work.
        /// </summary>
        public static async Task StartProjectSend()
        {
            var contentRepos = ServiceLocator.Current.GetInstance<IContentRepository>();

            var workspace =
                contentRepos.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();            
            if (workspace == null)
            {
                return;
            }
            await DoProjectSend(contentRepos, workspace).ConfigureAwait(false);

            await Task.Yield();
        }
        /// <summary>
        /// StartProjectSendItem
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public static async Task StartProjectSendItem(TranslationProject project, ResultModel resultmodel)
        {
            var contentRepos = ServiceLocator.Current.GetInstance<IContentRepository>();

            var workspace =
                contentRepos.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }

            // DoProjectSendItem returns an empty string on success and a message otherwise. A
            // non-empty message is copied into resultmodel, which stays untouched on success or
            // when no Workspace exists.
            var result = await DoProjectSendItem(contentRepos, workspace, project);
            if (!string.IsNullOrEmpty(result))
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = result;
            }

            await Task.Yield();
        }
        #endregion
          

        #region do imports
        /// <summary>
        /// Only projects whose GetImportLanguages list is non-empty for the workspace language
        /// mapping are imported. Each project is retried on its own, so one failing project does
        /// not stop the rest.
        /// </summary>
        private static void DoImports(IContentRepository contentRepository, Workspace workspace)
        {
            var projects =
                contentRepository.GetChildren<TranslationProject>(workspace.ContentLink).Where(
                    p => p.GetImportLanguages(workspace.LanguageMappingXML).Count > 0);
            foreach (var project in projects)
            {
                DoImportItemWithPolly(contentRepository, workspace, project);
            }
        }

        private static void DoImportItemWithPolly(IContentRepository contentRepository, Workspace workspace, TranslationProject projectItem)
        {
            int retries = 0;
            var logger = LogHelper.GetLogger();
            // Retries twice after the first failure, so DoImportItem runs at most three times.
            // Polly numbers retry attempts from 1, so the waits are 0.1 × 2^1 = 0.2 s and then 0.1
            // × 2^2 = 0.4 s. Every exception type triggers a retry.
            var waitAndRetryPolicy = Policy.Handle<Exception>()
                .WaitAndRetry(2,
                    attempt => TimeSpan.FromSeconds(0.1 * Math.Pow(2, attempt)), //delay time increase
                    (exception, calculatedWaitDuration) =>
                    {
                        logger.LogInfo(string.Format("DoImportItemWithPolly automatically retry in {0}", calculatedWaitDuration.TotalMilliseconds));
                        retries++;
                    }
                );
            try
            {
                // The lambda captures the retries variable, so each run reads the count as it
                // stands at that moment: 0 on the first run, then 1 and 2 on the retries.
                waitAndRetryPolicy.Execute(() =>
                {
                    DoImportItem(contentRepository, workspace, projectItem, retries);
                });
            }
            catch (Exception e)
            {
                // Reached only after all three runs have thrown. The last exception is logged and
                // swallowed.
                logger.LogError(e.Message + e.StackTrace, e);
            }
        }

        /// <summary>
        /// Imports a project's ready assets into their target-language branches and asks the remote
        /// API to approve the delivered requests. It then updates the project's import queue,
        /// status and error flag, publishes the project and refreshes its statistics. The retry
        /// policy re-runs this method from the start, so each run reloads the assets and skips any
        /// whose ImportedDate is already set.
        /// </summary>
        private static void DoImportItem(IContentRepository contentRepository, Workspace workspace, TranslationProject projectItem, int retry = 0)
        {
            var log = new Log4NetLogger("Garveno");
            // All work happens on a writable clone that is saved once at the end. Any return
            // before that point leaves the stored project unchanged.
            var project = projectItem.CreateWritableClone() as TranslationProject;
            if (project == null) return;

            var importLanguages = project.GetImportLanguages(workspace.LanguageMappingXML);
            var trackProcessAssets = new List<TranslationProjectAsset>();
            if (project.Assets == null) return;
            var sourceLanguage = new LanguageSelector(project.SourceLanguage);
            // Only the child asset references are collected here; each asset is reloaded and
            // cloned inside the loop. References with ID 0 are dropped.
            var itemRefs =
                contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink)
                .Where(x => x.ContentLink != null && x.ContentLink.ID != 0)
                .Select(x => x.ContentLink)
                .ToList();

            var AprroveCompleteRequests = new List<string>();
            foreach (var contentLink in itemRefs)
            {
                var asset =
                    contentRepository.Get<TranslationProjectAsset>(contentLink).CreateWritableClone() as
                    TranslationProjectAsset;
                // Every loaded asset is tracked, including those skipped below, so the later
                // completion check covers all children of the project.
                trackProcessAssets.Add(asset);
                // An asset is imported only when its language is queued for import, translation
                // stands at 100 percent, downloaded XML is present and no import has been recorded
                // yet.
                if (!importLanguages.Contains(asset.TargetLanguage) || asset.PercentageComplete < 100 ||
                    asset.DownloadedXML == null || asset.ImportedDate != null) continue;

                var targetLanguage = new LanguageSelector(asset.EPiServerTargetLanguage);
                try
                {
                    // The source item must exist in the project's source language. If TryGet
                    // fails, the asset is skipped without setting an error flag.
                    if (
                        contentRepository.TryGet<IContent>(asset.ItemRef, sourceLanguage,
                            out var content))
                    {
                        var sourceContent = content.GetContentDataLastVersion<ContentData>(project.SourceLanguage);
                        ImportContent(contentRepository, workspace, asset, sourceContent, sourceLanguage, targetLanguage, project);
                        // ImportContent records its own failures on the asset instead of throwing.
                        // The request ID is therefore collected whenever the source item was
                        // found.
                        AprroveCompleteRequests.Add(asset.RequestId);
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions that reach this catch mark only this asset clone as failed, and
                    // the loop moves on to the next asset.
                    var userMessage = "Error importing asset";
                    asset.ImportedDate = null;
                    asset.IsError = true;
                    log.LogError(asset, exception, userMessage);
                }
            }
            // Blocks on the asynchronous approval call. DeliveryApproval catches its own errors,
            // so a failed approval never stops the import, and an empty list is still sent.
            DeliveryApproval(workspace, project.JobId, AprroveCompleteRequests, log).GetAwaiter().GetResult();
                   
            // Languages that ProjectHelper.LanguageNotRun reports as still pending stay in
            // DoImportLanguage as a comma-separated list. When none remain, the import request is
            // cleared entirely.
            var inQueue = ProjectHelper.LanguageNotRun(project.GetImportLanguages(workspace.LanguageMappingXML), importLanguages).ToList();
            if (inQueue.Any())
            {
                project.DoImportLanguage = string.Join(",", inQueue);
            }
            else
            {
                project.DoImport = null;
                project.DoImportLanguage = string.Empty;
            }

            // Status becomes 5 only when every tracked asset counts as imported, either by status
            // or by date. An empty tracked list also passes this check.
            if (trackProcessAssets.All(c => c.AssetStatus == AssetEnum.Imported || c.ImportedDate != null))
            {
                project.Status = 5;
            }

            // The error flag is recomputed from the asset children as stored, not from the clones
            // held in trackProcessAssets.
            var finalAssets = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink).Where(x => x.ContentLink != null && x.ContentLink.ID != 0).ToList();
            project.Error = finalAssets.Any(a => a.IsError);
            project.ErrorMessage = project.Error ? "Some content import failed!!!" : string.Empty;            

            // Publishing with ForceCurrentVersion writes into the project's current version
            // instead of creating a new one. GetStatisticsProject then reloads its counts from
            // this saved state.
            contentRepository.Save(project, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            GetStatisticsProject(project, contentRepository, workspace);
        }



        /// <summary>
        /// Approves the listed request IDs for a job on the remote API. It loads the API setting
        /// from the workspace and uses a local service instance, leaving the shared fields
        /// untouched. Any exception is logged and swallowed.
        /// </summary>
        private static async Task  DeliveryApproval(Workspace workspace, string jobId, List<string> approveRequests, GarnoNex.IMyLogger logger)
        {
            try
            {
                var apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                var contentApiService = new SyneRex.ContentApi.Services.ContentApiService(apiSetting);
                var dltProjects = new SyneRex.ContentApi.Models.ArrayOfRequestIds
                {
                    RequestIds = approveRequests
                };
                var result = await contentApiService.PutApproveTranslatedAssets(apiSetting.AuthProvider,
                    jobId, dltProjects).ConfigureAwait(false);
                // A null result from the approval call is not treated as an error; it only skips
                // the success log line.
                if (result != null)
                {
                    logger.LogInfo(DateTime.UtcNow.ToString(FormatDate) + @": Delivery approval for jobId " + jobId);
                }
            }
            catch (Exception e)
            {
                logger.LogError(DateTime.UtcNow.ToString(FormatDate) + @": Error:: Delivery approval for jobId " + jobId, e);
            }
        }
        /// <summary>
        /// Writes one translated asset into the target-language branch of its item as a draft. The
        /// steps run in a fixed order: pick or create the branch, make it writable, copy
        /// culture-specific values from the source, overlay the translated XML, save, promote the
        /// draft, optionally add it to a project, then mark the asset Imported. The retry flag
        /// limits deadlock recovery to one extra attempt.
        /// </summary>
        private static void ImportContent(IContentRepository contentRepository, Workspace workspace, TranslationProjectAsset asset,
           ContentData sourceContent, LanguageSelector sourceLanguage, LanguageSelector targetLanguage, TranslationProject project, bool retry = false)
        {
            var existingContentLangSpecific = contentRepository.Get<ContentData>(asset.ItemRef, targetLanguage);

            ContentData destinationContentLangSpecific = null;
            // A missing target branch gets a new language branch. An existing one is reused only
            // when it already has a published version, as IsCreateNew decides.
            if (existingContentLangSpecific == null)
            {
                destinationContentLangSpecific = contentRepository
                      .CreateLanguageBranch<ContentData>(asset.ItemRef, targetLanguage);
            }
            else
            {
                if (!IsCreateNew((IContent)existingContentLangSpecific, targetLanguage))
                {
                    destinationContentLangSpecific = existingContentLangSpecific;
                }
                else
                {
                    destinationContentLangSpecific = contentRepository.CreateLanguageBranch<ContentData>(asset.ItemRef, targetLanguage);
                }
            }

            // The clone collects both the copied source values and the translated ones before a
            // single save.
            var writeable = destinationContentLangSpecific.CreateWritableClone() as ContentData;
            if (writeable == null)
            {
                throw new Exception("Failed to create a writable  clone of " + sourceContent.GetIdentity());
            }
            // ImportOption "1" selects merge mode, which affects only ContentArea properties in
            // CreateLanguageBranchAndCopy.
            var isMerge = project.ImportOption == (1).ToString();

            try
            {
                // This check runs after the branch work above. An asset in any other status fails
                // here and lands in the general catch with the default user message.
                if (asset.AssetStatus != AssetEnum.ReadyForImport)
                {
                    throw new CannotImportIfNotReadyException();
                }


                // The copy must come first: it fills culture-specific properties from the source,
                // and DeserializeContent then overwrites the ones that came back translated.
                CreateLanguageBranchAndCopy(isMerge, workspace, sourceContent, destinationContentLangSpecific, writeable);
                DeserializeContent(asset, writeable, sourceLanguage, targetLanguage, project);

                // Saved as a draft with validation skipped, not published; publishing is left to
                // the publish pass.
                contentRepository.Save(writeable as IContent, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);

                // Makes the newest target-language draft the common draft, which PublishAsset
                // later loads through LoadCommonDraft.
                SavePrimaryDraft(writeable as IContent, targetLanguage);

                // A positive ProjectId adds the saved content to that editor project through the
                // injected service.
                if (project.ProjectId > 0)
                {
                    ServiceLocator.Current.GetInstance<ILionEditorService>().AddContentToProject(project.ProjectId, writeable);
                }

                // Success prepends a timestamped line and a separator to the asset log, so the
                // newest entry always comes first.
                asset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                asset.AssetStatus = AssetEnum.Imported;
                asset.Log = DateTime.UtcNow.ToString(FormatDate) + ": " + Constants.ImportedSuccess +"\n" + Constants.SeparateChars + "\n" + asset.Log;
                asset.IsError = false;
                contentRepository.Save(asset, SaveAction.Save | SaveAction.SkipValidation);
            }
            catch (SqlException sqlException) when (sqlException.Number == 1205)
            {
                // SQL Server error 1205 means this session was chosen as a deadlock victim. The
                // asset returns to ReadyForImport, the exception goes into its Log, and the asset
                // is published so this state is stored before the retry.
                asset.ImportedDate = null;
                asset.AssetStatus = AssetEnum.ReadyForImport;
                asset.Log = string.Format("{0}: Error import asset {1}: {2} but the connector retried to import it \n{3}\n{4}",
                    DateTime.UtcNow.ToString(FormatDate),
                    asset.ContentLink.ID,
                    sqlException,
                    Constants.SeparateChars,
                    asset.Log);
                contentRepository.Save(asset, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                // Only the first deadlock triggers a second attempt. A deadlock in the retried
                // call is logged and saved the same way but not retried again.
                if (!retry)
                {
                    ImportContent(contentRepository, workspace, asset, sourceContent, sourceLanguage, targetLanguage, project, true);
                }
            }
            catch (Exception ex)
            {

                var log = new Log4NetLogger("Garveno");
                var userMessage = $"Failed to import translated content for content id {asset.ItemRef.ID}";
                // Branch-copy and deserialization failures pass their own messages to the user.
                // Any other exception gets the generic message that names the item ID.
                if (ex is CannotCreateLanguageBranchException)
                {
                    userMessage = ex.Message;
                }
                else if (ex is CannotDeserializeContentException)
                {
                    userMessage = ex.Message;
                }

                // The clone is reset to ReadyForImport with IsError and ServiceErrorMessage set,
                // and the failure is logged against the asset.
                asset.ImportedDate = null;
                asset.AssetStatus = AssetEnum.ReadyForImport;
                asset.IsError = true;
                asset.ServiceErrorMessage = userMessage;
                log.LogError(asset, ex, userMessage);
            }
        }

        /// <summary>
        /// Returns false when the item already has at least one published version in the target
        /// language, so ImportContent reuses the loaded branch. It returns true when no published
        /// version exists, and ImportContent then creates a language branch. Example: target
        /// versions with statuses CheckedOut and Published give false.
        /// </summary>
        private static bool IsCreateNew(IContent content, LanguageSelector targetLanguage)
        {           

            var repoV = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            var existPublished = repoV.List(content.ContentLink).Where(c => c.LanguageBranch == targetLanguage.LanguageBranch && c.Status == VersionStatus.Published).ToList();
            if (existPublished.Any())
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Promotes the most recently saved target-language version to common draft, but only when
        /// that version is still CheckedOut. A newer version in any other status leaves the common
        /// draft unchanged.
        /// </summary>
        private static void SavePrimaryDraft(IContent content, LanguageSelector targetLanguage)
        {
            try
            {
                var repo = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
                var versions = repo.List(content.ContentLink).Where(c => c.LanguageBranch == targetLanguage.LanguageBranch);
                if (versions != null)
                {
                    // First throws when the item has no version in the target language. That
                    // exception, like any other here, is rethrown as a plain Exception carrying
                    // only its message.
                    var lastVersion = versions.OrderByDescending(c => c.Saved).First();
                    var contentLink = lastVersion.ContentLink;

                    if (lastVersion.Status == VersionStatus.CheckedOut) //friendlyName="Draft"
                    {
                        repo.SetCommonDraft(contentLink);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Copy data from source to destination from translated root page.
        /// </summary>
        /// <param name="isMerge">In some special cases, we will merge original content area with the content area that we have updated by translation\n For example: If we translate wheel header section with three items under (slider, 3 teasers and text component)
        /// and user can choose the second teaser, and not choose the first teaser then when sending for translation, we only send back to connector 2 items same selected item.
        /// in this case we will to do merge with the first teaser, so after importing merge, it should look like this: first teaser, second teaser, third teaser</param>
        /// <param name="baseContent">Page data extracted from source language branch with all child level are translated.</param>
        private static void CreateLanguageBranchAndCopy(bool isMerge, Workspace workspace, ContentData sourceContent, ContentData destinationContentData, ContentData writeable, string blockName = "", ContentData baseContent = null)
        {
            // Copies culture-specific property values from sourceContent onto writeable, recursing
            // into block-typed properties with the matching parts of all three objects.
            // destinationContentData supplies the runtime type whose declared properties are
            // examined; writeable receives the values.
            Type destinationContentLangSpecificType = destinationContentData.GetType();
            try
            {
                // Only IContent instances have a name. Block properties reached by recursion are
                // not IContent and skip this step. A failure here is logged and the copy
                // continues.
                if (writeable is IContent)
                {
                    (writeable as IContent).Name = (sourceContent as IContent).Name;
                }
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("Failed to set name when creating copy of content."
                        + "\n" + ex);
            }

            // The top-level source is kept in baseContent through every recursion level and handed
            // to the restriction check, while sourceContent narrows to the current block.
            if (baseContent == null)
            {
                baseContent = sourceContent;
            }

            try
            {
                // Source property data that map to real properties; they are matched below by name
                // to the CLR properties of the destination type.
                var properties = sourceContent.Property.Where(x => x.IsPropertyData).ToList();
                // Members declared on ContentData itself are excluded by name, so only the
                // properties of the concrete content type are visited.
                var specifiedProperties = destinationContentLangSpecificType.GetProperties().Where(
                    x => !typeof(ContentData).GetProperties().Select(y => y.Name).Contains(x.Name));
                // Type name passed to the restriction check. Here it is the base type of the
                // source object's runtime type; for block properties it becomes the property's
                // value type.
                var contentDataTypeName = sourceContent.GetType().BaseType?.FullName;

                foreach (var property in specifiedProperties)
                {
                    var propertyAttributes = Attribute.GetCustomAttributes(property);
                    bool? isLanguageSpecific = null;
                    var propertyData = properties.FirstOrDefault(c => c.Name == property.Name);
                    // Block-typed properties are never copied as a whole. When both source and
                    // destination values exist and property data is found, the method recurses
                    // into them instead.
                    if (typeof(BlockData).IsAssignableFrom(property.PropertyType) || property.PropertyType.IsSubclassOf(typeof(BlockData)))
                    {
                        var propertyDataReference = sourceContent[property.Name] as ContentData;
                        contentDataTypeName = propertyData?.PropertyValueType?.FullName;
                        var propertyDataRefDest = destinationContentData[property.Name] as ContentData;

                        if (propertyDataReference == null || propertyDataRefDest == null)
                        {
                            LogHelper.GetLogger().LogInfo("Failed to get block data as property when creating copy of source language branch");
                            continue;
                        }

                        if (propertyData != null)
                        {
                            var propertyDataRefWriteable = writeable[property.Name] as ContentData;
                            CreateLanguageBranchAndCopy(isMerge, workspace, propertyDataReference, propertyDataRefDest, propertyDataRefWriteable, contentDataTypeName, baseContent);
                        }
                        continue;
                    }


                    // Language specificity comes from the property data when present. Otherwise a
                    // CultureSpecific attribute on the CLR property marks it as language specific.
                    if (propertyData != null)
                    {
                        isLanguageSpecific = propertyData.IsLanguageSpecific;
                    }
                    if (isLanguageSpecific == null && propertyAttributes.Contains(new CultureSpecificAttribute()))
                    {
                        isLanguageSpecific = true;
                    }

                    // A property is copied only if it is writable, is language specific, carries a
                    // CultureSpecific attribute, has no Ignore attribute and is not restricted by
                    // the workspace. Contains compares attributes with Attribute.Equals, which
                    // matches a default-constructed instance by type and field values.
                    if (property.CanWrite &&
                        isLanguageSpecific != null && isLanguageSpecific.Value &&
                        propertyAttributes.Contains(new CultureSpecificAttribute()) &&
                        !propertyAttributes.Contains(new IgnoreAttribute()) &&
                        !ConnectorHelper.IsRestrictionProperty(workspace, LogHelper.GetLogger(), baseContent, propertyData, contentDataTypeName, true)
                        )
                    {
                        // Merge applies only when the source value's runtime type is exactly
                        // ContentArea. Other properties, and ContentAreas outside merge mode, are
                        // overwritten from the source.
                        if (isMerge && sourceContent[property.Name] != null && sourceContent[property.Name].GetType() == typeof(ContentArea))
                        {
                            //merge contentarea and update new one
                            var contentAreaWriteable = writeable[property.Name] as ContentArea;
                            // When the target has no ContentArea yet, the source area is assigned
                            // as it is.
                            if (contentAreaWriteable == null)
                            {
                                if (propertyData != null)
                                {
                                    writeable[property.Name] = sourceContent[property.Name];
                                }
                            }
                            else
                            {
                                var sourceContentArea = sourceContent[property.Name] as ContentArea;
                                if (sourceContentArea != null)
                                {
                                    // Source items whose content ID is not already in the target
                                    // area are appended after the existing ones, and each new item
                                    // gets only its ContentLink. Example: target IDs 12, 15 and
                                    // source IDs 12, 14, 15 give 12, 15, 14.
                                    var existingIds = contentAreaWriteable.Items.Select(c => c.ContentLink.ID).ToList();
                                    foreach (var item in sourceContentArea.Items)
                                    {
                                        if (!existingIds.Contains(item.ContentLink.ID))
                                        {
                                            contentAreaWriteable.Items.Add(new ContentAreaItem
                                            {
                                                ContentLink = item.ContentLink
                                            });
                                        }
                                    }

                                    if (propertyData != null)
                                    {
                                        writeable[property.Name] = contentAreaWriteable;
                                    }
                                }
                            }
                        }
                        else if (propertyData != null)
                        {
                            writeable[property.Name] = sourceContent[property.Name];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the property walk, including inside recursive calls, surfaces
                // as CannotCreateLanguageBranchException. Nested calls wrap an already wrapped
                // exception again.
                throw new CannotCreateLanguageBranchException(e);
            }

        }

        /// <summary>
        /// Picks the XML root type to deserialize by finding which of the Page, CommerceNode and
        /// Block start tags appears earliest in DownloadedXML. A missing tag counts as the string's
        /// length, so any tag that is found beats it.
        /// </summary>
        private static Type GetAssetXmlType(TranslationProjectAsset asset)
        {
            var dictionary = new Dictionary<Type, int>();

            var positionOfPage = asset.DownloadedXML.IndexOf("<Page");
            positionOfPage = positionOfPage == -1 ? asset.DownloadedXML.Length : positionOfPage;
            dictionary.Add(typeof(Page), positionOfPage);

            var positionOfCommerceNode = asset.DownloadedXML.IndexOf("<CommerceNode");
            positionOfCommerceNode = positionOfCommerceNode == -1 ? asset.DownloadedXML.Length : positionOfCommerceNode;
            dictionary.Add(typeof(Garveno.Translate.Xml.CommerceNode), positionOfCommerceNode);

            var positionOfBlock = asset.DownloadedXML.IndexOf("<Block");
            positionOfBlock = positionOfBlock == -1 ? asset.DownloadedXML.Length : positionOfBlock;
            dictionary.Add(typeof(Block), positionOfBlock);

            // Keeps the entry with the smallest position. Example: "<Block Id=...>...<Page" has
            // Block at the lower index, so Block is returned. On equal positions the comparison
            // keeps the later entry in enumeration order, which decides the result when none of
            // the tags occurs.
            return dictionary.Aggregate((left, right) => left.Value < right.Value ? left : right).Key;
        }

        /// <summary>
        /// Deserializes the asset's downloaded XML into the root type chosen by GetAssetXmlType. It
        /// then writes the translated name and each translated property onto contentData, mapping
        /// values from source to target language through SetPropertyValue.
        /// </summary>
        private static void DeserializeContent(TranslationProjectAsset asset, ContentData contentData, LanguageSelector sourceLanguage, LanguageSelector targetLanguage, TranslationProject project)
        {
            try
            {
                // The extra types let the serializer handle the string, block and link arrays
                // nested in properties.
                var serializer = new XmlSerializer(GetAssetXmlType(asset), new[] { typeof(GenericString[]), typeof(Block), typeof(Block[]), typeof(Link), typeof(Link[]) });
                var downloadedXml = asset.DownloadedXML;
                // A leading U+FEFF byte order mark is stripped before parsing. An empty
                // DownloadedXML makes this index throw, which ends up as
                // CannotDeserializeContentException.
                if (downloadedXml[0] == '\uFEFF')//check and remove Byte Order Mask character
                {
                    downloadedXml = downloadedXml.Substring(1);
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(downloadedXml)))
                {
                    var translatedContent =
                        (IAssetDtoType)serializer.Deserialize(reader);

                    // An empty translated name keeps the name copied from the source. Data that is
                    // not IContent has no name to set.
                    if (!string.IsNullOrEmpty(translatedContent.Name) &&
                        (contentData as IContent) != null)
                    {
                        (contentData as IContent).Name = translatedContent.Name;
                    }

                    if (translatedContent.Properties.Property != null)
                    {
                        // Each property is written on its own, so one failing property does not
                        // stop the rest.
                        foreach (var prop in translatedContent.Properties.Property)
                        {
                            try
                            {
                                if (contentData != null)
                                {
                                    contentData.SetPropertyValue(prop.Id, prop.Data, sourceLanguage, targetLanguage);
                                }
                            }
                            catch (EPiServerException epiServerException)
                            {
                                // Only EPiServerException is tolerated per property; its stack
                                // trace and the property ID are appended to the asset log. Any
                                // other exception aborts deserialization through the outer catch.
                                LogHelper.GetLogger().LogError("Error when writing received data to content: " + asset.ContentLink.ID, epiServerException);
                                asset.Log = asset.Log + epiServerException.StackTrace + "\nFailed to update property: " + prop.Id + " on item: " + translatedContent.Id;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapper lets ImportContent show this exception's message to the user.
                throw new CannotDeserializeContentException(ex);
            }
        }
        #endregion
        #region do publish
        /// <summary>
        /// Publishes each project with queued publish languages one after another, each through its
        /// own retry wrapper.
        /// </summary>
        private static async Task DoPublish(IContentRepository contentRepository, Workspace workspace)
        {
            var projects = contentRepository.GetChildren<TranslationProject>(workspace.ContentLink).Where(
                                p => p.GetPublishLanguages(workspace.LanguageMappingXML).Count > 0);
            foreach (var project in projects)
            {
                await DoPublishItemWithPolly(contentRepository, workspace, project);
            }
        }
        /// <summary>
        /// Reflection check for a public method with this name on the object's runtime type. An
        /// overloaded name makes GetMethod throw AmbiguousMatchException, and a null object throws.
        /// </summary>
        public static bool HasMethod(this object objectToCheck, string methodName)
        {
            var type = objectToCheck.GetType();
            return type.GetMethod(methodName) != null;
        }
        private static async Task DoPublishItemWithPolly(IContentRepository contentRepository, Workspace workspace, TranslationProject projectItem)
        {
            int retries = 0;
            var logger = LogHelper.GetLogger();
            // Asynchronous counterpart of the import policy: DoPublishItem runs up to three times,
            // with waits of 0.2 s and 0.4 s, and the final exception is logged instead of thrown.
            var waitAndRetryPolicy = Policy.Handle<Exception>()
                .WaitAndRetryAsync(2,
                    attempt => TimeSpan.FromSeconds(0.1 * Math.Pow(2, attempt)), //delay time increase
                    (exception, calculatedWaitDuration) =>
                    {
                        logger.LogInfo(string.Format("DoPublishItemWithPolly automatically retry in {0}", calculatedWaitDuration.TotalMilliseconds));
                        retries++;
                    }
                );
            try
            {
                await waitAndRetryPolicy.ExecuteAsync(async () =>
                {
                    await DoPublishItem(contentRepository, workspace, projectItem, retries);
                });
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + e.StackTrace, e);
            }
        }
        #region RemoveLangFromDoPublishField
        /// <summary>
        /// RemoveLangFromDoPublishField
        /// </summary>
        /// <param name="job"></param>
        /// <param name="lang"></param>
        private static void RemoveLangFromDoPublishField(this TranslationProject job, string lang)
        {
            // Contains is a substring test on the comma-separated list. The removal below splits
            // on commas and drops the first exact match; for example, "de,fr,sv" without "fr"
            // becomes "de,sv". The change is saved on a clone of the given project, separately
            // from any clone the caller holds.
            if (!job.DoPublishLanguage.Contains(lang))
            {
                return;
            }
            var jobItem = job.CreateWritableClone() as TranslationProject;

            var DoPublishLanguageList = new List<string>(job.DoPublishLanguage.Split(','));
            DoPublishLanguageList.Remove(lang);

            jobItem.DoPublishLanguage = string.Join(",", DoPublishLanguageList);
            ServiceLocator.Current.GetInstance<IContentRepository>().Save(jobItem, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        #endregion

        /// <summary>
        /// Publishes the imported assets of one project for its queued publish languages and logs
        /// failures on each asset. It then updates the publish queue. When the workspace allows it
        /// and everything is published, it approves all requests and completes the remote job
        /// before saving the project.
        /// </summary>
        private static async Task DoPublishItem(IContentRepository contentRepository, Workspace workspace, TranslationProject projectItem, int retry = 0)
        {
            var logger = LogHelper.GetLogger();
            var project = projectItem.CreateWritableClone() as TranslationProject;
            if (project == null) return;

            var pubLanguages = project.GetPublishLanguages(workspace.LanguageMappingXML);
            var trackProcessAssets = new List<TranslationProjectAsset>();
            var sourceContentVersion = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            // Remembers the last asset reached so the outer catch can name it in the project log.
            int failAssetID = 0;
            try
            {
                if (project.Assets == null) return;


                var itemRefs =
                                contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink)
                                    .Where(x => x.ContentLink != null && x.ContentLink.ID != 0)
                                    .Select(x => x.ContentLink)
                                    .ToList();
                // For each asset: clone it, drop its language from the publish queue when it
                // cannot be published now, and otherwise publish it, subject to the source check
                // below.
                foreach (var contentLink in itemRefs)
                {

                    var asset =
                        contentRepository.Get<TranslationProjectAsset>(contentLink).CreateWritableClone() as
                            TranslationProjectAsset;
                    if (asset != null)
                    { 
                        failAssetID = asset.ContentLink.ID;
                        trackProcessAssets.Add(asset);
                    }
                    else
                    {
                        RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        continue;
                    }

                    // Assets that are not queued for publishing, are below 100 percent or were
                    // never imported are skipped, and their language is removed from the stored
                    // publish queue.
                    if (!pubLanguages.Contains(asset.TargetLanguage) || asset.PercentageComplete < 100 ||
                        asset.ImportedDate == null)
                    {
                        RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        continue;
                    }


                    // Publishable "0" publishes regardless of the source; any other value requires
                    // the source item to be published first.
                    var addInLinkFlag = project.Publishable == (0).ToString();


                    // Newest source-language version by save time. First throws when the source
                    // has no such version, which ends the asset loop through the outer catch.
                    var latestSourceVersion = sourceContentVersion.List(asset.ItemRef).Where(x => x.LanguageBranch == project.SourceLanguage).OrderByDescending(c => c.Saved).First().ContentLink;
                    var contentAtSourceLang = contentRepository.Get<IContent>(latestSourceVersion);

                    // Assets that are already published are skipped the same way as assets that
                    // don't qualify.
                    if (asset.PublishedDate != null)
                    {
                        RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        continue;
                    }

                    else if (!addInLinkFlag)
                    {

                        // The published state of the latest source version decides. An unpublished
                        // source leaves the asset untouched apart from a log line.
                        if (IsContentPublished(contentAtSourceLang))
                        {
                            try
                            {
                                // PublishAsset catches its own failures and saves the asset. This
                                // catch and the one further down mostly see exceptions from that
                                // final save.
                                PublishAsset(contentRepository, asset);
                                continue;
                            }
                            catch (Exception e)
                            {
                                RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                                logger.LogError("Could not publish asset: " + asset.ContentLink.ID, e);
                                asset.Log = string.Format("{0}: Error publish asset {1}: {2} \n{3}",
                                    DateTime.UtcNow.ToString(FormatDate),
                                    asset.ContentLink.ID,
                                    e.StackTrace,
                                    asset.Log);
                                asset.PublishedDate = null;
                                contentRepository.Save(asset, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                            }
                        }
                        else
                        {
                            // New log lines go on top, separated from earlier history by
                            // Constants.SeparateChars.
                            string message = DateTime.UtcNow.ToString(FormatDate) + ": Could not publish asset: " + asset.ContentLink.ID +
                                " - Reason: the asset at source language is not published, please check!";
                            if (string.IsNullOrEmpty(asset.Log))
                            {
                                asset.Log = message;
                            }
                            else
                            {
                                asset.Log = message + "\n" + Constants.SeparateChars + "\n" + asset.Log;
                            }

                            contentRepository.Save(asset, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                        }
                    }

                    else
                    {
                        try
                        {
                            PublishAsset(contentRepository, asset);
                        }
                        catch (Exception e)
                        {
                            RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                            logger.LogError("Could not publish asset: " + asset.ContentLink.ID, e);
                            asset.Log = string.Format("{0}: Error publish asset {1}: {2} \n{3}",
                                DateTime.UtcNow.ToString(FormatDate),
                                asset.ContentLink.ID,
                                e.StackTrace,
                                asset.Log);
                            asset.PublishedDate = null;
                            contentRepository.Save(asset, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here ends the asset loop, but the method still updates the queue and
                // saves the project below.
                logger.LogError("Error when publishing assets", ex);

                project.Log = string.Format("{0}: Error when publishing assets {1}: {2}\n{3}"
                    , DateTime.UtcNow.ToString(FormatDate),
                      failAssetID,
                    ex.StackTrace,
                    project.Log);
                GetStatisticsProject(project, contentRepository, workspace);
            }

            // Same queue handling as imports: languages still pending stay in DoPublishLanguage;
            // otherwise the publish request is cleared.
            var inQueue = ProjectHelper.LanguageNotRun(project.GetPublishLanguages(workspace.LanguageMappingXML), pubLanguages).ToList();
            if (inQueue.Any())
            {
                project.DoPublishLanguage = string.Join(",", inQueue);
            }
            else
            {
                project.DoPublish = null;
                project.DoPublishLanguage = string.Empty;
            }

            // With SendCompletedJob on, a project whose tracked assets all count as published
            // becomes Complete, and the remote job is approved and completed. All is true for an
            // empty list, so a project with no asset children also qualifies.
            if (workspace.SendCompletedJob)
            {
                if ((trackProcessAssets.All(c => c.AssetStatus == AssetEnum.Published || c.PublishedDate != null)))
                {
                    // This path replaces both shared fields, so later calls in the process use
                    // this workspace's setting.
                    _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                    project.Status = TranslationProjectStatus.Complete;

                    _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting, _garvenoLogService);

                    var requestResult = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, project.JobId);

                    var approveRequets = new SyneRex.ContentApi.Models.ArrayOfRequestIds
                    {
                        RequestIds = requestResult.Embedded.Requests.Select(x => x.RequestId).ToList()
                    };

                    var result = await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider,
                        project.JobId, approveRequets).ConfigureAwait(false);

                    // The complete-job call is made only after approval returns a result, and its
                    // status code is stored on the project.
                    if (result != null)
                    {
                        var submitCompleteTransactionJobResult = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, project.JobId).ConfigureAwait(false);
                        if (submitCompleteTransactionJobResult != null)
                        {
                            project.TranslationServiceStatus = submitCompleteTransactionJobResult?.StatusCode;
                        }
                    }
                }
            }
            // The project is saved even when the asset loop failed, so the queue and status
            // changes made above are kept.
            contentRepository.Save(project, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            GetStatisticsProject(project, contentRepository, workspace);
        }

        /// <summary>
        /// Runs body for each item strictly one after another, awaiting each call. Failures don't
        /// stop the loop; they are collected and thrown together as one AggregateException at the
        /// end. Example: three items where the second throws means the first and third still run,
        /// then an AggregateException with one inner exception is thrown.
        /// </summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body)
        {
            List<Exception> exceptions = null;
            foreach (var item in source)
            {
                try
                {
                    await body(item);
                }
                catch (Exception ex)
                {
                    if (exceptions == null)
                    {
                        exceptions = new List<Exception>();
                    }

                    exceptions.Add(ex);
                }
            }
            if (exceptions != null)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Stand-alone version of the completion step in DoPublishItem: approve every request of
        /// the job, then submit the complete-job call. The project is saved only when both remote
        /// calls return a result.
        /// </summary>
        public static async Task ApproveCompletedJob(IContentRepository contentRepository, TranslationProject project, Workspace workspace)
        {
            _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting, _garvenoLogService);

            var requestResult = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, project.JobId);

            var approveRequets = new SyneRex.ContentApi.Models.ArrayOfRequestIds
            {
                RequestIds = requestResult.Embedded.Requests.Select(x => x.RequestId).ToList()
            };

            var result = await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider,
                project.JobId, approveRequets).ConfigureAwait(false);

            if (result != null)
            {
                var submitCompleteTransactionJobResult = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, project.JobId).ConfigureAwait(false);
                if (submitCompleteTransactionJobResult != null)
                {
                    project.TranslationServiceStatus = submitCompleteTransactionJobResult?.StatusCode;
                    contentRepository.Save(project, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }
            }
        }

        /// <summary>
        /// Publishes the common draft of an asset's item in the target language and records the
        /// outcome on the asset. Failures are caught here and the asset is reset to Imported. The
        /// asset is always published in the finally block, so callers mostly see exceptions only
        /// from that last save.
        /// </summary>
        private static void PublishAsset(IContentRepository contentRepository, TranslationProjectAsset asset, bool retry = false)
        {
            var logger = LogHelper.GetLogger();
            try
            {
                var targetLanguage = new LanguageSelector(asset.EPiServerTargetLanguage);

                IContent writeable = null;

                // LoadCommonDraft returns the common draft, which SavePrimaryDraft set during
                // import.
                var latestVersion = ServiceLocator.Current.GetInstance<IContentVersionRepository>().LoadCommonDraft(asset.ItemRef, targetLanguage.LanguageBranch);

                // Type resolution tries PageData, then BlockData, which overrides a page match. It
                // falls back to plain ContentData only when neither produced an IContent.
                if (contentRepository.TryGet<PageData>(latestVersion.ContentLink, targetLanguage, out var contentPage))
                {
                    writeable = contentPage.CreateWritableClone();
                }

                if (contentRepository.TryGet<BlockData>(latestVersion.ContentLink, targetLanguage, out var contentBlock))
                {
                    writeable = contentBlock.CreateWritableClone() as IContent;
                }

                if (writeable == null && contentRepository.TryGet<ContentData>(latestVersion.ContentLink, targetLanguage, out var contentPureData))
                {
                    writeable = contentPureData.CreateWritableClone() as IContent;
                }

                // When no publishable content is found, the asset log gets a line and is saved.
                // The thrown exception then goes to the catch below, which adds another log line.
                if (writeable == null)
                {
                    asset.Log = string
                        .Format("{0}: Can't find item:{1} to publish \n{2}\n{3}", DateTime.UtcNow.ToString(FormatDate),
                        asset.ItemRef.ID,
                        Constants.SeparateChars, asset.Log);
                    contentRepository.Save(asset, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    throw new Exception("Can't find item: " + asset.ItemRef.ID + " to publish");
                }

                // SkipValidation keeps required-field rules from blocking the publishing of
                // translated drafts.
                contentRepository.Save(writeable, SaveAction.Publish | SaveAction.SkipValidation, AccessLevel.NoAccess);

                asset.PublishedDate = DateTime.UtcNow.ToUniversalTime();
                asset.AssetStatus = AssetEnum.Published;
                asset.Log = DateTime.UtcNow.ToString(FormatDate) + ": " + Constants.PublishedSuccess + "\n" + Constants.SeparateChars + "\n" + asset.Log;
            }

            catch (Exception e)
            {
                // Any failure returns the asset to Imported with no PublishedDate, so it qualifies
                // for the next publish run.
                asset.PublishedDate = null;
                asset.AssetStatus = AssetEnum.Imported;
                asset.Log = string.Format("{0}: Error publish asset {1}: {2}\n{3} ",
                    DateTime.UtcNow.ToString(FormatDate),
                    asset.ContentLink.ID, e.StackTrace,
                    asset.Log);
                logger.LogError("Could not publish asset: " + asset.ContentLink.ID, e);
            }
            finally
            {
                // Runs on both paths and stores either the Published outcome or the reset state.
                contentRepository.Save(asset, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }

        }

        /// <summary>
        /// Same lookup as PublishAsset but for the source language, published with
        /// AccessLevel.Publish instead of NoAccess. A missing item is logged on the asset, which is
        /// saved without publishing, and the exception is thrown to the caller.
        /// </summary>
        private static void PublishSourceAsset(IContentRepository contentRepository, TranslationProjectAsset asset, string sourceLanguage)
        {
            var latestSourceVersion = new LanguageSelector(sourceLanguage);

            var latestVersion = ServiceLocator.Current.GetInstance<IContentVersionRepository>().LoadCommonDraft(asset.ItemRef, latestSourceVersion.LanguageBranch);

            IContent writeable = null;

            if (contentRepository.TryGet<PageData>(latestVersion.ContentLink, latestSourceVersion, out var contentPage))
            {
                writeable = contentPage.CreateWritableClone();
            }

            if (contentRepository.TryGet<BlockData>(latestVersion.ContentLink, latestSourceVersion, out var contentBlock))
            {
                writeable = contentBlock.CreateWritableClone() as IContent;
            }

            if (writeable == null && contentRepository.TryGet<ContentData>(latestVersion.ContentLink, latestSourceVersion, out var contentPureData))
            {
                writeable = contentPureData.CreateWritableClone() as IContent;
            }

            if (writeable == null)
            {

                var logStr = DateTime.UtcNow.ToString(FormatDate) + "Can't find item: " + asset.ItemRef.ID + " to publish";
                asset.Log = logStr + " \n" + Constants.SeparateChars + "\n" + asset.Log;
                contentRepository.Save(asset, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                throw new Exception("Can't find item: " + asset.ItemRef.ID + " to publish");
            }

            contentRepository.Save(writeable, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.Publish);
        }

        #endregion

        #region do project send
        /// <summary>
        /// Sends every project marked IsSendingScheduledJob, one at a time. Messages returned by
        /// DoProjectSendItem are discarded.
        /// </summary>
        private static async Task DoProjectSend(IContentRepository contentRepository, Workspace workspace)
        {
            var projects = contentRepository.GetChildren<TranslationProject>(workspace.ContentLink).Where(p => p.Status == TranslationProjectStatus.IsSendingScheduledJob);
            foreach (var project in projects)
            {
                await DoProjectSendItem(contentRepository, workspace, project).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// DoProjectSendItem
        /// </summary>
        /// <param name="contentRepository"></param>
        /// <param name="workspace"></param>
        /// <param name="translationProjectItem"></param>
        /// <returns></returns>
        private static async Task<string> DoProjectSendItem(IContentRepository contentRepository, Workspace workspace, TranslationProject translationProjectItem)
        {
            // This value is returned only when the writable clone cannot be made. Success and a
            // cancelled project return an empty string; the other failures return their own
            // message.
            string result = "Translation project is null";
            var helper = new BuildHelper();
            var logger = LogHelper.GetLogger();
            var translationProject = translationProjectItem.CreateWritableClone() as TranslationProject;
            if (translationProject == null)
            {
                return result;
            }
            try
            {
                // Existing asset children are deleted first, with forced deletion, so the project
                // has no asset children before parsing.
                contentRepository.DeleteChildren(translationProject.ContentLink, true, AccessLevel.NoAccess);

                #region check project was cancelled
                IsCancelled(contentRepository, translationProject);
                #endregion

                // The cleared error state is saved at once, before the long-running send.
                translationProject.Error = false;
                translationProject.ErrorMessage = string.Empty;
                contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                var translationRequest = new FenbeRio.EPiServer.Workspace.Models.SendProjectModel();

                var pageDataParser = new PageDataParser(contentRepository, helper, workspace.LanguageMappingXML, logger);
                // The parser receives the negation of UseGroupedAssetHandling. Its result is used
                // as it is or wrapped below, depending on the same setting.
                var pageAssets = pageDataParser.GetAssetsFromProject(workspace, translationProject, !workspace.UseGroupedAssetHandling);
                
                // Nothing translatable: the project goes back to Draft unless it was cancelled
                // meanwhile, the error is stored and logged, and nothing is sent.
                if (pageAssets.Count == 0)
                {
                    result = "None of the content included in project contained any properties that can be translated by the connector.\nThe project has not been sent.";

                    if (!IsCancelled(contentRepository, translationProject))
                    {
                        translationProject.Status = TranslationProjectStatus.Draft;
                    }

                    translationProject.ErrorMessage = result;
                    translationProject.Error = true;
                    contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                    ConnectorHelper.SaveGarveNoLog(translationProject, "DoProjectSendItem", Level.Error.ToString());

                    return result;
                }

                translationRequest.EPiServerTranslationProjectID = translationProject.ContentLink.ID.ToString();

                translationRequest.SourceLanguage = LanguageMapping.Get(translationProject.SourceLanguage, workspace.LanguageMappingXML);

                // Each comma-separated target language is mapped through the workspace mapping.
                // Example: "de,fr" becomes the two mapped codes in the same order.
                translationRequest.TargetLanguages =
                    translationProject.TargetLanguages.Split(',')
                        .Select(x => LanguageMapping.Get(x, workspace.LanguageMappingXML)).ToArray();
                // The start date uses local server time, while log lines in this class use UTC.
                translationRequest.JobStartDate = DateTime.Now;
                translationRequest.JobDueDate = translationProject.EndDate;
                translationRequest.JobName = translationProject.Name;
                translationRequest.ProjectName = translationProject.Name;
                translationRequest.SEOTranslation = translationProject.SEOTranslation ? "Yes" : "No";
                translationRequest.JobCreator = translationProject.JobCreator;
                // Blank optional fields are sent as "N/A", except the special instruction, which
                // becomes an empty string.
                translationRequest.PoReference = !string.IsNullOrWhiteSpace(translationProject.PoReference) ? translationProject.PoReference : "N/A";
                translationRequest.SpecialInstruction = !string.IsNullOrWhiteSpace(translationProject.SpecialInstruction) ? translationProject.SpecialInstruction : "";
                translationRequest.JobClient = !string.IsNullOrWhiteSpace(translationProject.JobClient) ? translationProject.JobClient : "N/A";
                translationRequest.AnalysisCodes = translationProject.AnalysisCode;
                translationRequest.ProviderId = translationProject.ProviderId;
                translationRequest.IsTranslatePageName = translationProject.IsTranslatePageName;
                translationRequest.IsTranslateUrl = translationProject.IsTranslateUrl;

                // Without grouping, each parsed asset is sent and counted on its own. With
                // grouping, the assets are wrapped into whole-project files and the task count
                // becomes the number of target languages.
                if (!workspace.UseGroupedAssetHandling) {
                    translationRequest.Assets.AddRange(pageAssets);
                    translationRequest.AssetTaskCount = translationRequest.Assets.Count;
                } else {
                    var wrappedAssets = WrapAssets(translationRequest, pageAssets);
                    translationRequest.Assets.AddRange(wrappedAssets);
                    translationRequest.AssetTaskCount = translationRequest.TargetLanguages.Length;
                }

                // An empty string from AllowSendToTranslation means the project is neither
                // cancelled nor deleted. Otherwise nothing is sent and the method still returns
                // success.
                if (string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject, logger).ConfigureAwait(false)))
                {
                    var translationJob = await SendJobToContentApi(contentRepository, translationProject,
                        translationRequest,
                        workspace,
                        translationRequest.TargetLanguages,
                        logger).ConfigureAwait(false);

                    // A null job covers every failure inside SendJobToContentApi. The project is
                    // still saved below, so errors set on it are stored.
                    if (translationJob != null)
                    {
                        translationProject.GarnoNexID = translationJob.ProviderReference;
                        translationProject.JobId = translationJob.JobId;
                        translationProject.GlobalTrackingId = translationJob.GlobalTrackingId;

                        // A cancel that arrived during sending takes precedence over
                        // InTranslation.
                        if (!IsCancelled(contentRepository, translationProject))
                        {
                            translationProject.Status = TranslationProjectStatus.InTranslation;
                        }

                        // The completion percentage is derived from the remote status code parsed
                        // into JobStatusCodeEnum.
                        translationProject.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(EnumExtension.ToEnum<SyneRex.ContentApi.Models.JobStatusCodeEnum>(translationJob.StatusCode));
                        translationProject.TranslationServiceStatus = translationJob.StatusCode;
                        
                    }

                    contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }

                GetStatisticsProject(translationProject, contentRepository, workspace);
            }
            catch (Exception e)
            {
                // On any exception the project is reset to not sending, with no send date and the
                // error message. Unless it is cancelled, the project and each asset child go back
                // to Draft. The message is returned to the caller.
                logger.LogError("Error sending project: " + translationProject.ContentLink.ID, e);

                translationProject.IsSending = false;
                
                translationProject.SendDate = null;

                translationProject.Error = true;
                translationProject.ErrorMessage = e.Message;
                contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                var assets = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink)
                    .ToList();

                if (!IsCancelled(contentRepository, translationProject))
                {
                    translationProject.Status = TranslationProjectStatus.Draft;
                    if (assets.Any())
                    {
                        foreach (var item in assets)
                        {
                            ConnectorHelper.UpdateAssetStatus(translationProject, item.AssetID, AssetEnum.Draft, false);
                        }
                    }
                }
                contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                ConnectorHelper.SaveGarveNoLog(translationProject, "DoProjectSendItem", Level.Critical.ToString());
                return e.Message;
            }
            return string.Empty;
        }

        #region SendJobToContentApi
        /// <summary>
        /// Creates the remote job, uploads one source file and request per asset that has bytes,
        /// attaches support assets, then submits the job. Before each upload and before submitting,
        /// it checks AllowSendToTranslation again and stops with null if the project was cancelled
        /// or deleted meanwhile. It relies on the shared _apiSetting already being set, and returns
        /// the submit result or null.
        /// </summary>
        private static async Task<SyneRex.ContentApi.Models.TranslationJob> SendJobToContentApi(IContentRepository contentRepository, TranslationProject translationProject, FenbeRio.EPiServer.Workspace.Models.SendProjectModel translationRequest, Workspace setting, string[] targetLanguages, GarnoNex.IMyLogger logger)
        {
            var connectorInfo = ConnectorHelper.GetConnectorInfo();
            var result = string.Empty;
            var debugMessages = string.Empty;
            try
            {
                string fingerPrint = setting.FingerPrintValue;
                // The site name is the first site definition's name, falling back to the workspace
                // CMSName with trailing slashes removed.
                var site = ServiceLocator.Current.GetInstance<ISiteDefinitionRepository>().List().ToList().FirstOrDefault()?.Name;
                if (string.IsNullOrEmpty(site))
                {
                    site = setting.CMSName?.TrimEnd('/');
                }

                // A workspace without a fingerprint gets a new GUID, saved on a writable copy of
                // the workspace so later jobs reuse it. If the copy cannot be made, the
                // fingerprint stays empty for this job.
                if (string.IsNullOrEmpty(fingerPrint))
                {
                    // Copy the settings and commit a fingerprint
                    if (setting.CreateWritableClone() is Workspace settingCopy)
                    {
                        fingerPrint = Guid.NewGuid().ToString();
                        settingCopy.FingerPrintValue = fingerPrint;
                        contentRepository.Save(settingCopy, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    }
                }

                // Four fixed metadata keys; GetAnalysisCodeValue then appends numbered
                // analysis-code pairs.
                var extendedMetadata = new SyneRex.ContentApi.Models.ExtendedMetadata
                {
                    {"Client", translationRequest.JobClient},
                    {"Creator", translationProject.JobCreator},
                    {"SpecialInstruction", translationRequest.SpecialInstruction} ,
                    { "POReference", translationRequest.PoReference}
                };

                GetAnalysisCodeValue(setting, translationRequest.AnalysisCodes, extendedMetadata, logger);

                // The connector name combines the fingerprint, the site name and fixed words,
                // which identifies this installation on the remote side.
                var createJob = new SyneRex.ContentApi.Models.CreateJob
                {
                    JobName = translationRequest.JobName,
                    Description = translationRequest.JobDescription,
                    PoReference = translationRequest.PoReference,
                    DueDate = translationRequest.JobDueDate,
                    CustomData = string.Empty, 
                    ShouldQuote = translationProject.IsQuote,
                    ProviderId = translationRequest.ProviderId,
                    ConnectorName = fingerPrint + " Garveno " + site + " Connector",
                    ConnectorVersion = connectorInfo.ConnectorVersion,
                    ServiceType = ContentApiServiceType,
                    ExtendedMetadata = extendedMetadata
                };

                // This fresh service instance replaces the shared one, and the helpers called
                // below use it.
                _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting, _garvenoLogService);
                var translationJob =
                    await _instanceContentApiService.PostTransactionJob(_apiSetting.AuthProvider, createJob).ConfigureAwait(false);

                // Without a job ID the error is set on the project clone but not saved here; the
                // caller saves it.
                if (translationJob == null || string.IsNullOrEmpty(translationJob.JobId))
                {
                    result = "SendJobToContentApi:: Error: Could not create translation job";
                    logger.LogError(result);

                    translationProject.Error = true;
                    translationProject.ErrorMessage = result;
                    ConnectorHelper.SaveGarveNoLog(translationProject, "SendJobToContentApi", Level.Critical.ToString());

                    return null;
                }
                var jobId = translationJob.JobId;

                debugMessages = string.Format("Project {0}, Sent translation job: {1}", jobId,
                 createJob);

                logger.LogInfo("Project " + jobId + ", " + "Sent translation job: " + JsonConvert.SerializeObject(createJob, Newtonsoft.Json.Formatting.Indented));

                // The job ID and status are stored right after creation and before any upload, so
                // a later cancellation check can delete the remote job.
                translationProject.JobId = jobId;
                translationProject.TranslationServiceStatus = translationJob.StatusCode;
                contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);


                ConnectorHelper.SaveGarveNoLog(translationProject, "SendJobToContentApi", Level.Critical.ToString());

                if (!string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject, logger).ConfigureAwait(false)))
                {
                    return null;
                }
                var assets = translationRequest.Assets;

                var uploadFiles = new List<SyneRex.ContentApi.Models.TranslationRequest>();
                // Authentication is set on the shared service once, before the upload loop.
                _instanceContentApiService.SetAuthentications(_apiSetting.AuthProvider);

                var childrentAssets = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink);
                // Only assets carrying non-empty file bytes are uploaded.
                foreach (var asset in assets.Where(asset => asset.FileBytes != null && asset.FileBytes.Length > 0))
                {
                    if (!string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject, logger).ConfigureAwait(false)))
                    {
                        return null;
                    }

                    try
                    {
                        var uploadedFile = await CreateAndSendRequest(jobId, asset, translationRequest, setting, logger, debugMessages).ConfigureAwait(false);
                        if (uploadedFile != null) {
                            uploadFiles.Add(uploadedFile);
                            // The asset child is found by matching its content ID to CmsAssetId.
                            // The first request ID of the upload result is stored on it, and its
                            // status becomes InTranslation.
                            var trackAsset = childrentAssets.ToList().FirstOrDefault(a => a.ContentLink.ID == asset.CmsAssetId);
                            
                            //Use model to store RequestId instead of TranslationProvider
                            if (trackAsset.CreateWritableClone() is TranslationProjectAsset trackAssetWritable) {
                                trackAssetWritable.RequestId = uploadedFile.Embedded.Requests.FirstOrDefault().RequestId;
                                trackAssetWritable.AssetStatus = AssetEnum.InTranslation;
                                contentRepository.Save(trackAssetWritable, SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                            }
                        }     
                    }
                    catch (Exception exception)
                    {
                        // One failed upload aborts the whole send: the project goes to Draft with
                        // an error, and null is returned without saving the project here.
                        result = "SendJobToContentApi:: Can not upload file or create request add file";
                        logger.LogError(result, exception);

                        translationProject.Error = true;
                        translationProject.Status = TranslationProjectStatus.Draft;
                        translationProject.ErrorMessage = result;
                        ConnectorHelper.SaveGarveNoLog(translationProject, "DoProjectSendItem", Level.Critical.ToString());

                        return null;
                    }
                }

                // When nothing was uploaded, the project is flagged as Draft with an error, but
                // the method still goes on to support assets and submission.
                if (uploadFiles.Count == 0)
                {
                    result = "SendJobToContentApi:: No file is uploaded to Content API";
                    logger.LogError(result);

                    translationProject.Error = true;
                    translationProject.ErrorMessage = result;
                    translationProject.Status = TranslationProjectStatus.Draft;
                    ConnectorHelper.SaveGarveNoLog(translationProject, "DoProjectSendItem", Level.Critical.ToString());
                }

                //Add support asset (HTML, CSS, JS ...)
                if (translationProject.SupportAsset != null)
                {
                    // Each support asset is read from blob storage, uploaded and added to the job.
                    // A failed add is only logged.
                    foreach (var supportAsset in translationProject.SupportAsset)
                    {
                        if (!string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject, logger).ConfigureAwait(false)))
                        {
                            return null;
                        }

                        var file = contentRepository.Get<MediaData>(new ContentReference(supportAsset.ID));
                        var fileBytes = ServiceLocator.Current.GetInstance<IBlobFactory>().GetBlob(file.BinaryData.ID).ReadAllBytes();

                        var uploadSupportAssetFile = await UploadSupportAssetFile(jobId, Path.GetFileNameWithoutExtension(file.Name), Path.GetExtension(file.Name), fileBytes, translationProject.JobId, translationRequest.SourceLanguage, translationRequest.TargetLanguages, setting, logger, debugMessages).ConfigureAwait(false);

                        var AddSupportAssetToJobResult = await _instanceContentApiService.AddSupportAssetToJob(_apiSetting.AuthProvider, jobId, uploadSupportAssetFile).ConfigureAwait(false);

                        if (AddSupportAssetToJobResult == null)
                        {
                            result = "SendJobToContentApi:: Error: Could not add support asset file " + file.Name + " to the job " + jobId;
                            logger.LogError(result);
                        }
                        // Blocks the thread for about 5 ms between support assets.
                        Task.Delay(5).Wait();
                    }
                }

                // Submission happens only if the project is still allowed to send. The project is
                // saved with IsSending cleared, and the submit result, possibly null, is returned.
                if (string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject, logger).ConfigureAwait(false)))
                {
                    logger.LogInfo("Summit translation job: " + jobId);
                    var submitTransactionJobResult = await _instanceContentApiService.SubmitTransactionJob(_apiSetting.AuthProvider, jobId, translationRequest.ProviderId).ConfigureAwait(false);
                    if (submitTransactionJobResult == null)
                    {
                        result = "SendJobToContentApi:: Error: Could not submit transaction job to Content API";
                        logger.LogError(result);
                    }

                    translationProject.IsSending = false;

                    contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                    return submitTransactionJobResult;
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors reset the project to Draft and save it, then reset every asset
                // child to Draft through ConnectorHelper, then set the error fields on the clone.
                result = "Error: " + ex.Message;
                logger.LogError(ex.Message, ex);

                translationProject.IsSending = false;
                translationProject.Status = TranslationProjectStatus.Draft;
                contentRepository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                var assets = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink)
                    .ToList();
                if (assets.Any())
                {
                    foreach (var item in assets)
                    {
                        ConnectorHelper.UpdateAssetStatus(translationProject, item.AssetID, AssetEnum.Draft, false);
                    }
                }
                translationProject.Error = true;
                translationProject.ErrorMessage = result;
                ConnectorHelper.SaveGarveNoLog(translationProject, "DoProjectSendItem", Level.Critical.ToString());
            }

            // Reached after the catch, or when the final cancellation check fails.
            return null;
        }
        #endregion
        /// <summary>
        /// GetAnalysisCodeValue
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="sendingAnalysisCodes"></param>
        /// <param name="extendedMetadata"></param>
        /// <param name="logger"></param>
        private static void GetAnalysisCodeValue(Workspace setting, IList<AnalysisCode> sendingAnalysisCodes, SyneRex.ContentApi.Models.ExtendedMetadata extendedMetadata, GarnoNex.IMyLogger logger) {

            // Adds one numbered name/value pair for each distinct analysis-code name defined in
            // the workspace. The value comes from the first sent code with the same name, or is an
            // empty string. Example: workspace names A, B, A and sent code {B: x} give
            // AnalysisCode1_name=A, AnalysisCode1_value="", AnalysisCode2_name=B,
            // AnalysisCode2_value=x.
            if (setting?.AnalysisCodes == null) {
                logger.LogInfo("Doesn't have static data for analysis code");
                return;
            }

            var counter = 0;
            foreach (var AnalysisName in setting.AnalysisCodes.Select(x => x.Name).Distinct()) {
                counter++;
                var analysisValue = "";
                if (sendingAnalysisCodes != null && sendingAnalysisCodes.Count > 0) {
                    foreach (var src in sendingAnalysisCodes) {
                        if (AnalysisName == src.Name) {
                            analysisValue = src.Value;
                            break;
                        }
                    }
                }
                extendedMetadata.Add(string.Format("AnalysisCode{0}_name", counter), AnalysisName);
                extendedMetadata.Add(string.Format("AnalysisCode{0}_value", counter), analysisValue);
            }
        }

        /// <summary>
        /// IsCancelled
        /// </summary>
        /// <param name="contentRepository"></param>
        /// <param name="translationProject"></param>
        private static bool IsCancelled(IContentRepository contentRepository, TranslationProject translationProject) {
            // Loads the project by ID alone, without a version, so the check sees the stored state
            // rather than the clone being edited.
            var latestProject = contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));

            return latestProject != null && latestProject.Status == TranslationProjectStatus.Cancelled;
        }

        /// <summary>
        /// AllowSendToTranslation
        /// </summary>
        /// <param name="contentRepository"></param>
        /// <param name="translationProject"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static async Task<string> AllowSendToTranslation(IContentRepository contentRepository, TranslationProject translationProject, GarnoNex.IMyLogger logger)
        {
            // Returns an empty string when sending may go on, or a message when the stored project
            // is cancelled or missing. If the given project has a JobId and the stored one is
            // cancelled or missing, the remote job is first deleted through the shared service
            // instance.
            var latestProject = contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));

            if ((!string.IsNullOrEmpty(translationProject.JobId) && latestProject != null && latestProject.Status == TranslationProjectStatus.Cancelled) || (latestProject == null && !string.IsNullOrEmpty(translationProject.JobId)))
            {
                await _instanceContentApiService.DeleteTransactionJob(_apiSetting.AuthProvider, translationProject.JobId).ConfigureAwait(false);
            }

            // A cancelled project also loses all its asset children.
            if (latestProject != null && latestProject.Status == TranslationProjectStatus.Cancelled)
            {
                contentRepository.DeleteChildren(translationProject.ContentLink, true, AccessLevel.NoAccess);
                var msg = string.Format("The  project {0} was cancelled!", translationProject.ContentLink.ID);
                logger.LogError(msg);
                return msg;
            }

            if (latestProject == null)
            {
                var msg = string.Format("The project {0} was deleted!", translationProject.ContentLink.ID);
                logger.LogError(msg);
                return msg;
            }
            return string.Empty;
        }
        #region AddRequestToTranslate
        /// <summary>
        /// Uploads the asset file, then registers a request for it on the job. ConfigureAwait(true)
        /// here resumes on the captured context.
        /// </summary>
        private static async Task<SyneRex.ContentApi.Models.TranslationRequest> CreateAndSendRequest(string jobId, SendProjectAssetModel asset, SendProjectModel translationRequest, Workspace setting, GarnoNex.IMyLogger logger, string debugMessages)
        {
            var source = await UploadAssetSourceFile(jobId, asset, translationRequest,
                translationRequest.SourceLanguage, asset.TargetLanguages, setting, logger, debugMessages).ConfigureAwait(true);

            return await RequestAdd(jobId, source, logger).ConfigureAwait(true);
        }

        /// <summary>
        /// Registers an already uploaded file as a translation request on the job, copying the
        /// file's IDs and languages. Returns null when the API returns nothing or throws; the
        /// exception case is logged at info level.
        /// </summary>
        private static async Task<SyneRex.ContentApi.Models.TranslationRequest> RequestAdd(string jobId, SyneRex.ContentApi.Models.CreateRequestFile requestFile, GarnoNex.IMyLogger logger)
        {
            var logString = "Request add file for JobId " + jobId;
            logger.LogInfo(logString);

            // The word count is always sent as 0.
            var request = new SyneRex.ContentApi.Models.CreateRequestFileAndKeyValue
            {
                RequestName = requestFile.RequestName,
                SourceNativeId = requestFile.SourceNativeId,
                SourceNativeLanguageCode = requestFile.SourceNativeLanguageCode,
                TargetNativeLanguageCodes = requestFile.TargetNativeLanguageCodes,
                TargetNativeIds = requestFile.TargetNativeIds,
                FmsFileId = requestFile.FmsFileId,
                WordCount = 0
            };

            try
            {
                var response = await _instanceContentApiService.PostRequestAdds(_apiSetting.AuthProvider, jobId, request).ConfigureAwait(false);

                if (response != null)
                {
                    return response;
                }
                else
                {
                    string msg = "SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: " + jobId + "/" + request.SourceNativeId;
                    logger.LogError(msg);
                    return null;
                }
            }
            catch (Exception e)
            {
                logger.LogInfo(string.Format("SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: {0}/{1}, Caused: {2}", jobId, request.SourceNativeId, e));
                return null;
            }
        }
        /// <summary>
        /// RequestAddFile
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="request"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        private static async Task<SyneRex.ContentApi.Models.TranslationRequest> RequestAddFile(string jobId, SyneRex.ContentApi.Models.CreateRequestFile request, GarnoNex.IMyLogger logger)
        {
            // Alternative to RequestAdd that posts the CreateRequestFile itself through
            // PostRequestAddFile, returning null on failure in the same way.
            logger.LogInfo("Sent request add file: " + request.RequestName);

            try
            {
                var response = await _instanceContentApiService.PostRequestAddFile(_apiSetting.AuthProvider, jobId, request).ConfigureAwait(false);

                if (response != null)
                {
                    return response;
                }
                else
                {
                    var msg = "SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: " + jobId + "/" + request.SourceNativeId + ", fileId: " + request.FmsFileId;
                    logger.LogError(msg);
                    return null;
                }
            }
            catch (Exception e)
            {
              logger.LogInfo(string.Format("SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: {0}/{1}, fileId: {2}, Caused: {3}", jobId, request.SourceNativeId, request.FmsFileId, e));
                return null;
            }
        }
        #endregion
        #region UploadAssetSourceFile
        /// <summary>
        /// UploadAssetSourceFile
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="asset"></param>
        /// <param name="translationRequest"></param>
        /// <param name="sourceLanguage"></param>
        /// <param name="targetLanguages"></param>
        /// <param name="setting"></param>
        /// <param name="logger"></param>
        /// <param name="debugMessages"></param>
        /// <returns></returns>
        private static async Task<SyneRex.ContentApi.Models.CreateRequestFile> UploadAssetSourceFile(
           string jobId,
           SendProjectAssetModel asset,
           SendProjectModel translationRequest,
           string sourceLanguage,
           string[] targetLanguages,
           Workspace setting,
           GarnoNex.IMyLogger logger,
           string debugMessages)
        {
            // File name: the asset name stripped of every character that is not an ASCII letter,
            // digit or whitespace, then an underscore, the first target language and .xml.
            // Example: "Home Page (v2)" with target de-DE gives "Home Page v2_de-DE.xml". With no
            // target languages, the part after the underscore is empty.
            var targetLanguage = targetLanguages.Length > 0 ? targetLanguages[0] : string.Empty;
            var sourceFileInfo = new SyneRex.ContentApi.Models.SourceFile
            {
                JobId = jobId,
                Filename = Regex.Replace((asset.Name), @"[^a-zA-Z0-9\s]", string.Empty) + "_" + targetLanguage + "." + TranslationFileExtension,
                Filetype = TranslationFileExtension,
                FileId = null
            };

            logger.LogInfo(string.Format("Asset info: {0}", sourceFileInfo));

            // The file size argument is always the string "0".
            var fileSize = 0.ToString();
            var fisSource = await _instanceContentApiService.PostSourceFile(_apiSetting.AuthProvider, sourceFileInfo, asset.FileBytes, fileSize, setting.BrivarixNetworkSharePath)
               .ConfigureAwait(false);

            // A missing file ID means the upload failed, and null is returned to
            // CreateAndSendRequest.
            if (fisSource == null || string.IsNullOrEmpty(fisSource.FileId))
            {
                logger.LogError("SendJobToContentApi:: Error: Could not upload translation file for JobId/asset: " + jobId + "/" + asset.TargetNativeAssetID + ", file name: " + sourceFileInfo.Filename);
                return null;
            }

            // The request names one native asset ID and all of the asset's target languages.
            return new SyneRex.ContentApi.Models.CreateRequestFile
            {
                RequestName = asset.Name,
                SourceNativeId = asset.CmsJobId,
                SourceNativeLanguageCode = sourceLanguage,
                TargetNativeLanguageCodes = targetLanguages.ToList(),
                TargetNativeIds = new List<string>() { asset.TargetNativeAssetID },
                FmsFileId = fisSource.FileId,
            };
        }
        #endregion
        #region UploadSupportAssetFile
        /// <summary>
        /// UploadSupportAssetFile
        /// </summary>
        /// <param name="sourceLanguage"></param>
        /// <param name="targetLanguages"></param>
        /// <param name="setting"></param>
        /// <param name="logger"></param>
        /// <param name="debugMessages"></param>
        /// <returns></returns>
        private static async Task<SyneRex.ContentApi.Models.CreateSupportAsset> UploadSupportAssetFile(
           string jobId,
           string fileName,
           string fileExtension,
           byte[] fileBytes,
           string sourceNativeId,
           string sourceLanguage,           
           string[] targetLanguages,
           Workspace setting,
           GarnoNex.IMyLogger logger,
           string debugMessages)
        {            
            // Same name cleaning as for asset files, but the extension keeps its dot and also
            // serves as the file type. Example: "logo-final" with ".png" gives "logofinal.png" and
            // file type ".png".
            var sourceFileInfo = new SyneRex.ContentApi.Models.SourceFile
            {
                JobId = jobId,
                Filename = Regex.Replace(fileName, @"[^a-zA-Z0-9\s]", string.Empty) + fileExtension,
                Filetype = fileExtension,
                FileId = null
            };

            logger.LogInfo(string.Format("Support source asset info: {0}", sourceFileInfo));

            var fileSize = 0.ToString();
            var fisSource = await _instanceContentApiService.PostSourceFile(_apiSetting.AuthProvider, sourceFileInfo, fileBytes, fileSize, setting.BrivarixNetworkSharePath)
               .ConfigureAwait(false);

            if (fisSource == null || string.IsNullOrEmpty(fisSource.FileId))
            {
                logger.LogError("UploadSupportAssetFile:: Error: Could not upload support asset file for JobId: " + jobId + ", file name: " + sourceFileInfo.Filename);
                return null;
            }

            // Only the file ID and the languages are carried into the support-asset model.
            return new SyneRex.ContentApi.Models.CreateSupportAsset
            {         
                SourceNativeLanguageCode = sourceLanguage,
                TargetNativeLanguageCodes = targetLanguages.ToList(),
                FmsFileId = fisSource.FileId
            };
        }
        #endregion

        #region WrapAssets
        /// <summary>
        /// Builds one XML document describing the whole project: each page and commerce node
        /// appears once, blocks are nested under the nodes that include them, and remaining blocks
        /// sit at the top level. The document is serialized once per input asset with that asset's
        /// target language filled in, giving one wrapped file per input entry.
        /// </summary>
        private static List<SendProjectAssetModel> WrapAssets(SendProjectModel model, IEnumerable<SendProjectAssetModel> assetDTOs)
        {
            var dxpContext = ServiceLocator.Current.GetInstance<IDxpApplicationContextService>();

            // The current environment is embedded as a field that is not translated.
            var veltatiaEnvironment = dxpContext.GetCurrentEnvironment();
            var translationProject = new Garveno.Translate.Xml.TranslationProject
            {
                NameElement = model.ProjectName,
                Information = new Garveno.Translate.Xml.Information
                {
                    SourceLanguage = model.SourceLanguage,
                    SEOTranslation = model.SEOTranslation
                },
                Environment = new UrlSegmentProperty
                {
                    Data = veltatiaEnvironment.ToString(),
                    Translate = false
                }
            };

            // sideNodeKeys removes duplicate DTOs of the same item. blockJournal holds the blocks
            // not yet nested anywhere, keyed by ID.
            var sideNodeKeys = new HashSet<string>();
            var pageAssetDtos = new List<Page>();
            var commerceNodeAssetDtos = new List<Garveno.Translate.Xml.CommerceNode>();
            var blockAssets = new List<Block>();
            var blockJournal = new Dictionary<string, Block>();

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();
            foreach (var asset in assetDTOs)
            {
                // Commerce node keys get a leading 'c' so they never collide with page or block
                // IDs. Example: commerce node 42 gives "c42", page 42 gives "42".
                var key = asset.Asset is Garveno.Translate.Xml.CommerceNode ? 'c' + asset.Asset.Id.ToString() : asset.Asset.Id.ToString();
                if (sideNodeKeys.Add(key))
                {
                    if (asset.Asset is Page)
                    {
                        var page = (Page)asset.Asset;
                        // Each page gets the name of its content type and follows the project's
                        // page-name translation setting.
                        var content = contentRepository.Get<IContent>(new PageReference(asset.Asset.Id));
                        var contentType = contentTypeRepository.Load(content.ContentTypeID);
                        page.PageTypeName = contentType.Name;
                        page.Translate = model.IsTranslatePageName;
                        pageAssetDtos.Add(page);
                    }
                    else if (asset.Asset is Garveno.Translate.Xml.CommerceNode)
                    {
                        commerceNodeAssetDtos.Add((Garveno.Translate.Xml.CommerceNode)asset.Asset);
                    }
                    else
                    {
                        var blockAsset = asset.Asset as Block;
                        if (blockAsset != null)
                        {
                            blockAssets.Add(blockAsset);
                            blockJournal.Add(blockAsset.Id.ToString(), blockAsset);
                        }
                    }
                }
            }

            // Pages and commerce nodes claim their blocks first. Each claimed block leaves the
            // journal, so it appears under only one node.
            foreach (var pageAsset in pageAssetDtos)
            {
                InjectBlockNodes(pageAsset, blockJournal);
            }
            foreach (var commerceNodeAsset in commerceNodeAssetDtos)
            {
                InjectBlockNodes(commerceNodeAsset, blockJournal);
            }

            // Blocks claimed by a page or commerce node are dropped from the top-level list.
            for (int i = blockAssets.Count - 1; i >= 0; i--)
            {
                if (!blockJournal.ContainsKey(blockAssets[i].Id.ToString()))
                {
                    blockAssets.Remove(blockAssets[i]);
                }
            }

            // The remaining top-level blocks then claim any blocks still in the journal.
            foreach (var blockAsset in blockAssets)
            {
                InjectBlockNodes(blockAsset, blockJournal);
            }

            // Blocks claimed in that pass are dropped from the top level unless they carry nested
            // blocks of their own.
            for (int i = blockAssets.Count - 1; i >= 0; i--)
            {
                if (!blockJournal.ContainsKey(blockAssets[i].Id.ToString()) && !blockAssets[i].IncludedBlocks.Any())
                {
                    blockAssets.Remove(blockAssets[i]);
                }
            }
            translationProject.PageAssets = pageAssetDtos.ToArray();
            translationProject.CommerceNodeAssets = commerceNodeAssetDtos.ToArray();
            translationProject.BlockAssets = blockAssets.ToArray();

            var wrappedAssets = new List<SendProjectAssetModel>();
            // The same project object is serialized for every DTO; only Information.TargetLanguage
            // changes between iterations.
            foreach (var assetDto in assetDTOs)
            {
                translationProject.Information.TargetLanguage = assetDto.TargetLanguage;
                var stringWriter = new FenbeRio.Workspace.Helpers.Utf8StringWriter();
                _wrappedAssetSerializer = _wrappedAssetSerializer ?? new XmlSerializer(typeof(Garveno.Translate.Xml.TranslationProject), new[] {
                    typeof(Garveno.Translate.Xml.Information),
                    typeof(Garveno.Translate.Xml.TargetLanguages),
                    typeof(Garveno.Translate.Xml.GenericString[]),
                    typeof (Page),
                    typeof(Garveno.Translate.Xml.CommerceNode),
                    typeof(Block),
                    typeof(Block[]),
                    typeof(Link),
                    typeof(Link[]),
                    typeof(XmlCDataSection)
                });
                // An empty prefix/namespace pair keeps the serializer from writing the default xsi
                // and xsd namespace declarations.
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                _wrappedAssetSerializer.Serialize(stringWriter, translationProject, namespaces);
                string projectXML = stringWriter.ToString();

                // UTF8Encoding(false) writes no byte order mark.
                var content = new UTF8Encoding(false).GetBytes(projectXML);

                // Each wrapped asset carries the full project XML, an ID from
                // ConnectorHelper.CreateId and a single target language.
                var wrappedAsset = new SendProjectAssetModel()
                {
                    CmsJobId = model.EPiServerTranslationProjectID,
                    CmsAssetId = assetDto.CmsAssetId,
                    Name = model.ProjectName,
                    FileBytes = content,
                    TargetNativeAssetID = ConnectorHelper.CreateId(),
                    TargetLanguages = new[] { assetDto.TargetLanguage },
                };

                wrappedAssets.Add(wrappedAsset);
            }
            return wrappedAssets;
        }

        /// <summary>
        /// Moves every block listed in targetNode.IncludedBlockIds that is still in availableBlocks
        /// into targetNode.IncludedBlocks, recursing into each moved block. Moved IDs are removed
        /// from the dictionary and from the ID list; IDs that are not found stay in the list.
        /// </summary>
        private static void InjectBlockNodes(Garveno.Translate.Xml.IAssetDtoType targetNode, Dictionary<string, Block> availableBlocks)
        {
            // A node without included IDs is left untouched, including its IncludedBlocks.
            if (targetNode.IncludedBlockIds == null || targetNode.IncludedBlockIds.Length == 0)
            {
                return;
            }

            var includedBlocks = new List<Block>();
            for (int i = 0; i < targetNode.IncludedBlockIds.Length; i++)
            {
                // Example: IDs ["7", "9"] with only block 7 available give IncludedBlocks [block
                // 7] and IncludedBlockIds ["9"]. Block 7's own IDs are processed before the loop
                // moves on to 9.
                if (availableBlocks.ContainsKey(targetNode.IncludedBlockIds[i]))
                {
                    var block = availableBlocks[targetNode.IncludedBlockIds[i]];
                    includedBlocks.Add(block);
                    availableBlocks.Remove(targetNode.IncludedBlockIds[i]);
                    targetNode.IncludedBlockIds[i] = string.Empty;
                    if (block.IncludedBlockIds != null && block.IncludedBlockIds.Length > 0)
                    {
                        InjectBlockNodes(block, availableBlocks);
                    }
                }
            }

            targetNode.IncludedBlocks = includedBlocks.ToArray();
            targetNode.IncludedBlockIds = targetNode.IncludedBlockIds.Where(x => !string.IsNullOrEmpty(x)).ToArray();
        }
        #endregion
        #endregion

        #region do statistics
        /// <summary>
        /// Recomputes statistics for every project under the first workspace, except projects whose
        /// statistics were already run and that are Complete or Cancelled.
        /// </summary>
        public static async Task StartStatistics()
        {
            var contentRepository =
                ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace =
                contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            foreach (var project in contentRepository.GetChildren<TranslationProject>(workspace.ContentLink))
            {
                if (project.IsRunStatictis && (project.Status == TranslationProjectStatus.Complete || project.Status == TranslationProjectStatus.Cancelled))
                {
                    continue;
                }

                GetStatisticsProject(project, contentRepository, workspace);
            }

            await Task.Yield();
        }

        /// <summary>
        /// Recounts the asset children, the distinct target languages and the import, publish and
        /// same-status flags on a writable clone. CanImport and CanPublish are true only when
        /// ProjectHelper allows them for all assets and no language is already queued. The clone is
        /// saved only when these were recomputed or IsRunStatictis was set for the first time.
        /// </summary>
        public static void GetStatisticsProject(TranslationProject project, IContentRepository contentRepository, Workspace workspace)
        {
            var haveChange = false;
            var writable = project.CreateWritableClone() as TranslationProject;
            if (writable != null)
            {
                writable.HasSameStatusAtLanguageLevel = true;

                if (writable.Assets != null)
                {
                    var childAssets = contentRepository.GetChildren<TranslationProjectAsset>(writable.ContentLink);
                    writable.AssetCount = childAssets.Count();

                    writable.Languages = childAssets.Select(c => c.TargetLanguage).Distinct().Count();
                    writable.CanImport = ProjectHelper.CanImportAll(writable, childAssets) && !(writable.GetImportLanguages(workspace.LanguageMappingXML).Count > 0);
                    writable.CanPublish = ProjectHelper.CanPublishAll(writable, childAssets) && !(writable.GetPublishLanguages(workspace.LanguageMappingXML).Count > 0);

                    writable.HasSameStatusAtLanguageLevel = ProjectHelper.HasSameStatusAtLanguageLevel(writable, childAssets);
                    haveChange = true;

                }
                if (!writable.IsRunStatictis)
                {
                    writable.IsRunStatictis = true;
                    haveChange = true;
                }
                if (haveChange)
                    contentRepository.Save(writable, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }
        }
        /// <summary>
        /// Builds a per-language status model from the project's asset children grouped by target
        /// language. It decides delivery availability and whether that language can be imported or
        /// published while not already queued.
        /// </summary>
        public static void GetStatisticsProjectAsset(TranslationProject translationProject, IContentRepository contentRepository, Workspace workspace)
        {
            if (translationProject?.Assets != null)
            {
                foreach (var asset in
                    contentRepository.GetChildren<TranslationProjectAsset>(
                        translationProject.ContentLink)
                                     .GroupBy(c => c.TargetLanguage)
                                     .ToDictionary(c => c.Key, c => c.AsEnumerable()))
                {

                    var projectStatusModel = new ProjectTranslationLanguageModel
                    {
                        Assets = ProjectLanguage.Assets,
                        SourceLanguages = translationProject.SourceLanguage,
                        TargetLanguages = asset.Value.FirstOrDefault().TargetLanguage,
                        ProjectId = translationProject.ContentLink.ID.ToString()
                    };
                    projectStatusModel.DeliveryAvailable = ProjectHelper.HasDeliveryAvailable(asset.Value);
                    projectStatusModel.CanImport = (ProjectHelper.CanImport(translationProject, asset.Value)
                        && !(translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(projectStatusModel.TargetLanguages)));
                    projectStatusModel.CanPublish = (ProjectHelper.CanPublish(translationProject, asset.Value)
                        && !(translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(projectStatusModel.TargetLanguages)));

                }
            }
        }
        #endregion

        /// <summary>
        /// Stores the shared API setting that the send, archive and status methods read.
        /// </summary>
        public static void SetApiSetting(SyneRex.ContentApi.Models.ApiSetting apiSetting)
        {
            _apiSetting = apiSetting;
        }

        /// <summary>
        /// Archive and unarchive each replace the shared service instance before calling the API.
        /// </summary>
        public static async Task ArchiveProject(string jobId)
        {
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting, _garvenoLogService);
            await _instanceContentApiService.PutJobArchive(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
        }

        public static async Task UnArchiveProject(string jobId)
        {
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting, _garvenoLogService);
            await _instanceContentApiService.PutJobUnArchive(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the API call returns nothing.
        /// </summary>
        public static async Task<List<SyneRex.ContentApi.Models.StatusUpdate>> GetProjectStatues()
        {
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting);
            var result = await _instanceContentApiService.GetJobsStatusUpdates(_apiSetting.AuthProvider).ConfigureAwait(false);
            return result?.Embedded.StatusUpdates;                     
        }

        /// <summary>
        /// The service instance is created without the log service, as in GetProjectStatues.
        /// </summary>
        public static async Task<SyneRex.ContentApi.Models.TranslationJob> GetTransactionJob(string jobId) {
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting);
            return await _instanceContentApiService.GetTransactionJob(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
        }

        /// <summary>
        /// Approves every request of a job. With no requests, it logs at info level and returns.
        /// </summary>
        private static async Task ApproveTranslate(string jobId, GarnoNex.IMyLogger logger) {
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(_apiSetting, _garvenoLogService);
        
            var result = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
            if (result?.Embedded?.Requests == null || result.Embedded?.Requests.Count == 0)
            {
                string logMsg = "ApproveTranslate:: Error: Could not get requests of jobId" + jobId;
                logger.LogInfo(logMsg);
                return;
            }

            var requests = result.Embedded.Requests;

            var list = new List<string>();
            if (requests != null)
            {
                list.AddRange(from request in requests
                              select request.RequestId);
            }
            var trackingJob = new SyneRex.ContentApi.Models.ArrayOfRequestIds
            {
                RequestIds = list
            };

            await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider, jobId, trackingJob).ConfigureAwait(false);           
        }

        /// <summary>
        /// True when the assessor reports the content as published.
        /// </summary>
        private static bool IsContentPublished(IContent content)
        {
            var PublishedStateAssessor = ServiceLocator.Current.GetInstance<IPublishedStateAssessor>();
            return PublishedStateAssessor.IsPublished(content, PagePublishedStatus.Published);
        }

        /// <summary>
        /// Requests an access token using client credentials built from the setting's OAuth URL and
        /// client ID and secret. The service built for this call replaces the shared instance.
        /// </summary>
        private static async Task<string> GetAccessToken(SyneRex.ContentApi.Models.ApiSetting setting)
        {
            var apiSetting = new SyneRex.ContentApi.Models.ApiSetting
            {
                RestUrl = setting.OAuthRestUrl,
                Client_Id = setting.Client_Id,
                Client_Secret = setting.Client_Secret,
                Grant_Type = "client_credentials"
            };
            _instanceContentApiService = new SyneRex.ContentApi.Services.ContentApiService(apiSetting, _garvenoLogService);
  
                var accessToken = await _instanceContentApiService.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);

                return accessToken.AccessToken;
                
      
        }

    }   
}
