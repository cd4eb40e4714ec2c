/*
 * Moves CMS content through a remote translation service in three stages, plus a statistics
 * refresh. Sending builds asset files from a translation project, creates a remote job, uploads
 * the files and submits the job. Importing reads each finished asset's downloaded XML into a draft
 * in the target language branch. Publishing publishes those drafts and can approve and complete
 * the remote job. Each public Start* method finds the first Workspace under the root page and runs
 * the matching Do* routine per TranslationProject child. The static `_apiSetting` and
 * `_instanceContentApiService` fields are shared by every remote call and overwritten by many
 * methods, so they hold whatever the last caller set.
 */
using Castle.Core.Internal;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Garveno.Translate.Extensions;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Services;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.EPiServer.Workspace.Helpers;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using FenbeRio.Workspace.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Block = Garveno.Translate.Xml.Block;
using CommerceNode = Garveno.Translate.Xml.CommerceNode;
using GenericString = Garveno.Translate.Xml.GenericString;
using IAssetDtoType = Garveno.Translate.Xml.IAssetDtoType;
using Information = Garveno.Translate.Xml.Information;
using Link = Garveno.Translate.Xml.Link;
using Page = Garveno.Translate.Xml.Page;
using PagePropertiesProperty = Garveno.Translate.Xml.PagePropertiesProperty;
using TargetLanguages = Garveno.Translate.Xml.TargetLanguages;
using XmlTranslationProject = Garveno.Translate.Xml.TranslationProject;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Garveno.Translate.Helpers
{
    /// <summary>
    /// Static so that the helpers `HasMethod`, `RemoveLangFromDoPublishField` and `ForEachAsync`
    /// can be extension methods. Its only state is the static fields below, which every caller
    /// shares.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Reassigned on every iteration of the loop in WrapAssets, so it only ever holds the
        /// serializer built for the last file.
        /// </summary>
        private static XmlSerializer _wrappedAssetSerializer;
        /// <summary>
        /// Caches one serializer per root XML type (Page, CommerceNode or Block) picked by
        /// GetAssetXmlType. The framework does not cache serializers built with the extra-types
        /// constructor, so reusing them avoids building a new one on every import.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _assetSerializers = new ConcurrentDictionary<Type, XmlSerializer>();
        private static readonly ISourceXmlParser sourceXmlParser;
        /// <summary>
        /// Day-first date with a 12-hour clock and AM/PM designator, formatted with the current
        /// culture. It prefixes every line written to asset and project logs.
        /// </summary>
        private const string FormatDate = "dd/MM/yyyy hh:mm tt";
        /// <summary>
        /// Settings for the remote API. They are set by SetApiSetting, DoProjectSend and several
        /// approve and complete paths, and read by every remote call, including
        /// AllowSendToTranslation and the upload helpers.
        /// </summary>
        private static ApiSetting _apiSetting;
        /// <summary>
        /// Service instance rebuilt from `_apiSetting` by most remote operations.
        /// SendJobToContentApi creates it once and the upload and request helpers it calls reuse
        /// that same instance.
        /// </summary>
        private static IContentApiService _instanceContentApiService;
        /// <summary>
        /// Sent as the ServiceType of every job created in SendJobToContentApi.
        /// </summary>
        private const string ContentApiServiceType = "Translate File";
        /// <summary>
        /// Used both as the extension in uploaded asset file names and as their Filetype.
        /// </summary>
        private const string TranslationFileExtension = "xml";
        private static readonly ILogger _logger;
        /// <summary>
        /// Imports every eligible project of the first Workspace found directly under the root
        /// page. It does nothing when no workspace exists.
        /// </summary>
        public static void StartImport()
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            DoImports(contentRepository, workspace);
        }
        /// <summary>
        /// Runs the import for one given project, using the same workspace lookup as StartImport.
        /// </summary>
        public static void StartImportItem(TranslationProject project)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            DoImportItem(contentRepository, workspace, project);
        }
        /// <summary>
        /// Publishes every project that has publish languages pending, in sequence, awaiting each
        /// one.
        /// </summary>
        public static async Task StartPublish()
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            await DoPublish(contentRepository, workspace);
        }
        /// <summary>
        /// Publishes one given project against the first workspace under the root page.
        /// </summary>
        public static async Task StartPublishItem(TranslationProject project)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            await DoPublishItem(contentRepository, workspace, project);
        }
        /// <summary>
        /// Sends every project whose status is SendToTranslation. Each project refreshes
        /// `_apiSetting` before its send starts.
        /// </summary>
        public static async Task StartProjectSend()
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            await DoProjectSend(contentRepository, workspace).ConfigureAwait(false);
            await Task.Yield();
        }
        /// <summary>
        /// Sends one project and reports failure by setting Error and ErrorMessage on
        /// `resultmodel`, leaving it untouched on success. DoProjectSend refreshes `_apiSetting`
        /// before each send, but this method does not, so the shared settings must already be set,
        /// for example through SetApiSetting.
        /// </summary>
        public static async Task StartProjectSendItem(TranslationProject project, ResultModel resultmodel)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }

            // An empty or null string means the send succeeded. Any other value is the message
            // already stored on the project.
            string errorMessage = await DoProjectSendItem(contentRepository, workspace, project);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = errorMessage;
            }
            await Task.Yield();
        }
        // Import logic
        private static void DoImports(IContentRepository contentRepository, Workspace workspace)
        {
            // Projects whose import-language list is empty are skipped entirely, so DoImportItem
            // only sees projects with at least one language requested.
            var workSpaceRoot = workspace.ContentLink;
            //Dont import project that not has import languages
            var projectItems = contentRepository.GetChildren<TranslationProject>(workSpaceRoot).Where(p => p.GetImportLanguages(workspace.LanguageMappingXML).Count > 0);
            foreach (TranslationProject item in projectItems)
            {
                DoImportItem(contentRepository, workspace, item);
            }
        }
        /// <summary>
        /// Imports the translated XML of one project's assets. It works on a writable clone of the
        /// project, imports each qualifying asset through ImportContent and approves imported
        /// requests remotely. It then rewrites the project's pending import languages and status
        /// and refreshes statistics. `retry` only appears in the error log text.
        /// </summary>
        private static void DoImportItem(IContentRepository contentRepository, Workspace workspace, TranslationProject projectItem, int retry = 0)
        {
            var project = projectItem.CreateWritableClone() as TranslationProject;
            if (project == null)
            {
                return;
            }
            // Snapshot of the requested languages taken before the loop. It is compared afterwards
            // with the project as re-read from the repository, to work out which languages remain
            // pending.
            var importLanguages = project.GetImportLanguages(workspace.LanguageMappingXML);

            // Collects every asset loaded in the loop, eligible or not, so the status check after
            // the loop covers the whole project.
            List<TranslationProjectAsset> projectAssets = new List<TranslationProjectAsset>();
            if (project.Assets == null)
            {
                return;
            }

            try
            {
                var SourceLanguage = new LanguageSelector(project.SourceLanguage);

                // Only child asset references with a nonzero ID are kept. Each asset is then
                // loaded fresh and cloned inside the loop, so the saves below act on the current
                // stored version.
                var result = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink).Where(x => x.ContentLink != null && x.ContentLink.ID != 0).Select(x => x.ContentLink).ToList();

                TranslationProjectAsset asset;
                var isImportCount = 0;

                // Grows over the whole loop and is sent in full on every approval call. With three
                // imported assets the approvals carry one, then two, then three request IDs.
                var listRequestIds = new List<string>();
                foreach (var assetLink in result)
                {
                    asset = contentRepository.Get<TranslationProjectAsset>(assetLink).CreateWritableClone() as TranslationProjectAsset;
                    projectAssets.Add(asset);

                    // An asset is imported only when its target language is requested, translation
                    // is at 100 percent, XML has been downloaded and it has not been imported yet.
                    // Assets already carrying an ImportedDate are left alone.
                    if (importLanguages.Contains(asset.TargetLanguage)
                    && asset.PercentageComplete >= 100
                    && asset.DownloadedXML != null
                    && asset.ImportedDate == null)
                    {
                        var targetLanguageSelector = new LanguageSelector(asset.EPiServerTargetLanguage);

                        try
                        {
                            // The item must exist in the project's source language. If it does
                            // not, the asset is skipped without any log or status change.
                            if (contentRepository.TryGet(asset.ItemRef, SourceLanguage, out IContent masterLanguageContent))
                            {
                                var sourceContent = masterLanguageContent.GetContentDataLastVersion<ContentData>(project.SourceLanguage);
                                isImportCount++;
                                // Logs the running count of imported assets, not an asset
                                // identifier.
                                MicrosoftLogger.LogInfoLion(_logger, isImportCount.ToString());

                                // ImportContent catches its own import errors and records the
                                // outcome in AssetStatus. That is why success is read from the
                                // status instead of from an exception.
                                ImportContent(contentRepository, workspace, asset, sourceContent, SourceLanguage, targetLanguageSelector, project);
                                if (asset.AssetStatus == AssetEnum.Imported)
                                {
                                    listRequestIds.Add(asset.RequestId);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reached when ImportContent throws before its own try block, for
                            // example when the writable clone of the destination fails. The
                            // failure is logged at the top of the asset's log, with ImportedDate
                            // cleared.
                            _logger.LogError(ex, $"Error importing asset ({asset.ItemRef.ID}):");
                            asset.ImportedDate = null;
                            asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: Error importing asset {asset.ItemRef.ID}: {ex.StackTrace}\n{asset.Log}";
                            contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                        }

                        // This call waits for completion. Its own try/catch logs failures, so an
                        // approval error never stops the import loop.
                        DeliveryApproval(workspace, project.JobId, listRequestIds).GetAwaiter().GetResult();
                    }
                }

            }
            catch (Exception exception)
            {
                // Any failure while listing or loading assets ends the loop. The project's
                // languages, status and statistics are still saved below.
                MicrosoftLogger.LogErrorLion(_logger, exception, $"{DateTime.UtcNow.ToString(FormatDate)}:Retry time:{retry}. Error importing assets");
            }
            // Re-reads the stored project by ID and compares its current import languages with the
            // snapshot taken at the start. A nonempty result stays pending in DoImportLanguage; an
            // empty one clears both import flags.
            var missingLanguages = ProjectHelper.LanguageNotRun(contentRepository.Get<TranslationProject>(new ContentReference(project.ContentLink.ID)).GetImportLanguages(workspace.LanguageMappingXML), importLanguages).ToList();

            if (missingLanguages.Any())
            {
                project.DoImportLanguage = string.Join(",", missingLanguages);
            }
            else
            {
                project.DoImport = null;
                project.DoImportLanguage = string.Empty;
            }
            // All() is true on an empty list, so a project with no loadable assets is also marked
            // Imported.
            if (projectAssets.All(c => c.AssetStatus == AssetEnum.Imported || c.ImportedDate !=null))
            {
                project.Status = (int)ProjectStatus.Imported;
            }
            // The project clone is saved before GetStatisticsProject, which clones and saves it
            // again with counts refreshed.
            contentRepository.Save(project, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            GetStatisticsProject(project, contentRepository, workspace);
        }
        /// <summary>
        /// Approves the listed remote requests of a job. It reloads the API settings from the
        /// workspace and replaces the shared service first. Every exception is logged and
        /// swallowed, so the caller's import loop always continues, and an empty list is still
        /// sent.
        /// </summary>
        private static async Task DeliveryApproval(Workspace workspace,string jobId, List<string> approveRequests)
        {
            try
            {
                _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                _instanceContentApiService = new ContentApiService(_apiSetting);
                var listApprove = new ArrayOfRequestIds
                {
                    RequestIds = approveRequests
                };
                await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider, jobId, listApprove).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                MicrosoftLogger.LogErrorLion(_logger, $"{DateTime.UtcNow.ToString(FormatDate)}: Error:: Delivery approval for jobId {jobId} due to {exception}");
            }
        }


        /// <summary>
        /// Saves with Save rather than Publish, so imported translations stay as a draft in the
        /// current version until the publish stage.
        /// </summary>
        private static void SaveAfterImport(IContentRepository contentRepository, IContent content)
        {
            MicrosoftLogger.LogInfoLion(_logger, $"Start save asset ({content.Name})");
            contentRepository.Save(content, SaveAction.Save | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Imports one asset into the target language branch. An existing branch is reused only
        /// when it has a published version; otherwise a new language branch is created. The
        /// source's culture-specific values are copied in first, then the translated XML is
        /// applied, then the draft is saved and made the primary draft. `retry` allows exactly one
        /// repeat after a database deadlock.
        /// </summary>
        private static void ImportContent(IContentRepository contentRepository, Workspace workspace, TranslationProjectAsset asset, ContentData sourceContent, LanguageSelector sourceLanguage, LanguageSelector targetLanguage, TranslationProject project, bool retry = false)
        {
            ContentData destinationContent = contentRepository.Get<ContentData>(asset.ItemRef, targetLanguage);
            ContentData destinationContentData = null;

            // With no content in the target language, a new branch is started from the item.
            if (destinationContent == null)
            {
                destinationContentData = contentRepository.CreateLanguageBranch<ContentData>(asset.ItemRef, targetLanguage);
            }
            else
            {
                // A branch that exists but has never been published is replaced by a freshly
                // created branch instead of being edited.
                if (IsCreateNew(destinationContent as IContent, targetLanguage))
                {
                    destinationContentData = contentRepository.CreateLanguageBranch<ContentData>(asset.ItemRef, targetLanguage);
                }
                else
                {
                    destinationContentData = destinationContent;
                }
            }

            // Editing needs a writable clone. This throw happens outside the try below, so
            // DoImportItem's catch handles it.
            var writeable = destinationContentData.CreateWritableClone() as ContentData;
            if (writeable == null)
            {
                throw new Exception("Failed to create a writable  clone of " + sourceContent.GetIdentity());
            }

            // Merge mode is stored as the numeric value of the Merge option written as text, so
            // the comparison is against that string.
            bool isMerge = project.ImportOption == $"{(int)TranslateOptions.DoImport.Merge}";

            try
            {

                // The status check sits inside the try, so a rejected asset falls into the general
                // catch below. That catch logs the error and sets the status to ReadyForImport,
                // which lets a later run pass this check.
                if (asset.AssetStatus != AssetEnum.ReadyForImport)
                {
                    throw new CannotImportIfNotReadyException();
                }
                // Order matters. The source values are copied first and the translated XML then
                // overwrites them, so translated properties win and untranslated culture-specific
                // ones keep their source values.
                CreateLanguageBranchAndCopy(isMerge, workspace, sourceContent, destinationContentData, writeable);
                DeserializeContent(asset, writeable, sourceLanguage, targetLanguage, project);
                SaveAfterImport(contentRepository, writeable as IContent);

                // Runs after the draft save so that the newest target-language version is the one
                // just saved.
                SavePrimaryDraft(writeable as IContent, targetLanguage);

                asset.ImportedDate = DateTime.UtcNow;
                asset.AssetStatus = AssetEnum.Imported;
                asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: {Common.ImportedSuccess}\n{Common.SeparateChars}\n{asset.Log}";
                contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 1205)
            {
                asset.ImportedDate = null;
                asset.AssetStatus = AssetEnum.ReadyForImport;
                asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: Error import asset {asset.ContentLink.ID}: {ex} but the connector retried to import it \n{Common.SeparateChars}\n{asset.Log}";
                contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                if (!retry)
                {
                    ImportContent(contentRepository, workspace, asset, sourceContent, sourceLanguage, targetLanguage, project, true);
                }
            }
            catch (Exception ex)
            {
                asset.ImportedDate = null;
                asset.AssetStatus = AssetEnum.ReadyForImport;
                MicrosoftLogger.LogErrorLion(_logger, ex, $"Failed to import translated content for content id: {asset.ItemRef.ID}");
                asset.Log = $"\n{DateTime.UtcNow.ToString(FormatDate)}: Failed to import translated content for content id {asset.ItemRef.ID}: {ex.StackTrace}\n{asset.Log}";
                contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
        }
        /// <summary>
        /// Returns true when no version of the item in the target language has Published status,
        /// meaning a new language branch should be created. A single published version in the past
        /// is enough to return false.
        /// </summary>
        private static bool IsCreateNew(IContent content, LanguageSelector targetLanguage)
        {
            var versionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();

            var allPublishedVersionContents = versionRepository.List(content.ContentLink)
                                                        .Where(c => c.LanguageBranch == targetLanguage.LanguageBranch &&
                                                            c.Status == VersionStatus.Published).ToList();

            if (allPublishedVersionContents.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Save draft as primary.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="targetLanguage"></param>
        private static void SavePrimaryDraft(IContent content, LanguageSelector targetLanguage)
        {
            // Picks the most recently saved target-language version and, only if it is CheckedOut,
            // makes it the common draft. An older or published version is left as it is.
            var versionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            var languageVersions = versionRepository.List(content.ContentLink).Where(c => c.LanguageBranch == targetLanguage.LanguageBranch);
            if (languageVersions != null)
            {
                var recentVersion = languageVersions.OrderByDescending(c => c.Saved).First();
                var versionId = recentVersion.ContentLink;
                if (recentVersion.Status == VersionStatus.CheckedOut)
                {
                    versionRepository.SetCommonDraft(versionId);
                }
            }
        }

        /// <summary>
        /// Copies property values from the source-language content into the writable target. It
        /// considers only properties declared on the concrete type beyond ContentData's own
        /// members, and recurses into block properties. A value is written only when the source has
        /// property data of the same name and the property is writable, language-specific, marked
        /// CultureSpecific, not Ignore and not restricted for the workspace.
        /// </summary>
        private static void CreateLanguageBranchAndCopy(bool isMerge, Workspace workspace, ContentData sourceContent, ContentData destinationContentData, ContentData writeable, string blockName = "", ContentData baseContent = null)
        {
            var contentType = destinationContentData.GetType();

            try
            {
                // A failure to copy the name is logged but does not stop the property copy.
                if (writeable is IContent)
                {
                    ((IContent)writeable).Name = ((IContent)sourceContent).Name;
                }
            }
            catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger, $"Failed to set name when creating copy of content.\n{ex}");
            }

            // The source's property data, matched by name to the CLR properties below. A CLR
            // property without matching data is never written.
            var writeablePropertiesAddedForTranslation = sourceContent.Property.Where(x => x.IsPropertyData).ToList();

            // Excludes any property whose name also exists on ContentData, so only model
            // properties are copied.
            var properties = contentType.GetProperties().Where(x => !typeof(ContentData).GetProperties().Select(y => y.Name).Contains(x.Name));

            // The base type's full name, which the workspace restriction check receives as the
            // type name.
            var typeName = sourceContent.GetType().BaseType?.FullName;

            foreach (var property in properties)
            {
                var customAttribute = Attribute.GetCustomAttributes(property);
                bool? isLanguageSpecific = null;

                var dataAddForTranslatePiece = writeablePropertiesAddedForTranslation.FirstOrDefault(c => c.Name == property.Name);
                // Block properties are never assigned as a whole. When the source has data for
                // them, the copy recurses into the block's own properties; otherwise they are
                // skipped. Either way the loop moves on.
                if (typeof(BlockData).IsAssignableFrom(property.PropertyType) ||
                    property.PropertyType.IsSubclassOf(typeof(BlockData)))
                {
                    var sourceContentData = sourceContent[property.Name] as ContentData;
                    var blockTypeName = dataAddForTranslatePiece?.PropertyValueType?.FullName;
                    var destinationContentPropertyData = destinationContentData[property.Name] as ContentData;

                    // A block missing on either side is logged and skipped instead of failing the
                    // whole import.
                    if (sourceContentData == null || destinationContentPropertyData == null)
                    {
                        MicrosoftLogger.LogInfoLion(_logger, "Failed to get block data as property when creating copy of source language branch");
                        continue;
                    }

                    if (dataAddForTranslatePiece != null)
                    {
                        var childData = writeable[property.Name] as ContentData;
                        CreateLanguageBranchAndCopy(isMerge, workspace, sourceContentData, destinationContentPropertyData, childData, blockTypeName, baseContent);
                    }
                    continue;
                }

                if (dataAddForTranslatePiece != null)
                {
                    isLanguageSpecific = dataAddForTranslatePiece.IsLanguageSpecific;
                }


                // Contains relies on Attribute.Equals, which compares field values, so only a
                // CultureSpecific attribute equal to the default-constructed one counts as
                // present.
                if (!isLanguageSpecific.HasValue && customAttribute.Contains(new CultureSpecificAttribute()))
                {
                    isLanguageSpecific = true;
                }

                // The CultureSpecific attribute is required here even when the source's property
                // data already says the property is language-specific.
                if (property.CanWrite && isLanguageSpecific.HasValue && isLanguageSpecific.Value 
                    && customAttribute.Contains(new CultureSpecificAttribute()) && !customAttribute.Contains(new IgnoreAttribute())
                    && !ConnectorHelper.IsRestrictionProperty(workspace, baseContent, dataAddForTranslatePiece, typeName, true))
                {
                    // In merge mode a ContentArea keeps the destination's items and appends source
                    // items whose content ID is missing. Destination IDs [10, 12] and source IDs
                    // [10, 11, 12, 13] give [10, 12, 11, 13].
                    if (isMerge && sourceContent[property.Name] != null && sourceContent[property.Name].GetType() == typeof(ContentArea))
                    {
                        var destinationContentArea = writeable[property.Name] as ContentArea;
                        // With no destination area to merge into, the source area is copied over
                        // whole.
                        if (destinationContentArea == null)
                        {
                            if (dataAddForTranslatePiece != null)
                            {
                                writeable[property.Name] = sourceContent[property.Name];
                            }
                            continue;
                        }
                        var sourceContentArea = sourceContent[property.Name] as ContentArea;
                        if (sourceContentArea != null)
                        {
                            var listIdOfDestinationContentArea = destinationContentArea.Items.Select(c => c.ContentLink.ID).ToList();
                            foreach (var item in sourceContentArea.Items)
                            {
                                if (!listIdOfDestinationContentArea.Contains(item.ContentLink.ID))
                                {
                                    destinationContentArea.Items.Add(new ContentAreaItem
                                    {
                                        ContentLink = item.ContentLink
                                    });
                                }
                            }

                            if (dataAddForTranslatePiece != null)
                            {
                                writeable[property.Name] = destinationContentArea;
                            }
                        }
                    }
                    else
                    {
                        // Outside the merge case the source value simply overwrites the target
                        // value.
                        if (dataAddForTranslatePiece != null)
                        {
                            writeable[property.Name] = sourceContent[property.Name];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the root XML type from whichever of the tags "&lt;Page", "&lt;CommerceNode" or
        /// "&lt;Block" appears first in the downloaded XML. A tag that is absent counts as the
        /// string's length. This is a plain substring search, so any tag starting with those
        /// letters counts. With "&lt;Block" at index 40 and "&lt;Page" at index 90, Block is
        /// chosen.
        /// </summary>
        private static Type GetAssetXmlType(TranslationProjectAsset asset)
        {
            var typeCompare = new Dictionary<Type, int>();

            var positionOfPage = asset.DownloadedXML.IndexOf("<Page");
            positionOfPage = positionOfPage == -1 ? asset.DownloadedXML.Length : positionOfPage;

            typeCompare.Add(typeof(Page), positionOfPage);

            var positionOfCommerceNode = asset.DownloadedXML.IndexOf("<CommerceNode");
            positionOfCommerceNode = positionOfCommerceNode == -1 ? asset.DownloadedXML.Length : positionOfCommerceNode;
            typeCompare.Add(typeof(CommerceNode), positionOfCommerceNode);

            var positionOfBlock = asset.DownloadedXML.IndexOf("<Block");
            positionOfBlock = positionOfBlock == -1 ? asset.DownloadedXML.Length : positionOfBlock;
            typeCompare.Add(typeof(Block), positionOfBlock);

            // Keeps the entry with the smallest position. The comparison is strict, so on equal
            // positions the later entry wins.
            var type = typeCompare.Aggregate((left, right) => left.Value < right.Value ? left : right).Key;

            return type;
        }

        private static void DeserializeContent(TranslationProjectAsset asset, ContentData contentData,
            LanguageSelector sourceLanguage, LanguageSelector targetLanguage, TranslationProject project)
        {
            // The serializer for the chosen root type is built once, with the nested string, block
            // and link types it needs, and then reused from the cache.
            var xmlSerializer = _assetSerializers.GetOrAdd(GetAssetXmlType(asset), assetType => new XmlSerializer(assetType,
                new[] {
                typeof(GenericString[]),
                typeof(Block),
                typeof(Block[]),
                typeof(Link),
                typeof(Link[])
                    }));

            var downloadedXml = asset.DownloadedXML;

            // Removes a leading byte-order mark character, which would otherwise stop the
            // XmlReader from parsing the root element.
            if (downloadedXml[0] == '\uFEFF')
            {
                downloadedXml = downloadedXml.Substring(1);
            }
            using (var stream = new System.IO.StringReader(downloadedXml))
            {
                using (var xmlReader = System.Xml.XmlReader.Create(stream))
                {
                    var assetWithContent = (IAssetDtoType)xmlSerializer.Deserialize(xmlReader);
                    // The content name changes only when the XML carries a nonempty name and the
                    // target is IContent.
                    if (!string.IsNullOrEmpty(assetWithContent.Name) && contentData is IContent)
                    {
                        ((IContent)contentData).Name = assetWithContent.Name;
                    }

                    // Each property is written on its own. A failure is appended to the end of the
                    // asset log and the loop continues, so a partial translation still reaches the
                    // draft that ImportContent saves next, together with these log lines.
                    if (assetWithContent.Properties.Property != null)
                    {
                        foreach (var property in assetWithContent.Properties.Property)
                        {
                            try
                            {
                                if (contentData != null)
                                contentData.SetPropertyValue(property.Id, property.Data, sourceLanguage, targetLanguage);
                            }
                            catch (EPiServerException ex)
                            {
                                MicrosoftLogger.LogErrorLion(_logger, ex, $"Error when writing received data to content: {asset.ContentLink.ID}");
                                asset.Log = $"{asset.Log}{ex.StackTrace}\nFailed to update property: {property.Id} on item: {assetWithContent.Id}";
                            }
                            catch (Exception ex)
                            {
                                MicrosoftLogger.LogErrorLion(_logger, ex);
                                asset.Log = $"{asset.Log}{ex.StackTrace}\nFailed to update property: {property.Id} on item: {assetWithContent.Id}";
                            }
                        }
                    }
                }
            }
        }

        // TranslationBackgroundWorkJob handle logic
        private static async Task DoPublish(IContentRepository contentRepository, Workspace workspace)
        {
            // Only projects with at least one publish language are processed. They run one after
            // another, each awaited before the next starts.
            var workSpaceRoot = workspace.ContentLink;
            var projectItems = contentRepository.GetChildren<TranslationProject>(workSpaceRoot).Where(p => p.GetPublishLanguages(workspace.LanguageMappingXML).Count > 0);
            foreach (TranslationProject item in projectItems)
            {
                await DoPublishItem(contentRepository, workspace, item);
            }
        }
        /// <summary>
        /// Looks up a public method by name on the runtime type. Reflection's GetMethod throws
        /// AmbiguousMatchException when the name is overloaded, and a null object throws before the
        /// lookup.
        /// </summary>
        public static bool HasMethod(this object objectToCheck, string methodName)
        {
            var type = objectToCheck.GetType();
            return type.GetMethod(methodName) != null;
        }
        /// <summary>
        /// Removes one language from a project's DoPublishLanguage and saves a writable clone,
        /// leaving the passed object unchanged. The guard is a substring check, but removal needs
        /// an exact comma-separated entry. "en,de,fr" minus "de" gives "en,fr", while "en-GB,de"
        /// minus "en" passes the guard and is saved back unchanged.
        /// </summary>
        private static void RemoveLangFromDoPublishField(this TranslationProject job, string lang)
        {
            if (!job.DoPublishLanguage.Contains(lang))
            {
                return;
            }
            var project = job.CreateWritableClone() as TranslationProject;
            var doPublishLanguages = new List<string>(job.DoPublishLanguage.Split(','));
            doPublishLanguages.Remove(lang);
            project.DoPublishLanguage = string.Join(',', doPublishLanguages);
            ServiceLocator.Current.GetInstance<IContentRepository>().Save(project, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }
        /// <summary>
        /// Publishes the imported drafts of one project's assets in the requested languages. It
        /// then rewrites the pending publish languages. When the workspace asks for completed jobs,
        /// it also approves all remote requests and completes the job once every asset is
        /// published. `retry` is never read.
        /// </summary>
        public static async Task DoPublishItem(IContentRepository contentRepository, Workspace workspace, TranslationProject projectItem, int retry = 0)
        {
            var project = projectItem.CreateWritableClone() as TranslationProject;
            if (project == null)
            {
                return;
            }
            var publishLanguages = project.GetPublishLanguages(workspace.LanguageMappingXML);

            var projectAssets = new List<TranslationProjectAsset>();
            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();

            // Holds the ID of the last asset reached, so the outer error log can say where
            // processing stopped.
            var projectAssetId = 0; // get asset id to check in log something wrong.
            try
            {
                if (project.Assets == null)
                {
                    return;
                }

                var result = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink).Where(x => x.ContentLink != null && x.ContentLink.ID != 0).Select(x => x.ContentLink).ToList();

                foreach (var assetLink in result)
                {
                    var asset = contentRepository.Get<TranslationProjectAsset>(assetLink).CreateWritableClone() as TranslationProjectAsset;
                    if (asset == null)
                    {
                        continue;
                    }

                    projectAssetId = asset.ContentLink.ID;
                    projectAssets.Add(asset);
                    // An asset whose language is not requested, whose translation is incomplete or
                    // that was never imported is not published, and its language is removed from
                    // the stored pending list.
                    if (!publishLanguages.Contains(asset.TargetLanguage) || asset.PercentageComplete < 100 || asset.ImportedDate == null)
                    {
                        RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        continue;
                    }

                    // PublishAll lets an asset publish even when its source-language content is
                    // not published. The option is compared as the enum's numeric value written as
                    // text.
                    var hasFullPublishOption = string.Equals(projectItem.Publishable, $"{(int)TranslateOptions.Publish.PublishAll}");

                    // Uses the most recently saved source-language version of the item. With no
                    // such version, First() throws and the outer catch ends the loop.
                    var contentId = contentVersionRepository.List(asset.ItemRef).OrderByDescending(y => y.Saved).Where(x => x.LanguageBranch == project.SourceLanguage)
                        .First().ContentLink;
                    var content = contentRepository.Get<IContent>(contentId);

                    // Without PublishAll, an unpublished source blocks publishing. A
                    // never-published asset gets a log entry and keeps its language pending; an
                    // already-published asset just drops its language.
                    if (!hasFullPublishOption && !IsContentPublished(content))
                    {
                        if (asset.PublishedDate == null)
                        {
                            var logMessage = DateTime.UtcNow.ToString(FormatDate) + ": Could not publish asset: " + asset.ContentLink.ID + " - Reason: the asset at source language is not published, please check!";
                            asset.Log = string.IsNullOrEmpty(asset.Log) ? logMessage : $"{logMessage}\n{Common.SeparateChars}\n{asset.Log}";
                            contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                        }
                        else
                        {
                            RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        }
                        continue;
                    }

                    // Assets already published only drop their language from the pending list.
                    if (asset.PublishedDate != null)
                    {
                        RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        continue;
                    }

                    try
                    {
                        // PublishAsset logs and saves its own failures. This catch also removes
                        // the language from the pending list and logs the exception at the top of
                        // the asset log.
                        PublishAsset(contentRepository, asset);
                    }
                    catch (Exception exception)
                    {
                        RemoveLangFromDoPublishField(projectItem, asset.TargetLanguage);
                        MicrosoftLogger.LogErrorLion(_logger, exception, $"Could not publish asset: {asset.ContentLink.ID}");
                        asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: Error publish asset {asset.ContentLink.ID}: {exception.StackTrace} \n{asset.Log}";
                        asset.PublishedDate = null;
                        contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    }
                }

            }
            catch (Exception ex)
            {

                MicrosoftLogger.LogErrorLion(_logger, ex, "Error when publishing assets");
                // The error goes into the project log, and statistics are refreshed here as well
                // as after the final save below.
                project.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: Error when publishing assets {projectAssetId}: {ex.StackTrace} \n{project.Log}";
                GetStatisticsProject(project, contentRepository, workspace);
            }

            // Compares the stored publish languages with the snapshot from the start. A nonempty
            // result stays pending; otherwise both publish flags are cleared. This overwrites
            // whatever RemoveLangFromDoPublishField saved during the loop.
            var missingLanguages = ProjectHelper.LanguageNotRun(project.GetPublishLanguages(workspace.LanguageMappingXML), publishLanguages).ToList();

            if (missingLanguages.Any())
            {
                project.DoPublishLanguage = string.Join(",", missingLanguages);
            }
            else
            {
                project.DoPublish = null;
                project.DoPublishLanguage = string.Empty;
            }
            // Completing the remote job needs the workspace's SendCompletedJob flag and every
            // loaded asset published. All() is true on an empty list, so a project without
            // loadable assets also qualifies.
            if (workspace.SendCompletedJob && projectAssets.All(c => c.AssetStatus == AssetEnum.Published || c.PublishedDate != null))
            {
                _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                project.Status = (int)ProjectStatus.Complete;

                _instanceContentApiService = new ContentApiService(_apiSetting);

                var requests = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, project.JobId);
                // Every request of the remote job is approved, not only those published in this
                // run.
                var arrayOfRequestIds = new ArrayOfRequestIds { RequestIds = requests.Embedded.Requests.Select(x => x.RequestId).ToList() };
                var presult = await _instanceContentApiService
                   .PutApproveTranslatedAssets(_apiSetting.AuthProvider, project.JobId, arrayOfRequestIds)
                   .ConfigureAwait(false);
                // The job is completed only when the approval returned a result, and the project
                // records the returned status code.
                if (presult != null)
                {
                    var completeJob = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, project.JobId).ConfigureAwait(false);
                    if (completeJob != null)
                    {
                        project.TranslationServiceStatus = completeJob?.StatusCode;
                    }
                }
            }

            contentRepository.Save(project, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            GetStatisticsProject(project, contentRepository, workspace);
        }
        /// <summary>
        /// Runs the async body on each element strictly one after another. It collects every
        /// exception instead of stopping at the first, then throws one AggregateException holding
        /// them all. It throws nothing when every call succeeds or the sequence is empty.
        /// </summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body)
        {
            List<Exception> exceptions = null;
            foreach (T element in source)
            {
                try
                {
                    await body(element);
                }
                catch (Exception e)
                {
                    if (exceptions == null)
                        exceptions = new List<Exception>();

                    exceptions.Add(e);
                }
            }

            if (exceptions != null)
                throw new AggregateException(exceptions);
        }
        /// <summary>
        /// Same approve-then-complete sequence as the end of DoPublishItem, for a single project.
        /// It refreshes the shared API settings first and saves the project only when completion
        /// returned a result.
        /// </summary>
        public static async Task ApproveCompletedJob(IContentRepository contentRepository, TranslationProject project, Workspace workspace)
        {
            _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
            _instanceContentApiService = new ContentApiService(_apiSetting);
            var requests = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, project.JobId);
            var arrayOfRequestIds = new ArrayOfRequestIds
            {
                RequestIds = requests.Embedded.Requests.Select(x => x.RequestId).ToList()
            };
            var presult = await _instanceContentApiService
               .PutApproveTranslatedAssets(_apiSetting.AuthProvider, project.JobId, arrayOfRequestIds)
               .ConfigureAwait(false);
            if (presult != null)
            {
                var completeJob = await _instanceContentApiService.SubmitCompleteTransactionJob(_apiSetting.AuthProvider, project.JobId).ConfigureAwait(false);
                if (completeJob != null)
                {
                    project.TranslationServiceStatus = completeJob?.StatusCode;
                    contentRepository.Save(project, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }
            }
        }

        /// <summary>
        /// Publishes the common draft of the item in the asset's target language. It tries to load
        /// the draft as PageData, then BlockData, then plain ContentData, and publishes the
        /// writable clone. Every failure is caught: the asset goes back to Imported with no
        /// PublishedDate. The finally block always saves the asset, so success or failure is
        /// recorded either way. `retry` is unused.
        /// </summary>
        private static void PublishAsset(IContentRepository contentRepository, TranslationProjectAsset asset, bool retry = false)
        {
            try
            {
                var targetLanguageSelector = new LanguageSelector(asset.EPiServerTargetLanguage);

                IContent eposIocContent = null;
                var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
                var draft = contentVersionRepository.LoadCommonDraft(asset.ItemRef, targetLanguageSelector.LanguageBranch);

                if (contentRepository.TryGet(draft.ContentLink, targetLanguageSelector, out PageData pageData))
                {
                    eposIocContent = pageData.CreateWritableClone() as PageData;
                }
                if (contentRepository.TryGet(draft.ContentLink, targetLanguageSelector, out BlockData blockData))
                {
                    eposIocContent = blockData.CreateWritableClone() as IContent;
                }
                // The general ContentData lookup runs only when neither the page nor the block
                // lookup produced content.
                if (eposIocContent == null && contentRepository.TryGet(draft.ContentLink, targetLanguageSelector, out ContentData contentData))
                {
                    eposIocContent = contentData.CreateWritableClone() as IContent;
                }
                if (eposIocContent == null)
                {
                    asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: Can't find item:{asset.ItemRef.ID} to publish \n{Common.SeparateChars}\n{asset.Log}";
                    contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    // This throw is caught by the catch below, which logs again and resets the
                    // status before the finally block saves the asset a second time.
                    throw new Exception("Can't find item: " + asset.ItemRef.ID + " to publish");
                }
                // SaveAction.Publish together with ForceCurrentVersion publishes the loaded draft
                // version itself instead of creating a new one.
                contentRepository.Save(eposIocContent, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                asset.PublishedDate = DateTime.UtcNow;
                asset.AssetStatus = AssetEnum.Published;
                asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: {Common.PublishedSuccess}\n{Common.SeparateChars}\n{asset.Log}";
            }
            catch (Exception ex)
            {
                asset.PublishedDate = null;
                asset.AssetStatus = AssetEnum.Imported;
                asset.Log = $"{DateTime.UtcNow.ToString(FormatDate)}: Error publish asset {asset.ContentLink.ID}: {ex.StackTrace}\n{asset.Log}";
                MicrosoftLogger.LogErrorLion(_logger, ex, $"Could not publish asset: {asset.ContentLink.ID}");
            }
            finally
            {
                contentRepository.Save(asset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
        }
        private static void PublishSourceAsset(IContentRepository contentRepository, TranslationProjectAsset asset, string sourceLanguage)
        {
            var targetLanguageSelector = new LanguageSelector(sourceLanguage);

            IContent eposIocContent = null;
            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            var draft = contentVersionRepository.LoadCommonDraft(asset.ItemRef, targetLanguageSelector.LanguageBranch);

            if (contentRepository.TryGet(draft.ContentLink, targetLanguageSelector, out PageData pageData))
            {
                eposIocContent = pageData.CreateWritableClone() as PageData;
            }
            if (contentRepository.TryGet(draft.ContentLink, targetLanguageSelector, out BlockData blockData))
            {
                eposIocContent = blockData.CreateWritableClone() as IContent;
            }
            if (eposIocContent == null && contentRepository.TryGet(draft.ContentLink, targetLanguageSelector, out ContentData contentData))
            {
                eposIocContent = contentData.CreateWritableClone() as IContent;
            }
            if (eposIocContent == null)
            {
                string logMessageAppend = $"{DateTime.UtcNow.ToString(FormatDate)}Can't find item: {asset.ItemRef.ID} to publish";
                asset.Log = $"{logMessageAppend} \n{Common.SeparateChars}\n{asset.Log}";

                contentRepository.Save(asset, SaveAction.Save | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                throw new Exception("Can't find item: " + asset.ItemRef.ID + " to publish");
            }
            contentRepository.Save(eposIocContent, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.Publish);
        }


        // SendProject handle logic
        private static async Task DoProjectSend(IContentRepository contentRepository, Workspace workspace)
        {
            // Only projects whose status is SendToTranslation are sent.
            IEnumerable<TranslationProject> projectItems = contentRepository.GetChildren<TranslationProject>(workspace.ContentLink).Where(p => p.Status == (int)ProjectStatus.SendToTranslation);

            foreach (TranslationProject item in projectItems)
            {
                // Settings are reloaded from the workspace before each project, because
                // SendJobToContentApi and AllowSendToTranslation read the shared `_apiSetting`.
                _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                await DoProjectSendItem(contentRepository, workspace, item).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Sends one project. It clears and rebuilds its assets, fills a SendProjectModel and
        /// passes it to SendJobToContentApi, then stores the job identifiers and status on the
        /// project. It returns an empty string on success, or the error message that was also
        /// written to the project. A failed clone returns the initial "Translation project is null"
        /// message.
        /// </summary>
        private static async Task<string> DoProjectSendItem(IContentRepository contentRepository, Workspace workspace, TranslationProject translationProjectItem)
        {
            var errorReturnMessage = "Translation project is null";
            var buildHelper = new BuildHelper();
            var translationProject = translationProjectItem.CreateWritableClone() as TranslationProject;
            if (translationProject == null) return errorReturnMessage;

            try
            {
                errorReturnMessage = string.Empty;
                //Clear data before sending
                contentRepository.DeleteChildren(translationProject.ContentLink, true, AccessLevel.NoAccess);
                IsCancelled(contentRepository, translationProject);

                translationProject.Error = false;
                translationProject.ErrorMessage = string.Empty;
                contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                var model = new SendProjectModel();
                var pageDataParser = new PageDataParser(contentRepository, buildHelper, workspace.LanguageMappingXML);
                // The third argument asks for one asset per item when grouped handling is off.
                List<SendProjectAssetModel> assets = pageDataParser.GetAssetsFromProject(workspace, translationProject, !workspace.UseGroupedAssetHandling);
                // With nothing translatable the project is not sent. It goes back to
                // NotYetActivated unless someone cancelled it meanwhile, and the error is saved
                // and returned.
                if (assets.Count == 0)
                {
                    errorReturnMessage = "None of the content included in project contained any properties that can be translated by the connector.\nThe project has not been sent.";
                    // IsCancelled reads the stored project, so a cancel made while the send is
                    // running is not overwritten.
                    if (!IsCancelled(contentRepository, translationProject))
                    {
                        translationProject.Status = (int)ProjectStatus.NotYetActivated;
                    }

                    translationProject.ErrorMessage = errorReturnMessage;
                    translationProject.Error = true;

                    contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    return errorReturnMessage;
                }

                model.EPiServerTranslationProjectID = translationProject.ContentLink.ID.ToString();
                model.SourceLanguage = LanguageMapping.Get(translationProject.SourceLanguage, workspace.LanguageMappingXML);
                // TargetLanguages is a comma-separated string. Each entry is mapped through the
                // workspace's language mapping, in the same way as the source language.
                model.TargetLanguages = translationProject.TargetLanguages.Split(',').Select(x => LanguageMapping.Get(x, workspace.LanguageMappingXML)).ToArray();
                // Local server time, unlike the UTC times used in the logs.
                model.JobStartDate = DateTime.Now;
                model.JobDueDate = translationProject.EndDate;
                model.JobName = translationProject.Name;
                model.ProjectName = translationProject.Name;
                model.SEOTranslation = translationProject.SEOTranslation ? "Yes" : "No";
                model.JobCreator = translationProject.JobCreator;
                // An empty PO reference and an empty client are sent as "N/A", while an empty
                // special instruction is sent as an empty string.
                model.PoReference = !string.IsNullOrWhiteSpace(translationProject.PoReference) ? translationProject.PoReference : "N/A";
                model.SpecialInstruction = !string.IsNullOrWhiteSpace(translationProject.SpecialInstruction) ? translationProject.SpecialInstruction : "";
                model.JobClient = !string.IsNullOrWhiteSpace(translationProject.JobClient) ? translationProject.JobClient : "N/A";
                model.AnalysisCodes = translationProject.AnalysisCode;
                model.ProviderId = translationProject.ProviderId;
                model.IsTranslatePageName = translationProject.IsTranslatePageName;
                model.IsTranslateUrl = translationProject.IsTranslateUrl;
                // Without grouping, each asset file is its own task. With grouping, WrapAssets
                // returns one file per asset entry, each holding the whole project XML, and the
                // task count is set to the number of target languages.
                if (!workspace.UseGroupedAssetHandling)
                {
                    model.Assets.AddRange(assets);
                    model.AssetTaskCount = model.Assets.Count;
                }
                else
                {
                    List<SendProjectAssetModel> file = WrapAssets(model, assets);
                    model.Assets.AddRange(file);
                    model.AssetTaskCount = model.TargetLanguages.Length;
                }

                // An empty result means the stored project still exists and is not cancelled.
                if (string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject).ConfigureAwait(false)))
                {
                    var job = await SendJobToContentApi(contentRepository, translationProject, model, workspace, model.TargetLanguages).ConfigureAwait(false);
                    if (job != null)
                    {
                        // Stores the provider reference, job ID and tracking ID returned by the
                        // submit, and derives the completion percentage from the job's status
                        // code.
                        translationProject.GarnoNexID = job.ProviderReference;
                        translationProject.JobId = job.JobId;
                        translationProject.GlobalTrackingId = job.GlobalTrackingId;
                        if (!IsCancelled(contentRepository, translationProject))
                        {
                            translationProject.Status = (int)ProjectStatus.InTranslation;
                        }
                        translationProject.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(job.StatusCode.ToEnum<JobStatusCodeEnum>());
                        translationProject.TranslationServiceStatus = job.StatusCode;
                    }
                    else
                    {
                        // A null job means SendJobToContentApi has already put its reason into the
                        // project's ErrorMessage.
                        errorReturnMessage = translationProject.ErrorMessage;
                    }

                    contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }

                GetStatisticsProject(translationProject, contentRepository, workspace);
            }
            catch (Exception exception)
            {
                // Any failure clears the sending flags and saves the error. Unless the project was
                // cancelled, it also sets the project back to NotYetActivated and returns every
                // child asset to Draft.
                MicrosoftLogger.LogErrorLion(_logger, exception, $"Error sending project: {translationProject.ContentLink.ID}");

                translationProject.IsSending = false;
                translationProject.SendDate = null;
                translationProject.Error = true;
                translationProject.ErrorMessage = exception.Message;
                errorReturnMessage = exception.Message;

                contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                // Read after the earlier deletion, so this list only holds assets created during
                // this send.
                var childProjects = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).ToList();
                if (!IsCancelled(contentRepository, translationProject))
                {
                    translationProject.Status = (int)ProjectStatus.NotYetActivated;
                    contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                    if (childProjects.Any())
                    {
                        foreach (var item in childProjects)
                        {
                            ConnectorHelper.UpdateAssetStatus(translationProject, item.AssetID, AssetEnum.Draft, false);
                        }

                        return errorReturnMessage;
                    }
                }
            }
            return errorReturnMessage;
        }
        /// <summary>
        /// Creates the remote job for a project and fills it. It ensures the workspace fingerprint,
        /// builds the job metadata, creates the job and stores its ID. It then uploads each asset
        /// file as a request, uploads and attaches support files, and submits the job. Between
        /// steps it checks whether the project was cancelled or deleted. It returns the submitted
        /// job, or null after any failure or cancellation, leaving the reason in the project's
        /// ErrorMessage. It uses `_apiSetting` as the caller last set it.
        /// </summary>
        private static async Task<TranslationJob> SendJobToContentApi(IContentRepository contentRepository, TranslationProject translationProject, SendProjectModel sendProjectModel, Workspace workspace, string[] targetLanguages)
        {
            var connector = ConnectorHelper.GetConnectorInfo();
            var returnErrorMessage = string.Empty;
            var debugMessages = string.Empty;

            try
            {
                var fingerPrintValue = workspace.FingerPrintValue;

                // The CMS name comes from the first site definition, falling back to the
                // workspace's CMSName without trailing slashes.
                var connectorCmsName = ServiceLocator.Current.GetInstance<ISiteDefinitionRepository>().List().ToList()
                    .FirstOrDefault()?.Name;

                if (string.IsNullOrEmpty(connectorCmsName))
                {
                    connectorCmsName = workspace.CMSName?.TrimEnd('/');
                }
                // The fingerprint is generated once as a new GUID and saved on the workspace, so
                // later jobs reuse it. If the clone fails it stays empty for this job.
                if (string.IsNullOrEmpty(fingerPrintValue))
                {
                    var workspacew = workspace.CreateWritableClone() as Workspace;
                    if (workspacew != null)
                    {
                        fingerPrintValue = Guid.NewGuid().ToString();
                        workspacew.FingerPrintValue = fingerPrintValue;
                        contentRepository.Save(workspacew, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    }
                }

                var extendedMetadata = new ExtendedMetadata
                {
                    {"Client", sendProjectModel.JobClient},
                    {"Creator", translationProject.JobCreator},
                    {"SpecialInstruction", sendProjectModel.SpecialInstruction},
                    {"POReference", sendProjectModel.PoReference}

                };
                GetAnalysisCodeValue(workspace, sendProjectModel.AnalysisCodes, extendedMetadata);

                // The connector name combines the workspace fingerprint, a fixed label and the CMS
                // name, and the connector version comes from the connector info.
                var newJob = new CreateJob
                {
                    JobName = sendProjectModel.JobName,
                    Description = sendProjectModel.JobDescription,
                    PoReference = sendProjectModel.PoReference,
                    DueDate = sendProjectModel.JobDueDate,
                    CustomData = "",
                    ShouldQuote = translationProject.IsQuote,
                    ProviderId = sendProjectModel.ProviderId,
                    ConnectorName = fingerPrintValue + " Garveno " + connectorCmsName + " Connector",
                    ConnectorVersion = connector.ConnectorVersion,
                    ServiceType = ContentApiServiceType,
                    ExtendedMetadata = extendedMetadata
                };
                // This instance is then shared by the upload, request and submit calls of this
                // send.
                _instanceContentApiService = new ContentApiService(_apiSetting);
                var jobResult = await _instanceContentApiService.PostTransactionJob(_apiSetting.AuthProvider, newJob).ConfigureAwait(false);
                // Without a job ID nothing else can be sent, so the error is put on the project
                // and the caller saves it.
                if (jobResult == null || string.IsNullOrEmpty(jobResult.JobId))
                {
                    returnErrorMessage = "SendJobToContentApi:: Error: Could not create translation job";
                    MicrosoftLogger.LogErrorLion(_logger, returnErrorMessage);
                    translationProject.Error = true;
                    translationProject.ErrorMessage = returnErrorMessage;
                    return null;
                }

                var jobId = jobResult.JobId;

                debugMessages = $"Project {jobId}, Sent translation job: {newJob}";
                MicrosoftLogger.LogInfoLion(_logger, $"Project {jobId}, Sent translation job: " + Newtonsoft.Json.JsonConvert.SerializeObject(newJob, Newtonsoft.Json.Formatting.Indented));

                // The job ID is saved before any upload, because AllowSendToTranslation deletes
                // the remote job only when the project carries a job ID.
                translationProject.JobId = jobId;
                translationProject.TranslationServiceStatus = jobResult.StatusCode;
                contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                if (!string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject).ConfigureAwait(false)))
                {
                    return null;
                }

                var projectAssets = sendProjectModel.Assets;

                var uploadFiles = new List<TranslationRequest>();
                _instanceContentApiService.SetAuthentications(_apiSetting.AuthProvider);
                var assets = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink);

                // Entries without file bytes are skipped, and the cancellation check runs again
                // before each upload.
                foreach (var asset in projectAssets.Where(asset => asset.FileBytes != null && asset.FileBytes.Length > 0))
                {
                    if (!string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject).ConfigureAwait(false)))
                    {
                        return null;
                    }
                    try
                    {
                        // Uploads the file and adds a translation request for it. Either step can
                        // yield null, and the asset then stays uncounted.
                        var uploadResult = await CreateAndSendRequest(jobId, asset, sendProjectModel, workspace, debugMessages).ConfigureAwait(false);
                        if (uploadResult != null)
                        {
                            // Finds the stored asset whose ID matches the model's CmsAssetId, then
                            // records the first returned request ID on it and marks it
                            // InTranslation.
                            var cmsAsset =
                                assets.ToList().FirstOrDefault(a => a.ContentLink.ID == asset.CmsAssetId)
                                    .CreateWritableClone() as TranslationProjectAsset;

                            if (cmsAsset != null)
                            {
                                cmsAsset.RequestId = uploadResult.Embedded.Requests.FirstOrDefault().RequestId;
                                cmsAsset.AssetStatus = AssetEnum.InTranslation;
                                contentRepository.Save(cmsAsset, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                            }
                        }
                        if (uploadResult != null)
                            uploadFiles.Add(uploadResult);
                    }
                    catch (Exception exception)
                    {
                        returnErrorMessage = "SendJobToContentApi:: Can not upload file or create request add file due to " + exception.Message;
                        MicrosoftLogger.LogErrorLion(_logger, returnErrorMessage);
                        translationProject.Error = true;
                        translationProject.Status = (int)ProjectStatus.NotYetActivated;
                        translationProject.ErrorMessage = returnErrorMessage;
                        return null;
                    }
                }

                // With no request created, the error and status are set on the project, but
                // support files and the submit step still run.
                if (uploadFiles.Count == 0)
                {
                    returnErrorMessage = "SendJobToContentApi:: No file is uploaded to Content API";
                    MicrosoftLogger.LogErrorLion(_logger, returnErrorMessage);
                    translationProject.Error = true;
                    translationProject.ErrorMessage = returnErrorMessage;
                    translationProject.Status = (int)ProjectStatus.NotYetActivated;
                }

                // Each support media file is read in full from blob storage, uploaded and attached
                // to the job. A failed attach is only logged. A blocking 5 millisecond delay
                // separates the files.
                if (translationProject.SupportAsset != null)
                {
                    foreach (var supportAsset in translationProject.SupportAsset)
                    {
                        if (!string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject).ConfigureAwait(false)))
                        {
                            return null;
                        }

                        var file = contentRepository.Get<MediaData>(new ContentReference(supportAsset.ID), LanguageSelector.MasterLanguage());
                        var fileBytes = ServiceLocator.Current.GetInstance<IBlobFactory>().GetBlob(file.BinaryData.ID).ReadAllBytes();
                        var supportAssetRequest = await UploadSupportAssetFile(jobId, Path.GetFileNameWithoutExtension(file.Name), Path.GetExtension(file.Name), fileBytes, translationProject.JobId, sendProjectModel.SourceLanguage, sendProjectModel.TargetLanguages, workspace, debugMessages).ConfigureAwait(false);
                        var addAssetResult = await _instanceContentApiService.AddSupportAssetToJob(_apiSetting.AuthProvider, jobId, supportAssetRequest).ConfigureAwait(false);
                        if (addAssetResult == null)
                        {
                            returnErrorMessage = "SendJobToContentApi:: Error: Could not add support asset file " + file.Name + " to the job " + jobId;
                            MicrosoftLogger.LogErrorLion(_logger, returnErrorMessage);
                        }
                        System.Threading.Tasks.Task.Delay(5).Wait();
                    }
                }

                // Submits only if the project is still present and not cancelled. The project is
                // then saved with IsSending cleared, and the submit result is returned even when
                // it is null.
                if (string.IsNullOrEmpty(await AllowSendToTranslation(contentRepository, translationProject).ConfigureAwait(false)))
                {
                    MicrosoftLogger.LogInfoLion(_logger, "Summit translation job: " + jobId);
                    var submitResult = await _instanceContentApiService.SubmitTransactionJob(_apiSetting.AuthProvider, jobId, sendProjectModel.ProviderId).ConfigureAwait(false);
                    if (submitResult == null)
                    {
                        returnErrorMessage = "SendJobToContentApi:: Error: Could not submit transaction job to Content API";
                        MicrosoftLogger.LogErrorLion(_logger, returnErrorMessage);
                    }
                    translationProject.IsSending = false;
                    contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    return submitResult;
                }
            }
            catch (Exception exception)
            {
                // Unexpected failures put the project back to NotYetActivated, return its child
                // assets to Draft and leave the error on the project. The error is set after the
                // save here, so the caller's later save is what stores it.
                returnErrorMessage = "Error: " + exception.Message;
                MicrosoftLogger.LogErrorLion(_logger, exception);

                translationProject.IsSending = false;
                translationProject.Status = (int)ProjectStatus.NotYetActivated;
                contentRepository.Save(translationProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                var childProjects = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).ToList();

                if (childProjects.Any())
                {
                    foreach (var item in childProjects)
                    {
                        ConnectorHelper.UpdateAssetStatus(translationProject, item.AssetID, AssetEnum.Draft, false);
                    }
                }

                translationProject.Error = true;
                translationProject.ErrorMessage = returnErrorMessage;
            }
            return null;
        }
        /// <summary>
        /// Adds one numbered name and value pair for each distinct analysis code name configured on
        /// the workspace. The value comes from the first sent code with the same name, or is empty.
        /// Workspace names [Region, Team, Region] and a sent Team of "X" give AnalysisCode1_name
        /// Region with an empty value, then AnalysisCode2_name Team with value X.
        /// </summary>
        private static void GetAnalysisCodeValue(Workspace workspace, IList<AnalysisCode> sendingAnalysisCodes, ExtendedMetadata extendedMetadata)
        {
            if (workspace?.AnalysisCodes == null)
            {
                MicrosoftLogger.LogInfoLion(_logger, "Doesn't have static data for analysis code");
                return;
            }
            var indexCode = 0;
            var analysisCodes = workspace.AnalysisCodes.Select(x => x.Name).Distinct();

            foreach (var ac in analysisCodes)
            {
                indexCode++;
                var value = string.Empty;
                if (sendingAnalysisCodes != null && sendingAnalysisCodes.Count > 0)
                    foreach (var analysisCode in sendingAnalysisCodes)
                    {
                        if (ac == analysisCode.Name)
                        {
                            value = analysisCode.Value;
                            break;
                        }
                    }
                extendedMetadata.Add($"AnalysisCode{indexCode}_name", ac);
                extendedMetadata.Add($"AnalysisCode{indexCode}_value", value);
            }
        }

        /// <summary>
        /// Builds the reference from the ID alone, so the stored project's status is read, not the
        /// in-memory clone's.
        /// </summary>
        private static bool IsCancelled(IContentRepository contentRepository, TranslationProject translationProject)
        {
            var latestProject = contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            return latestProject != null && latestProject.Status == (int)ProjectStatus.Canceled;
        }

        /// <summary>
        /// Decides whether sending may continue. If the project was cancelled or deleted while it
        /// carries a job ID, the remote job is deleted through the shared service. A cancelled
        /// project also loses its child assets. It returns a message for a cancelled or deleted
        /// project and an empty string otherwise.
        /// </summary>
        public static async Task<string> AllowSendToTranslation(IContentRepository contentRepository, TranslationProject translationProject)
        {
            contentRepository.TryGet<TranslationProject>(new ContentReference(translationProject.ContentLink.ID), out var latestProject);
            if ((!string.IsNullOrEmpty(translationProject.JobId) && latestProject?.Status == (int)ProjectStatus.Canceled) || (latestProject == null && !string.IsNullOrEmpty(translationProject.JobId)))
            {
                await _instanceContentApiService.DeleteTransactionJob(_apiSetting.AuthProvider, translationProject.JobId).ConfigureAwait(false);
            }
            if (latestProject != null && latestProject.Status == (int)ProjectStatus.Canceled)
            {
                contentRepository.DeleteChildren(translationProject.ContentLink, true, AccessLevel.NoAccess);
                var returnMessage = string.Format("The  project {0} was cancelled!", translationProject.ContentLink.ID);
                MicrosoftLogger.LogErrorLion(_logger, returnMessage);
                return returnMessage;
            }
            else if (latestProject == null)
            {
                var returnMessage = string.Format("The project {0} was deleted!", translationProject.ContentLink.ID);
                MicrosoftLogger.LogErrorLion(_logger, returnMessage);
                return returnMessage;
            }
            return string.Empty;
        }
        /// <summary>
        /// Uploads the asset file first, because the request needs the file ID returned by the
        /// upload.
        /// </summary>
        private static async Task<TranslationRequest> CreateAndSendRequest(string jobId, SendProjectAssetModel asset, SendProjectModel sendProjectModel, Workspace setting, string debugMessages)
        {
            var fileResult = await UploadAssetSourceFile(jobId, asset, sendProjectModel, sendProjectModel.SourceLanguage, asset.TargetLanguages, setting, debugMessages).ConfigureAwait(true);
            var requestResult = await RequestAdd(jobId, fileResult).ConfigureAwait(true);
            return requestResult;
        }
        /// <summary>
        /// Turns an uploaded-file description into an add-request call with a word count of zero.
        /// It returns the created request, or null after logging when the service returns nothing
        /// or throws.
        /// </summary>
        private static async Task<TranslationRequest> RequestAdd(string jobId, CreateRequestFile requestFile)
        {
            var message1 = $"Request add file for JobId {jobId}";

            MicrosoftLogger.LogInfoLion(_logger, message1);
            var request = new CreateRequestFileAndKeyValue()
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
                var result = await _instanceContentApiService
                    .PostRequestAdds(_apiSetting.AuthProvider, jobId, request)
                    .ConfigureAwait(false);

                if (result != null)
                {
                    return result;
                }
                var message = $"SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: {jobId}/{request.SourceNativeId}";
                MicrosoftLogger.LogErrorLion(_logger, message);
            }
            catch (Exception e)
            {
                MicrosoftLogger.LogErrorLion(_logger, e, $"SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: {jobId}/{request.SourceNativeId}");
            }
            return null;
        }
        private static async Task<TranslationRequest> RequestAddFile(string jobId, CreateRequestFile request, IMyLogger logger)
        {
            MicrosoftLogger.LogInfoLion(_logger, "Sent request add file: " + request.RequestName);
            try
            {
                var result = await _instanceContentApiService
                    .PostRequestAddFile(_apiSetting.AuthProvider, jobId, request)
                    .ConfigureAwait(false);
                if (result != null)
                {
                    return result;
                }
                var message = $"SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: {jobId}/{request.SourceNativeId}, fileId: {request.FmsFileId}";
                MicrosoftLogger.LogErrorLion(_logger, message);
            }
            catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger, ex, $"SendJobToContentApi:: Error: Could not post request to add translation file for JobId/asset: {jobId}/{request.SourceNativeId}, fileId: {request.FmsFileId}");
            }
            return null;
        }
        /// <summary>
        /// Uploads one asset file to the remote job and returns the request description pointing at
        /// it, or null when no file ID came back. The file name keeps only ASCII letters, digits
        /// and whitespace from the asset name, then adds the first target language and the xml
        /// extension. "Home Page!" with "de-DE" becomes "Home Page_de-DE.xml", "Café" becomes
        /// "Caf_de-DE.xml", and no target language gives "Name_.xml".
        /// </summary>
        private static async Task<CreateRequestFile> UploadAssetSourceFile(string jobId, SendProjectAssetModel asset, SendProjectModel sendProjectModel, string sourceLanguage, string[] targetLanguages, Workspace setting, string debugMessages)
        {
            var firstTargetLanguage = targetLanguages.Length > 0 ? targetLanguages[0] : string.Empty;
            var sourceFileInfo = new SourceFile
            {
                JobId = jobId,

                Filename = $"{Regex.Replace(asset.Name, "[^a-zA-Z0-9\\s]", string.Empty)}_{firstTargetLanguage}.{TranslationFileExtension}",
                Filetype = TranslationFileExtension,
                FileId = null
            };

            MicrosoftLogger.LogInfoLion(_logger, $"Asset info: {sourceFileInfo}");

            var filePathOnBrivarixServer = 0.ToString();
            var postSourceFile = await _instanceContentApiService.PostSourceFile(_apiSetting.AuthProvider, sourceFileInfo, asset.FileBytes, filePathOnBrivarixServer, setting.BrivarixNetworkSharePath).ConfigureAwait(false);

            if (postSourceFile == null || string.IsNullOrEmpty(postSourceFile.FileId))
            {
                MicrosoftLogger.LogErrorLion(_logger, $"SendJobToContentApi:: Error: Could not upload translation file for JobId/asset: {jobId}/{asset.TargetNativeAssetID}, file name: {sourceFileInfo.Filename}");
                return null;
            }

            // The request links the job, the source language, all target languages and a single
            // target native ID to the uploaded file ID.
            return new CreateRequestFile
            {
                RequestName = asset.Name,
                SourceNativeId = asset.CmsJobId,
                SourceNativeLanguageCode = sourceLanguage,
                TargetNativeLanguageCodes = targetLanguages.ToList(),
                TargetNativeIds = new List<string> { asset.TargetNativeAssetID },
                FmsFileId = postSourceFile.FileId
            };
        }
        /// <summary>
        /// Uploads a support file and returns the description used to attach it, or null when no
        /// file ID came back. The name is cleaned like asset names. Path.GetExtension includes the
        /// dot, so "price list (v2).pdf" becomes "price list v2.pdf", and the Filetype sent is
        /// ".pdf".
        /// </summary>
        private static async Task<CreateSupportAsset> UploadSupportAssetFile(string jobId, string fileName, string fileExtension, byte[] fileBytes, string sourceNativeId, string sourceLanguage, string[] targetLanguages, Workspace setting, string debugMessages)
        {
            var sourceFileInfo = new SourceFile
            {
                JobId = jobId,

                Filename = $"{Regex.Replace(fileName, "[^a-zA-Z0-9\\s]", string.Empty)}{fileExtension}",
                Filetype = fileExtension,
                FileId = null
            };
            MicrosoftLogger.LogInfoLion(_logger, $"Support source asset info: {sourceFileInfo}");

            var filePathOnBrivarixServer = 0.ToString();
            var postSourceFile = await _instanceContentApiService.PostSourceFile(_apiSetting.AuthProvider, sourceFileInfo, fileBytes, filePathOnBrivarixServer, setting.BrivarixNetworkSharePath).ConfigureAwait(false);

            if (postSourceFile == null || string.IsNullOrEmpty(postSourceFile.FileId))
            {
                MicrosoftLogger.LogErrorLion(_logger, $"UploadSupportAssetFile:: Error: Could not upload support asset file for JobId: {jobId}, file name: {sourceFileInfo.Filename}");
                return null;
            }

            return new CreateSupportAsset
            {
                SourceNativeLanguageCode = sourceLanguage,
                TargetNativeLanguageCodes = targetLanguages.ToList(),
                FmsFileId = postSourceFile.FileId
            };
        }
        /// <summary>
        /// Builds one project XML for grouped sending. Distinct pages, commerce nodes and blocks
        /// are collected, and blocks are nested into the pages or nodes that reference them. The
        /// project is then serialized once per input entry with that entry's target language. It
        /// returns one file model per input entry, each holding the whole project.
        /// </summary>
        private static List<SendProjectAssetModel> WrapAssets(SendProjectModel model, IEnumerable<SendProjectAssetModel> assetDTOs)
        {
            var projectXml = new XmlTranslationProject
            {
                NameElement = model.ProjectName,
                Information = new Information
                {
                    SourceLanguage = model.SourceLanguage,
                    SEOTranslation = model.SEOTranslation
                },
            };

            HashSet<string> ids = new HashSet<string>();
            List<Page> pages = new List<Page>();
            List<CommerceNode> commerceNode = new List<CommerceNode>();
            List<Block> blocks = new List<Block>();
            Dictionary<string, Block> availableBlocks = new Dictionary<string, Block>();

            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            IContentTypeRepository contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();

            foreach (var assetDTO in assetDTOs)
            {
                // Commerce node keys get a "c" prefix, so a page and a node with the same numeric
                // ID are both kept. A repeated key is ignored, and the first entry wins.
                string key = assetDTO.Asset is CommerceNode ? "c" + assetDTO.Asset.Id : assetDTO.Asset.Id.ToString();
                if (ids.Add(key))
                {
                    if (assetDTO.Asset is Page)
                    {
                        var page = (Page)assetDTO.Asset;
                        // Loads each page to record its content type name, and the page name is
                        // marked for translation according to the project option.
                        var content = contentRepository.Get<IContent>(new PageReference(assetDTO.Asset.Id));
                        var contentType = contentTypeRepository.Load(content.ContentTypeID);
                        page.PageTypeName = contentType.Name;
                        page.Translate = model.IsTranslatePageName;
                        pages.Add(page);
                    }
                    else if (assetDTO.Asset is CommerceNode)
                    {
                        commerceNode.Add((CommerceNode)assetDTO.Asset);
                    }
                    else if (assetDTO.Asset is Block)
                    {
                        Block block = assetDTO.Asset as Block;
                        blocks.Add(block);
                        // The block dictionary cannot receive a duplicate key here, because the ID
                        // set has already rejected repeats of the same key.
                        availableBlocks.Add(block.Id.ToString(), block);
                    }
                }
            }

            // Pages claim their blocks first, then commerce nodes. A claimed block leaves the
            // dictionary, so it is nested only once. A page that includes block 7, which includes
            // block 9, takes both.
            foreach (var page in pages)
            {
                InjectBlockNodes(page, availableBlocks);
            }

            foreach (var item in commerceNode)
            {
                InjectBlockNodes(item, availableBlocks);
            }

            // Blocks claimed by a page or node are no longer in the dictionary and are removed
            // from the top-level list. This runs backwards so that removals do not shift the items
            // still to be checked.
            for (var i = blocks.Count - 1; i >= 0; i--)
            {
                if (!availableBlocks.ContainsKey(blocks[i].Id.ToString()))
                {
                    //Remove the blocks that has been injected into pages
                    blocks.Remove(blocks[i]);
                }
            }

            foreach (var block in blocks)
            {
                InjectBlockNodes(block, availableBlocks);
            }

            projectXml.PageAssets = pages.ToArray();
            projectXml.CommerceNodeAssets = commerceNode.ToArray();
            projectXml.BlockAssets = blocks.ToArray();

            var returnResult = new List<SendProjectAssetModel>();
            foreach (var assetDto in assetDTOs)
            {
                // The same project object is reused, and only its target language changes before
                // each serialization.
                projectXml.Information.TargetLanguage = assetDto.TargetLanguage;
                var textWriter = new Utf8StringWriter();

                _wrappedAssetSerializer = new XmlSerializer(typeof(XmlTranslationProject), new[] {
                typeof(Information),
                typeof(TargetLanguages),
                typeof(GenericString[]),
                typeof(Page),
                typeof(CommerceNode),
                typeof(Block),
                typeof(Block[]),
                typeof(Link),
                typeof(Link[]),
                typeof(System.Xml.XmlCDataSection),
                typeof(System.Xml.XmlElement)}
                );

                var namespaces = new XmlSerializerNamespaces();
                // An empty prefix and namespace stop the serializer from writing its default xsi
                // and xsd namespace declarations.
                namespaces.Add(string.Empty, string.Empty);

                _wrappedAssetSerializer.Serialize(textWriter, projectXml, namespaces);

                // UTF-8 without a byte-order mark, so the uploaded bytes start directly with the
                // XML.
                var utf8N = new System.Text.UTF8Encoding(false);
                byte[] returnBytes;
                returnBytes = utf8N.GetBytes(textWriter.ToString());

                SendProjectAssetModel result = new SendProjectAssetModel
                {
                    CmsJobId = model.EPiServerTranslationProjectID,
                    CmsAssetId = assetDto.CmsAssetId,
                    Name = model.ProjectName,
                    FileBytes = returnBytes,
                    TargetNativeAssetID = ConnectorHelper.CreateId(),
                    TargetLanguages = new[] { assetDto.TargetLanguage }
                };

                returnResult.Add(result);
            }

            return returnResult;
        }
        /// <summary>
        /// Moves the blocks a node references out of the shared dictionary and into the node's
        /// IncludedBlocks, recursing into each taken block. Blocks are removed before the
        /// recursion, so a reference cycle stops instead of looping. IDs not found in the
        /// dictionary stay in IncludedBlockIds. IDs ["3", "8"] with only block 3 available give
        /// IncludedBlocks [block 3] and IncludedBlockIds ["8"]. IncludedBlocks is replaced, not
        /// appended to.
        /// </summary>
        private static void InjectBlockNodes(IAssetDtoType targetNode, Dictionary<string, Block> availableBlocks)
        {
            if (targetNode.IncludedBlockIds == null ||
                targetNode.IncludedBlockIds.Length == 0)
            {
                return;
            }

            List<Block> returnValues = new List<Block>();

            for (int i = 0; i < targetNode.IncludedBlockIds.Length; i++)
            {
                if (availableBlocks.ContainsKey(targetNode.IncludedBlockIds[i]))
                {
                    var block = availableBlocks[targetNode.IncludedBlockIds[i]];
                    returnValues.Add(block);
                    availableBlocks.Remove(targetNode.IncludedBlockIds[i]);
                    targetNode.IncludedBlockIds[i] = string.Empty;

                    if (block.IncludedBlockIds != null &&
                        block.IncludedBlockIds.Length > 0)
                    {
                        InjectBlockNodes(block, availableBlocks);
                    }
                }
            }

            targetNode.IncludedBlocks = returnValues.ToArray();
            // Uses the Castle.Core string extension to drop the IDs that were emptied when their
            // block was taken.
            targetNode.IncludedBlockIds = targetNode.IncludedBlockIds.Where(x => !x.IsNullOrEmpty()).ToArray();
        }
        /// <summary>
        /// Refreshes statistics for every project in the first workspace that has never had them
        /// computed or is neither DoneReadyForDelivery nor Canceled. A finished or cancelled
        /// project that already has statistics is skipped.
        /// </summary>
        public static async Task StartStatistics()
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return;
            }
            IEnumerable<TranslationProject> projectItems = contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);
            foreach (TranslationProject item in projectItems)
            {
                if (!item.IsRunStatictis || (item.Status != (int)ProjectStatus.DoneReadyForDelivery && item.Status != (int)ProjectStatus.Canceled))
                {
                    GetStatisticsProject(item, contentRepository, workspace);
                }
            }
            await Task.Yield();
        }

        /// <summary>
        /// Recomputes a project's asset count, language count, import and publish availability and
        /// status consistency from its child assets, and saves a clone. Import or publish is
        /// available only when the ProjectHelper check passes and no language of that kind is
        /// pending. Nothing is saved when the project has no Assets value and statistics were
        /// already run.
        /// </summary>
        public static void GetStatisticsProject(TranslationProject project, IContentRepository contentRepository, Workspace workspace)
        {
            var dataChange = false;
            var newProject = (TranslationProject)project.CreateWritableClone();
            newProject.HasSameStatusAtLanguageLevel = true;

            if (newProject.Assets != null)
            {
                var childAssets = contentRepository.GetChildren<TranslationProjectAsset>(newProject.ContentLink);
                newProject.AssetCount = childAssets.Count();
                newProject.Languages = childAssets.Select(c => c.TargetLanguage).Distinct().Count();
                newProject.CanImport = ProjectHelper.CanImportAll(newProject, childAssets) && !newProject.GetImportLanguages(workspace.LanguageMappingXML).Any();
                newProject.CanPublish = ProjectHelper.CanPublishAll(newProject, childAssets) && !newProject.GetPublishLanguages(workspace.LanguageMappingXML).Any();
                newProject.HasSameStatusAtLanguageLevel = ProjectHelper.HasSameStatusAtLanguageLevel(newProject, childAssets);
                dataChange = true;
            }

            if (!project.IsRunStatictis)
            {
                newProject.IsRunStatictis = true;
                dataChange = true;
            }

            if (!dataChange) return;
            contentRepository.Save(newProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        public static void GetStatisticsProjectAsset(TranslationProject translationProject, IContentRepository contentRepository, Workspace workspace)
        {
            if (translationProject != null && translationProject.Assets != null)
            {
                var assetGrop = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).GroupBy(c => c.TargetLanguage)
                                .ToDictionary(c => c.Key, c => c.AsEnumerable());
                foreach (var item in assetGrop)
                {
                    var projectTranslationLanguageModel = new ProjectTranslationLanguageModel
                    {
                        Assets = ProjectLanguage.Assets,
                        SourceLanguages = translationProject.SourceLanguage,
                        TargetLanguages = item.Value.FirstOrDefault().TargetLanguage,
                        ProjectId = translationProject.ContentLink.ID.ToString(),
                        DeliveryAvailable = ProjectHelper.HasDeliveryAvailable(item.Value)
                    };

                    projectTranslationLanguageModel.CanImport = ProjectHelper.CanImport(translationProject, item.Value) && !translationProject.GetImportLanguages(workspace.LanguageMappingXML).Contains(projectTranslationLanguageModel.TargetLanguages);
                    projectTranslationLanguageModel.CanPublish = ProjectHelper.CanPublish(translationProject, item.Value) && !translationProject.GetPublishLanguages(workspace.LanguageMappingXML).Contains(projectTranslationLanguageModel.TargetLanguages);
                }
            }
        }
        // Rest store handle logic
        public static void SetApiSetting(ApiSetting apiSetting)
        {
            _apiSetting = apiSetting;
        }
        /// <summary>
        /// Each of these methods builds a fresh service from the shared settings before its one
        /// remote call.
        /// </summary>
        public static async Task ArchiveProject(string jobId)
        {
            _instanceContentApiService = new ContentApiService(_apiSetting);
            await _instanceContentApiService.PutJobArchive(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
        }
        public static async Task UnArchiveProject(string jobId)
        {
            _instanceContentApiService = new ContentApiService(_apiSetting);
            await _instanceContentApiService.PutJobUnArchive(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
        }
        public static async Task<List<StatusUpdate>> GetProjectStatues()
        {
            _instanceContentApiService = new ContentApiService(_apiSetting);
            var getJobsStatusUpdates = await _instanceContentApiService.GetJobsStatusUpdates(_apiSetting.AuthProvider).ConfigureAwait(false);
            // Returns null when the service returns no response.
            return getJobsStatusUpdates?.Embedded.StatusUpdates;
        }
        public static async Task<TranslationJob> GetTransactionJob(string jobId)
        {
            _instanceContentApiService = new ContentApiService(_apiSetting);
            return await _instanceContentApiService.GetTransactionJob(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
        }
        private static async Task ApproveTranslate(string jobId, IMyLogger logger)
        {
            _instanceContentApiService = new ContentApiService(_apiSetting);
            var requests = await _instanceContentApiService.GetRequests(_apiSetting.AuthProvider, jobId).ConfigureAwait(false);
            if (requests?.Embedded?.Requests == null || requests.Embedded?.Requests.Count == 0)
            {
                MicrosoftLogger.LogInfoLion(_logger, $"ApproveTranslate:: Error: Could not get requests of jobId{jobId}");
                return;
            }

            var request = requests.Embedded.Requests;

            var requestIds = new List<string>();
            if (request != null)
            {
                requestIds.AddRange(request.Select(request1 => request1.RequestId));
            }

            var arrayOfRequestIds = new ArrayOfRequestIds { RequestIds = requestIds };
            await _instanceContentApiService.PutApproveTranslatedAssets(_apiSetting.AuthProvider, jobId, arrayOfRequestIds).ConfigureAwait(false);
        }
        /// <summary>
        /// Delegates to the CMS published-state assessor to check the content against the Published
        /// status.
        /// </summary>
        private static bool IsContentPublished(IContent content)
        {
            return ServiceLocator.Current.GetInstance<IPublishedStateAssessor>().IsPublished(content, PagePublishedStatus.Published);
        }
        private static async Task<string> GetAccessToken(ApiSetting setting)
        {
            var temp = new ApiSetting
            {
                RestUrl = setting.OAuthRestUrl,
                Client_Id = setting.Client_Id,
                Client_Secret = setting.Client_Secret,
                Grant_Type = "client_credentials"
            };
            _instanceContentApiService = new ContentApiService(temp);
            var data = (await _instanceContentApiService.GetAccessTokenAuthor2(temp).ConfigureAwait(false)).AccessToken;
            return data;
        }
        private static string _typeName = "Garveno/Translate/TranslationBackgroundWorkJob";
        private static string _assemblyName = null;
        public static readonly string SplitChar = " - ";
    }
}
