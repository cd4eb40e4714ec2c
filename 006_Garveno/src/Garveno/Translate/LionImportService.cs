/*
 * Imports translated content for a translation job and records the outcome of each asset.
 * ImportContentsOfJobAsync handles each asset that has downloaded XML through
 * ImportContentsFromXml, which sends each XML item to ImportContent. ImportContent loads or
 * creates the target-language version, copies values through CreateLanguageBranchAndCopy and
 * CopyLionContentArea, lets the serializer service write the translated values, then saves the
 * version, makes it the common draft and files it under a project. Asset objects are changed in
 * place and saved, request ids are collected for vendor approval or rejection, and the job status
 * is recalculated from its saved child assets. OnlyCopy follows the same copy path without XML
 * after building the assets itself.
 */
using Castle.Core;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Serialization;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.Internal;
using Garveno.Translate.Extensions;
using Garveno.Translate.Xml;
using FenbeRio.Optimizely.ContentApi.Models;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    /// <summary>
    /// Holds no state of its own between calls beyond the injected services, so each public call
    /// works only on the job, assets and workspace passed in.
    /// </summary>
    public class LionImportService : ILionImportService
    {
        private readonly IContentVersionRepository _contentVersionRepository;
        private readonly IContentRepository _contentRepository;
        /// <summary>
        /// Used to round-trip property values through serialization, which converts a value to the
        /// destination property's value type.
        /// </summary>
        private readonly IObjectSerializer _objectSerializer;
        private readonly IObjectSerializerFactory _objectSerializerFactory;
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly ProjectRepository _projectRepository;
        /// <summary>
        /// Parses the downloaded XML into items and writes translated values onto target content.
        /// </summary>
        private readonly ILionSerializerService _lionSerializerService;
        /// <summary>
        /// Sends approve and reject calls for vendor requests.
        /// </summary>
        private readonly ICapiService _capiService;
        private readonly ILogger _logger;
        public LionImportService(
            IContentVersionRepository contentVersionRepository,
            IContentRepository contentRepository,
            IObjectSerializer objectSerializer,
            IObjectSerializerFactory objectSerializerFactory,
            IContentTypeRepository contentTypeRepository,
            ProjectRepository projectRepository,
            ILionSerializerService lionSerializerService,
            ICapiService capiService,
            ILogger<LionImportService> logger
            )
        {
            _contentRepository = contentRepository;
            _contentVersionRepository = contentVersionRepository;
            _objectSerializer = objectSerializer;
            _objectSerializerFactory = objectSerializerFactory;
            _contentTypeRepository = contentTypeRepository;
            _projectRepository = projectRepository;
            _lionSerializerService = lionSerializerService;
            _capiService = capiService;
            _logger = logger;
        }
        /// <summary>
        /// An empty or null lang imports assets for every language. Assets without DownloadedXML
        /// are skipped and go into neither the approve list nor the reject list. A failing asset
        /// does not stop the loop, so the remaining assets are still imported.
        /// </summary>
        public async Task ImportContentsOfJobAsync(string lang, List<TranslationProjectAsset> writeableAssets, TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken=default)
        {
            var approveRequests = new List<string>();
            var rejectRequests = new List<string>();
            var succeededTotal = 0;
            var thrownExceptionFailed = false;
            foreach (var writeableAsset in writeableAssets)
            {
                // The filter compares lang with the asset's CMS language after mapping through the
                // workspace mapping XML. So if the mapping turns the asset's CMS code into "de",
                // only a lang of "de" keeps this asset.
                if (!string.IsNullOrEmpty(lang) && LanguageMapping.Get(writeableAsset.EPiServerTargetLanguage, workspace.LanguageMappingXML) != lang) continue;
                if (writeableAsset.DownloadedXML != null)
                {
                    try
                    {
                        // Source content is read in the job's source language, and each asset's
                        // own target language comes from the asset inside ImportContentsFromXml.
                        ImportContentsFromXml(new LanguageSelector(writeableJob.SourceLanguage), writeableAsset, writeableJob, workspace);
                        writeableAsset.IsError = false;
                        writeableAsset.AssetStatus = AssetEnum.Imported;
                        writeableAsset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                        _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                        approveRequests.Add(writeableAsset.RequestId);
                        succeededTotal++;
                        _logger.LogInfoLion(writeableAsset, "Import Asset Success!!!");
                    }
                    catch (Exception e)
                    {
                        // ImportContentsFromXml throws an AggregateException holding one exception
                        // per failed item, so two failed items give a two-line message joined with
                        // '\n'.
                        var message = e.Message; 
                        if (e is AggregateException ae)
                        {
                            message = string.Join('\n',ae.InnerExceptions.Select(ie=>ie.Message).ToList());
                        }
                        thrownExceptionFailed = true;
                        rejectRequests.Add(writeableAsset.RequestId);
                        writeableAsset.ImportedDate = null;
                        // Putting the asset back to ReadyForImport with no import date lets a
                        // later run pick it up again.
                        writeableAsset.AssetStatus = AssetEnum.ReadyForImport;
                        writeableAsset.IsError = true;
                        writeableAsset.ServiceErrorMessage = message;
                        _logger.LogErrorLion(writeableAsset, e,"Import Asset Failed!!!");
                    }
                }
            }
            // Both vendor calls run on the thread pool and are not awaited, so this method goes
            // on, and may return, before they finish. With NotOnRanToCompletion and NotOnCanceled
            // the continuation runs only when the task faulted, and t.Exception is then the
            // AggregateException that gets logged.
            Task.Run(()=> RejectDeliveriesAsync(writeableJob.JobId, rejectRequests, cancellationToken)).ContinueWith((Task t) =>
            {
                _logger.LogErrorLion(writeableJob, (Exception)t.Exception, "Send Reject Requests Failed!!!");
            }, TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled);
            Task.Run(()=>ApproveDeliveriesAsync(writeableJob.JobId, approveRequests, cancellationToken)).ContinueWith((Task t) =>
            {
                _logger.LogErrorLion(writeableJob, (Exception)t.Exception, "Send Approve Requests Failed!!!");
            }, TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled);
            // This is checked only after both vendor calls are dispatched, so failed requests are
            // still rejected and successful ones approved. When it throws, the job status update
            // below does not run.
            if (thrownExceptionFailed)
            {
                throw new CannotImportJobException();
            }
            if (succeededTotal == 0)
            {
                _logger.LogInfoLion(writeableJob, "No Asset Imported!!!");
            }
            else
            {
               _logger.LogInfoLion(writeableJob, "Import Job Success!!!");
            }
            // Child assets are reloaded from the repository rather than taken from
            // writeableAssets, so assets outside this call, such as those for other languages,
            // also count toward the job status.
            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            // The job takes the lowest numeric status among its children, so one asset still at a
            // lower status holds the whole job there. Min over an empty list throws
            // InvalidOperationException, so this step expects at least one saved child asset.
            writeableJob.Status = assets.Min(s => (int)s.AssetStatus);
            // ForceCurrentVersion overwrites the current version instead of adding a new one, and
            // AccessLevel.NoAccess saves without an access check for the current user.
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }
        /// <summary>
        /// Both content areas are reset at the start, so a re-import replaces the previous record
        /// of successes and failures. Items whose source cannot be loaded in the source language,
        /// or whose source is deleted, are skipped and appear in neither area.
        /// </summary>
        private void ImportContentsFromXml(LanguageSelector sourceLanguage, TranslationProjectAsset writeableAsset, TranslationProject writeableJob, Workspace workspace)
        {
            var targetLanguage = CultureInfo.GetCultureInfo(writeableAsset.EPiServerTargetLanguage);
            var itemList = _lionSerializerService.DeserializeLionFileXml(writeableAsset.DownloadedXML);
            var exceptions = new List<Exception>();
            writeableAsset.SuccessImportedContents = new ContentArea();
            writeableAsset.FailedImportedContents = new ContentArea();
            foreach (var xmlContent in itemList)
            {
                // The XML item's Id is used directly as the content id of the source content.
                if (!_contentRepository.TryGet<IContent>(new ContentReference(xmlContent.Id), sourceLanguage, out var sourceContent)) continue;
                if (sourceContent.IsDeleted) continue;
                var sourceVersion = sourceContent.GetContentDataLastVersion<ContentData>(writeableJob.SourceLanguage);
                try
                {
                    
                    var importedRef = ImportContent(sourceVersion, targetLanguage, xmlContent, writeableAsset, writeableJob, workspace);
                    writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem() {ContentLink = importedRef});
                }
                catch (SqlException e)when(e.Number==1205) {
                    string message = "The connector retried to import it";
                    writeableAsset.ImportedDate = null;
                    writeableAsset.AssetStatus = AssetEnum.ReadyForImport;
                    writeableAsset.IsError = true;
                    writeableAsset.ServiceErrorMessage = message;
                    _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    _logger.LogErrorLion(writeableAsset, e, message);
                    ContentReference importedRef=null;
                    do
                    {
                        try
                        {
                            importedRef =ImportContent(sourceVersion, targetLanguage, xmlContent, writeableAsset, writeableJob, workspace);
                        }
                        catch (SqlException retryError) when (retryError.Number == 1205)
                        {

                        }
                        catch (Exception retryError)
                        {
                            exceptions.Add(retryError);
                            writeableAsset.FailedImportedContents.Items.Add(new ContentAreaItem() { ContentLink = sourceContent.ContentLink });
                            break;
                        }
                    }
                    while (ContentReference.IsNullOrEmpty(importedRef));
                    if (!ContentReference.IsNullOrEmpty(importedRef))
                    {
                        writeableAsset.SuccessImportedContents.Items.Add(new ContentAreaItem() {ContentLink = importedRef});
                    }
                }
                catch (Exception e)
                {
                    // Any other failure is collected and the loop moves on, so one bad item does
                    // not stop the rest of the asset's items.
                    exceptions.Add(e);
                    writeableAsset.FailedImportedContents ??= new ContentArea();
                    writeableAsset.FailedImportedContents.Items.Add(new ContentAreaItem() { ContentLink = sourceContent.ContentLink});
                }
            }
            // The asset is saved before the aggregate is thrown, so its success and failure areas
            // persist even when the import fails.
            _contentRepository.Save(writeableAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            if (exceptions.Any())
            {
                // ImportContentsOfJobAsync unwraps this aggregate to join the inner messages into
                // the asset's error text.
                throw new AggregateException(exceptions);
            }
            if (writeableAsset.SuccessImportedContents.Items.Count == 0)
            {
                _logger.LogInfoLion(writeableAsset, "No Content Imported!!!");
            }
        }
        private ContentReference ImportContent(ContentData sourceContent, CultureInfo targetLanguage, IAssetDtoType xmlContent, TranslationProjectAsset writeableAsset, TranslationProject writeableJob, Workspace workspace)
        {
            // An ImportOption of the string "1" turns on merge mode for content areas; any other
            // value, including null, replaces them.
            var mergeLionBlock = writeableJob.ImportOption == 1.ToString();
            // The first version that the version repository lists for the target language is used
            // as the base. When there is none, a new language branch is created from the source
            // content instead.
            var targetLastestVersionRef = _contentVersionRepository.List((sourceContent as IContent).ContentLink, targetLanguage.Name).FirstOrDefault();
            ContentData targetLastestWriteable;
            if (targetLastestVersionRef != null)
            {
                targetLastestWriteable = _contentRepository.Get<ContentData>(targetLastestVersionRef.ContentLink).CreateWritableClone() as ContentData;
            }
            else
            {
                targetLastestWriteable = _contentRepository.CreateLanguageBranch<ContentData>((sourceContent as IContent).ContentLink, targetLanguage).CreateWritableClone() as ContentData;
            }
            ContentData newWriteableTarget = null;
            try
            {
                
                // Any failure while copying is wrapped in CannotCreateLanguageBranchException,
                // with the original kept as the inner exception.
                newWriteableTarget = CreateLanguageBranchAndCopy(sourceContent, targetLastestWriteable, mergeLionBlock, targetLanguage, workspace);
            }
            catch (Exception e)
            {
                throw new CannotCreateLanguageBranchException(e);
            }
            // This runs after the copy, so what the serializer writes is not overwritten by the
            // copy step.
            _lionSerializerService.DeserializeAndUpdateProperties(newWriteableTarget, sourceContent, xmlContent,writeableJob.IsIgnoreErrorProperty,writeableAsset,writeableJob, workspace);
            var savedReference = _contentRepository.Save(newWriteableTarget as IContent, SaveAction.SkipValidation, AccessLevel.NoAccess);
            // Marks the saved version as the common draft that editors open next.
            _contentVersionRepository.SetCommonDraft(savedReference);
            // A ProjectId of 0 or less means the job has no project, so nothing is filed.
            if (writeableJob.ProjectId > 0) AddContentToProject(writeableJob.ProjectId, newWriteableTarget);
            return savedReference;
        }

        /// <summary>
        /// Mutates and returns the same target object that is passed in. It copies the name and
        /// four shortcut or link properties, keeps restricted properties at their target-language
        /// values, recurses into block properties, and copies culture-specific values. Other
        /// properties are left as the target version has them.
        /// </summary>
        private ContentData CreateLanguageBranchAndCopy(ContentData sourceContent, ContentData newWriteableLastestTarget, bool isMerge, CultureInfo targetLanguage, Workspace workspace)
        {
            // This is reached with null when the writable clone was not ContentData, or when a
            // nested block is missing on the target during recursion.
            if (newWriteableLastestTarget == null)
            {
                throw new Exception("Failed to create a writable  clone of " + sourceContent.GetIdentity()?.ToString());
            }
            var sourceContentType = sourceContent.GetType();
            try
            {
                // Blocks used as properties are not IContent, so only standalone content gets the
                // source name.
                if (newWriteableLastestTarget is IContent)
                {
                    (newWriteableLastestTarget as IContent).Name = (sourceContent as IContent).Name;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorLion("Failed to set name when creating copy of content.\n" + e.ToString());

            }
            var sourceContentProperties = sourceContent.Property.ToList();
            foreach (PropertyData p in sourceContentProperties)
            {
                // These four properties are matched by name and copied verbatim, whatever their
                // culture-specific settings.
                if (p.Name == "PageShortcutType" ||
                    p.Name == "PageTargetFrame" ||
                    p.Name == "PageLinkURL" ||
                    p.Name == "PageShortcutLink")
                {
                    newWriteableLastestTarget.Property[p.Name].Value = sourceContent.Property[p.Name].Value;
                }
            }
            // Only these entries are consulted when deciding whether a typed property is copied as
            // culture-specific.
            var isPropertyDatas = sourceContentProperties.Where(x => x.IsPropertyData).ToList();

            // Keeps only the typed model properties by dropping every property name that the
            // ContentData base class also declares.
            var sourceContentReflectionProperties = sourceContentType.GetProperties()
                .Where(x => !typeof(ContentData).GetProperties().Select(y => y.Name).Contains(x.Name));

            // For standalone content this loads the existing target-language content without a
            // version, so restricted properties keep their current target-language value. For a
            // nested block, the source block itself is used.
            var contentValue = sourceContent is not IContent
                ? sourceContent
                : _contentRepository.Get<ContentData>((sourceContent as IContent).ContentLink.ToReferenceWithoutVersion(), targetLanguage);
            foreach (var property in sourceContentReflectionProperties)
            {
                var destpropertyType=newWriteableLastestTarget.Property[property.Name]?.PropertyValueType;
                // Properties whose definition id is listed in the workspace's restrict list take
                // their value from contentValue and then skip the block and culture-specific
                // rules. For example, if a property's definition id is in the list, the target
                // keeps the value it already has for the target language instead of getting the
                // source value.
                if (workspace.RestrictCopyPropertyIds != null && sourceContent.Property[property.Name] != null && contentValue != null && workspace.RestrictCopyPropertyIds.Contains(sourceContent.Property[property.Name].PropertyDefinitionID))
                {
                    // The serialize and deserialize round trip converts the value to the
                    // destination property's value type and produces a new object rather than
                    // sharing the source instance.
                    var str = _objectSerializer.Serialize(contentValue.Property[property.Name].Value);
                    var result = _objectSerializer.Deserialize(str, destpropertyType);
                    newWriteableLastestTarget[property.Name] = result;
                    newWriteableLastestTarget.Property[property.Name].IsModified = true;
                    continue;
                }
                // Contains relies on Attribute.Equals, which compares field values, so a match
                // needs an attribute equal to a default-constructed one.
                var attributes = Attribute.GetCustomAttributes(property);
                var sourceProperty = isPropertyDatas.FirstOrDefault(c => c.Name == property.Name);
                // A nested block is copied by recursing with the same merge flag and workspace,
                // and the result is assigned back to the property.
                if (typeof(BlockData).IsAssignableFrom(property.PropertyType) ||
                    property.PropertyType.IsSubclassOf(typeof(BlockData)))
                {
                    var sourceBlock = sourceContent[property.Name] as ContentData;
                    var targetBlock = newWriteableLastestTarget[property.Name] as ContentData;
                    newWriteableLastestTarget[property.Name] = CreateLanguageBranchAndCopy(sourceBlock, targetBlock, isMerge, targetLanguage, workspace);
                }
                else
                {
                    // Copying happens only if all of these hold: the property is writable and
                    // backed by property data, its source value is not null, it carries
                    // CultureSpecific, it is language-specific and it does not carry Ignore.
                    if (property.CanWrite &&
                    sourceProperty != null &&
                    sourceContent[property.Name] != null && attributes.Contains(new CultureSpecificAttribute())
                    && sourceProperty.IsLanguageSpecific && !attributes.Contains(new IgnoreAttribute()))
                    {
                        var propertyValue = sourceContent.Property[property.Name];
                        // Content areas go through the media filter and the merge or replace
                        // rules. Every other value is round-tripped through the serializer.
                        if (propertyValue is PropertyContentArea)
                        {
                            newWriteableLastestTarget.Property[property.Name] = CopyLionContentArea(propertyValue as PropertyContentArea, property.Name, isMerge, newWriteableLastestTarget, workspace);
                        }
                        else
                        {
                            var serializedValue = _objectSerializer.Serialize(sourceContent.Property[property.Name].Value);
                            var deserializedValue = _objectSerializer.Deserialize(serializedValue, destpropertyType);
                            // IsModified is set so the save persists the changed value.
                            newWriteableLastestTarget.Property[property.Name].IsModified = true;
                            newWriteableLastestTarget[property.Name] = deserializedValue;
                        }
                    }
                }
            }
            return newWriteableLastestTarget;
        }
        /// <summary>
        /// Builds the target's new content area in two steps: first it filters the source items,
        /// then it merges them into the target's current area or replaces that area. The result is
        /// a clone of the source property with the new area as its value.
        /// </summary>
        private PropertyData CopyLionContentArea(PropertyContentArea sourceContentArea, string name, bool isMerge, ContentData newWriteableLastestTarget, Workspace workspace)
        {
            var sourceContentAreaValue = sourceContentArea.Value as ContentArea;
            var lastestTargetContentArea = newWriteableLastestTarget[name] as ContentArea;
            // A target with no area yet starts from an empty one, so a merge then works the same
            // as a replace.
            lastestTargetContentArea ??= new ContentArea();
            var contentAreaItems = sourceContentAreaValue.Items.Where(c =>
            {
                // Items without a content link are kept only if they are inline blocks.
                if (ContentReference.IsNullOrEmpty(c.ContentLink) && !IsInlineBlock(c)) return false;
                // Items that resolve to media are kept only when their MIME type falls in an
                // enabled group. For example, "image/png" needs IsCopyMediaFiles,
                // "application/pdf" needs IsCopyDocumentFiles, and a type in neither group is
                // dropped. Items that are not media are always kept.
                if (_contentRepository.TryGet<MediaData>(c.ContentLink, out var o))
                {
                    var isAllow = false;
                    if (workspace.IsCopyMediaFiles)
                    {
                        if (o.MimeType.StartsWith("image") || o.MimeType.StartsWith("video") ||
                            o.MimeType.StartsWith("audio"))
                        {
                            isAllow = true;
                        }
                    }
                    if (workspace.IsCopyDocumentFiles)
                    {
                        if (o.MimeType.StartsWith("application") || o.MimeType.StartsWith("text") ||
                            o.MimeType.StartsWith("font"))
                        {
                            isAllow = true;
                        }
                    }
                    return isAllow;
                }
                return true;
            }).ToList();
            // Inline blocks are always appended, while linked items are appended only if no
            // existing item has the same content ID. For example, a target area with 10 and 12
            // merged with source items 12 and 15 gives 10, 12, 15. The check compares ID only, not
            // version or provider.
            if (isMerge)
            {
                foreach (var item in contentAreaItems)
                {
                    if (IsInlineBlock(item))
                    {
                        lastestTargetContentArea.Items.Add(item);
                    }
                    else if (!lastestTargetContentArea.Items.Any(ca => !ContentReference.IsNullOrEmpty(ca.ContentLink) && !ContentReference.IsNullOrEmpty(item.ContentLink) && ca.ContentLink.ID == item.ContentLink.ID))
                    {
                        lastestTargetContentArea.Items.Add(item);
                    }
                }
            }
            else
            {
                // In replace mode the previous target items are dropped, and the area becomes
                // exactly the filtered source items.
                lastestTargetContentArea = new ContentArea();
                foreach (var item in contentAreaItems)
                {
                    lastestTargetContentArea.Items.Add(item);
                }
            }
            // Cloning the source property keeps its definition settings, and only the value is
            // swapped for the built area.
            var cloneProperty = sourceContentArea.CreateWritableClone();
            cloneProperty.IsModified = true;
            cloneProperty.Value = lastestTargetContentArea;
            return cloneProperty;
        }

        /// <summary>
        /// Inline blocks are recognised only by the "data-inlineblockname" key in their render
        /// settings.
        /// </summary>
        private static bool IsInlineBlock(ContentAreaItem cai)
        {
            if (cai.RenderSettings == null)
            {
                return false;
            }
            return cai.RenderSettings.Keys.Contains("data-inlineblockname");
        }

        /// <summary>
        /// Appends the filtered source references to the new target's list. In merge mode it then
        /// adds references from the latest target version whose ID is not already present. For
        /// example, source [3, 4] and latest target [4, 9] give [3, 4, 9].
        /// </summary>
        private List<ContentReference> CopyLionContentReferenceList(PropertyContentReferenceList sourceContentReferenceList, ContentData newWriteableTarget, string name, bool isMerge, ContentData lastestTargetVersion, Workspace workspace)
        {
            var sourceContentReferenceValue = sourceContentReferenceList.Value as IList<ContentReference>;
            var lastestTargetContentReferenceValue = lastestTargetVersion[name] as IList<ContentReference>;
            var newWriteableTargetContentReferenceValue = newWriteableTarget[name] as List<ContentReference>;
            lastestTargetContentReferenceValue ??= new List<ContentReference>();
            newWriteableTargetContentReferenceValue ??= new List<ContentReference>();

            var contentReferenceItems = sourceContentReferenceValue.Where(c =>
            {
                if (ContentReference.IsNullOrEmpty(c)) return false;
                // When IsCopyMediaFiles is on, the result depends only on the image, video and
                // audio check, and IsCopyDocumentFiles is consulted only when media copying is
                // off.
                if (_contentRepository.TryGet<MediaData>(c, out var o))
                {
                    if (workspace.IsCopyMediaFiles)
                    {
                        return o.MimeType.StartsWith("image") || o.MimeType.StartsWith("video") ||
                            o.MimeType.StartsWith("audio");
                    }
                    return workspace.IsCopyDocumentFiles &&
                        (o.MimeType.StartsWith("application") || o.MimeType.StartsWith("text") ||
                            o.MimeType.StartsWith("font"));
                }
                return true;
            }).ToList();
            foreach (var copyItem in contentReferenceItems)
            {
                newWriteableTargetContentReferenceValue.Add(copyItem);
            }

            if (isMerge)
            {
                foreach(var item in lastestTargetContentReferenceValue.Where(c=>!ContentReference.IsNullOrEmpty(c)).ToList())
                {
                    if (!newWriteableTargetContentReferenceValue.Any(w => w.ID == item.ID))
                    {
                        newWriteableTargetContentReferenceValue.Add(item);
                    }
                }
            }

            return newWriteableTargetContentReferenceValue;
        }

        private void AddContentToProject(int projectId, ContentData contentData)
        {
            var content = contentData as IContent;


            // verify if the original content was moved to a different project
            if (_projectRepository.GetItems(new[] { content.ContentLink }).Any())
            {
                // if content already exists in a project, make a clone
                // that will detach the content from the project
                // projectItems are deleted on a clone
                var contentToMove = contentData.CreateWritableClone() as IContent;
                _contentRepository.Save(contentToMove, SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                content = contentToMove;
            }

            // Links the content, or its new version, to the job's project by its content link.
            var newProjectItem = new ProjectItem(projectId, content);
            _projectRepository.SaveItems(new[] { newProjectItem });
        }
        /// <summary>
        /// Sends the approval call even when the list is empty. RejectDeliveriesAsync, in contrast,
        /// returns early when there is nothing to reject.
        /// </summary>
        private async Task ApproveDeliveriesAsync(string jobId, List<string> approveRequests, CancellationToken cancellationToken=default)
        {
            var apiPutApproveRequestModel = new ArrayOfRequestIds()
            {
                RequestIds = approveRequests
            };
            await _capiService.PutApproveRequestCapiApiAsync(jobId, apiPutApproveRequestModel,cancellationToken);
        }
        private async Task RejectDeliveriesAsync(string jobId, List<string> faildRequests, CancellationToken cancellationToken = default)
        {
            if (faildRequests.Count == 0) return;
            await _capiService.PutRejectRequestCapiApiAsync(jobId, faildRequests, cancellationToken);
        }

        /// <summary>
        /// Copies the source content into the target languages without any XML. It first rebuilds
        /// the job's content list, then creates assets for it, and then runs the same copy, save,
        /// draft and project steps as ImportContent for each asset's items.
        /// </summary>
        public async Task OnlyCopy(TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken)
        {
            // Removes duplicates by content ID and keeps the first link, so items with IDs 5, 5
            // and 7 become 5 and 7.
            var add = writeableJob.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).GroupBy(x => x.ContentLink.ID).Select(g => g.First().ContentLink).ToList();
            writeableJob.Content = new ContentArea();
            foreach (var item in add)
            {
                var contentData = _contentRepository.Get<IContent>(item);
                if (contentData.IsDeleted)
                {
                    continue;
                }
                writeableJob.Content.Items.Add(new ContentAreaItem() { ContentLink = item});
            }
            _logger.LogInfoLion(writeableJob, "Created Job in Capi Success!!!");
            var sourceLanguageSelector = new LanguageSelector(writeableJob.SourceLanguage);
            // Contents are loaded in the source language, and the job fails with
            // NotExistContentException when nothing remains after deleted items are dropped.
            var contents = writeableJob.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector)).ToList();
            if (!contents.Any())
            {
                throw new NotExistContentException();
            }
            // TargetLanguages is a comma-separated list, so "de,fr" gives two target languages.
            var targetLanguages = writeableJob.TargetLanguages.Split(",");
            // Grouped handling creates one asset per language holding every content item, and
            // otherwise one asset per content item per language. For example, 3 contents and 2
            // languages give 2 assets when grouped and 6 when not.
            if (workspace.UseGroupedAssetHandling)
            {
                foreach (var targetLanguage in targetLanguages)
                {
                    var translationProjectAsset = _contentRepository.GetDefault<TranslationProjectAsset>(writeableJob.ContentLink);
                    translationProjectAsset.TargetLanguage = LanguageMapping.Get(targetLanguage, workspace.LanguageMappingXML);
                    translationProjectAsset.EPiServerTargetLanguage = targetLanguage;
                    translationProjectAsset.Name = "copygroup_" + writeableJob.ContentLink.ID.ToString();
                    translationProjectAsset.RequestId = "No Request ID";
                    translationProjectAsset.AssetStatus = AssetEnum.InTranslation;
                    // The asset is saved first to get its reference.
                    // AddSuccessSendingContentToAsset then reloads it and fills its content list.
                    var assetRef = _contentRepository.Save(translationProjectAsset, SaveAction.Save, AccessLevel.NoAccess);
                    AddSuccessSendingContentToAsset(assetRef, contents);
                    _logger.LogInfoLion(translationProjectAsset,"Send Copy Success!!!");
                }
            }
            else
            {
                foreach (var content in contents)
                {
                    foreach (var targetLanguage in targetLanguages)
                    {
                        var translationProjectAsset = _contentRepository.GetDefault<TranslationProjectAsset>(writeableJob.ContentLink);
                        translationProjectAsset.TargetLanguage = LanguageMapping.Get(targetLanguage, workspace.LanguageMappingXML);
                        translationProjectAsset.EPiServerTargetLanguage = targetLanguage;
                        translationProjectAsset.Name = content.Name;
                        translationProjectAsset.RequestId = "No Request ID";
                        translationProjectAsset.AssetStatus = AssetEnum.InTranslation;
                        translationProjectAsset.SuccessSendContents = new ContentArea();
                        translationProjectAsset.SuccessSendContents.Items.Add(new ContentAreaItem() { ContentLink = content.ContentLink });
                        _contentRepository.Save(translationProjectAsset, SaveAction.Save, AccessLevel.NoAccess);
                        _logger.LogInfoLion(translationProjectAsset, "Send Copy Success!!!");
                    }
                }
            }
            // Every child asset is reloaded as a writable clone, including any from earlier runs
            // that still have SuccessSendContents.
            var assets = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => (x as ContentData).CreateWritableClone() as TranslationProjectAsset).ToList();
            var succeededTotal = 0;
            foreach (var asset in assets)
            {
                // Assets without a sent-content list are skipped and are not counted as imported.
                if (asset.SuccessSendContents==null) continue;
                
                var targetLanguage = CultureInfo.GetCultureInfo(asset.EPiServerTargetLanguage);
                var sourceLanguage = CultureInfo.GetCultureInfo(writeableJob.SourceLanguage);
                var p = 0;
                asset.SuccessImportedContents = new ContentArea();
                asset.FailedImportedContents = new ContentArea();
                foreach (var successSendItem in asset.SuccessSendContents.Items)
                {
                    if (!_contentRepository.TryGet<IContent>(successSendItem.ContentLink, sourceLanguage,out var sourceContent)) continue;
                    // Content whose content type is no longer available is skipped, in the same
                    // way as unloadable or deleted content.
                    if (!_contentTypeRepository.Load(sourceContent.ContentTypeID).IsAvailable) continue;
                    if (sourceContent.IsDeleted) continue;
                       var sourceVersion = sourceContent.GetContentDataLastVersion<ContentData>(writeableJob.SourceLanguage);
                        var mergeLionBlock = writeableJob.ImportOption == 1.ToString();
                        var targetLastestVersion = _contentRepository.TryGet<ContentData>((sourceVersion as IContent).ContentLink.ToReferenceWithoutVersion(), targetLanguage, out var loadedTargetVersion) ? loadedTargetVersion : null;
                        // Uses the existing target-language content when it loads. Otherwise it
                        // creates a language branch from the source content.
                        var targetLastestWriteable = targetLastestVersion != null ? targetLastestVersion.CreateWritableClone() as ContentData : _contentRepository.CreateLanguageBranch<ContentData>((sourceVersion as IContent).ContentLink, targetLanguage).CreateWritableClone() as ContentData;
                        var newWriteableTarget = CreateLanguageBranchAndCopy(sourceVersion, targetLastestWriteable, mergeLionBlock, targetLanguage, workspace);


                        var importedReference = _contentRepository.Save(newWriteableTarget as IContent, SaveAction.SkipValidation, AccessLevel.NoAccess);
                        _contentVersionRepository.SetCommonDraft(importedReference);
                        if (writeableJob.ProjectId > 0)
                        {
                            AddContentToProject(writeableJob.ProjectId, newWriteableTarget);
                        }
                        asset.SuccessImportedContents.Items.Add(new ContentAreaItem() {ContentLink = importedReference});                    
                        // p counts the items imported for this asset and is used only to log the
                        // case where nothing was imported.
                        p++;
                }
                // The asset is marked imported even when p is 0.
                asset.IsError = false;
                asset.AssetStatus = AssetEnum.Imported;
                asset.ImportedDate = DateTime.UtcNow.ToUniversalTime();
                _contentRepository.Save(asset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);            
                if (p == 0)
                {
                    _logger.LogInfoLion(asset, "No Content Imported!!!");
                }
                succeededTotal++;
                _logger.LogInfoLion(asset, "Import Asset Success!!!");
            }
            if (succeededTotal == 0)
            {
                _logger.LogInfoLion(writeableJob, "No Asset Imported!!!");
            }
            else
            {
                _logger.LogInfoLion(writeableJob, "Import Job Success!!!");
            }
            var job = _contentRepository.GetChildren<TranslationProjectAsset>(writeableJob.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            // As in the XML import, the job takes the lowest child status, and Min requires at
            // least one child asset. The completion percentage is then set to 100.
            writeableJob.Status = job.Min(s => (int)s.AssetStatus);
            writeableJob.PercentageCompleted = 100;
            _contentRepository.Save(writeableJob, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }
        /// <summary>
        /// Reloads the saved asset as a writable clone and replaces its sent-content list with
        /// every given content item. It then overwrites the current version rather than creating
        /// another one.
        /// </summary>
        private void AddSuccessSendingContentToAsset(ContentReference contentReference, List<IContent> contents)
        {
            var asset = (_contentRepository.Get<TranslationProjectAsset>(contentReference) as ContentData).CreateWritableClone() as TranslationProjectAsset;
            asset.SuccessSendContents = new ContentArea();
            foreach (var content in contents)
            {
                asset.SuccessSendContents.Items.Add(new ContentAreaItem() { ContentLink = content.ContentLink});
            }
            _contentRepository.Save(asset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }
        /// <summary>
        /// Builds a slash-separated path by walking ParentLink upward, caching each loaded content
        /// by ID in dict. A content item named "Root" contributes an empty name and "Content
        /// Assets" shows as "For this page". For example, About under Start under Root gives
        /// "/Start/About", and an id that loads nothing gives an empty string.
        /// </summary>
        private string FindLocation(Dictionary<int, IContent> dict, int id)
        {
            string location = string.Empty;
            IContent content;
            if (!dict.ContainsKey(id))
            {
                var contentRef = new ContentReference(id);
                content = _contentRepository.Get<IContent>(contentRef);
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
                var name = ((content.Name == "Root") ? string.Empty : (content.Name == "Content Assets" ? "For this page" : content.Name));
                if (!ContentReference.IsNullOrEmpty(content.ParentLink))
                {
                    location = FindLocation(dict, content.ParentLink.ID) + "/" + name;
                }
                else
                {
                    location = name;
                }
            }
            return location;
        }

    }
}
