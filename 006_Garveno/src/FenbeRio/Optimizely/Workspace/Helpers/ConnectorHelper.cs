/*
 * Gathers the translatable properties of a content item, recursing into block properties and
 * collecting the blocks it references, while the workspace's restriction lists decide which
 * properties are skipped. Translation projects and their assets get status updates saved through
 * the content repository. Statuses are mapped to the actions the UI may offer through the static
 * TranslationActions table, which every action lookup reads. Provider calls first obtain a
 * client-credentials token from the OAuth URL, then switch to the REST URL. Property data can also
 * be turned into RawProperty records, and small helpers build location paths, read streams and
 * report the connector name and version.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAccess;
using EPiServer.DataAnnotations;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Services;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using Garveno.Translate.Xml;
using TranslationProject = Garveno.Translate.TranslationProject;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using MicrosoftLogger = Garveno.Translate.MicrosoftLogger;
using EPiServer.DataAbstraction;

#pragma warning disable 618

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    /// <summary>
    /// Several members are extension methods (FindLocation, GetTranslationProviders,
    /// ToRawProperty), so they read as instance calls on a repository, a workspace or a
    /// PropertyData. Because the class is internal, those calls are only available inside this
    /// assembly.
    /// </summary>
    internal static class ConnectorHelper
    {
        private static readonly ILogger _logger;
        /// <summary>
        /// Status-to-actions table, read only by GetAllowAssetActions. EditProject and
        /// SendToTranslation appear only for Draft, ImportProject only for ReadyForImport and
        /// PublishProject only for Imported. Importing and Publishing offer just ViewProject and
        /// CloneJob, and every listed status offers CloneJob. A status with no entry here, such as
        /// ProviderNotAccepted or UnchangedContent, makes the lookup return null rather than an
        /// empty list.
        /// </summary>
        private static readonly Dictionary<AssetEnum, TranslationActionEnum[]> TranslationActions = new Dictionary<
            AssetEnum,
            TranslationActionEnum[]
        >
        {
            {
                AssetEnum.Draft,
                new[]
                {
                    TranslationActionEnum.EditProject,
                    TranslationActionEnum.SendToTranslation,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                }
            },
            {
                AssetEnum.Sending,
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.CancelProject,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                }
            },
            {
                AssetEnum.InTranslation,
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.CancelProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.CloneJob
                }
            },
            {
                AssetEnum.ReadyForImport,
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.ImportProject,
                    TranslationActionEnum.CancelProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.CloneJob
                }
            },
            {
                AssetEnum.Importing,
                new[] { TranslationActionEnum.ViewProject, TranslationActionEnum.CloneJob }
            },
            {
                AssetEnum.Imported,
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.PublishProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                }
            },
            {
                AssetEnum.Publishing,
                new[] { TranslationActionEnum.ViewProject, TranslationActionEnum.CloneJob }
            },
            {
                AssetEnum.Published,
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                }
            },
            {
                AssetEnum.Cancelled,
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                }
            }
        };

        /// <summary>
        /// The match is on the short type name, except that IList&lt;ContentReference&gt; is
        /// matched by type, since a runtime Type.Name takes the form "IList`1".
        /// </summary>
        public static bool PropertyTypeValueShouldBeCopied(Type type)
        {
            // Type.Name carries no namespace, so any type with one of these short names matches,
            // whatever its namespace. Primitives use their CLR names: typeof(int) gives "Int32"
            // and returns true, while typeof(string) gives "String", falls to the default branch
            // and returns false.
            switch (type.Name)
            {
                case "ContentReference":
                case "ContentArea":
                case "Boolean":
                case "Int32":
                case "Double":
                case "Url":
                case "DateTime":
                case "IList<ContentReference>":
                    return true;
                default:
                    // This is an exact Type comparison, so a concrete List<ContentReference> is a
                    // different Type and returns false.
                    return type == typeof(IList<ContentReference>);
            }
        }

        /// <summary>
        /// Maps a property value type to the type label written into the translation record. Null
        /// means the type is not sent for translation, and GetPropertiesList then drops the
        /// property without logging. Both String and String[] become "text", while the
        /// property-data labels keep their own names.
        /// </summary>
        public static string GetPropertyType(Type type)
        {
            string result = "";
            switch (type.Name)
            {
                case "PropertyLongString":
                    result = "PropertyLongString";
                    break;
                case "String[]":
                    result = "text";
                    break;
                case "PropertyString":
                    result = "PropertyString";
                    break;
                case "String":
                    result = "text";
                    break;
                case "XhtmlString":
                    result = "XhtmlString";
                    break;
                case "html":
                    result = "html";
                    break;
                case "ContentArea":
                    result = "ContentArea";
                    break;
                case "ContentReference":
                    result = "ContentReference";
                    break;
                case "LinkItemCollection":
                    result = "LinkItemCollection";
                    break;
                case "ContentReferenceList":
                    result = "ContentReferenceList";
                    break;
                default:
                    result = null;
                    break;
            }

            // Fallback for generic interfaces, whose Name ends in a backtick and an arity and so
            // never matches a case above. The check is on the type's own generic definition:
            // IList<ContentReference> (Name "IList`1") gives "GenericList", as does
            // IEnumerable<string>. A concrete List<string> has the definition List<>, so it stays
            // null.
            if (result == null && type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    result = "GenericList";
                }
            }

            return result;
        }

        /// <summary>
        /// Recursive walk that returns the property records to translate, or null when content is
        /// null or nothing qualifies; it never returns an empty list. blocksToBeTranslated is an
        /// accumulator shared by the whole recursion and filled in place. When the caller passes
        /// null, a fresh list is made here, so the caller cannot see what was collected.
        /// parentPropertyName prefixes the ids, so a Heading inside a block property named Teaser
        /// gets the id "Teaser.Heading".
        /// </summary>
        public static List<PagePropertiesProperty> GetPropertiesList(Garveno.Translate.Workspace workspace, ContentData content, int parentContentId, LanguageSelector langID, List<ContentReference> blocksToBeTranslated, string parentPropertyName = "", bool logPropertyExcludeReason = true, ContentData baseContent = null)
        {
            if (content == null)
            {
                return null;
            }
            if (blocksToBeTranslated == null)
            {
                blocksToBeTranslated = new List<ContentReference>();
            }

            // Only entries flagged IsPropertyData are considered; the rest of the collection is
            // ignored.
            var properties = content.Property.Where(x => x.IsPropertyData);

            ServiceLocator.Current.GetInstance<global::EPiServer.Core.PropertySettings.PropertySettingsResolver>();
            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();
            var propertiesList = new List<PagePropertiesProperty>();

            // Restriction entries are matched against the full name of the runtime type's base
            // class. It is computed once here and used for every property of this content.
            string baseBaseType = ((ContentData)content).GetType().BaseType?.FullName;
            foreach (var property in properties)
            {
                // A property whose definition id is listed in RestrictTranslatePropertyIds is
                // dropped before any other check, and no log entry is written.
                if (workspace.RestrictTranslatePropertyIds != null && workspace.RestrictTranslatePropertyIds.Contains(property.PropertyDefinitionID))
                {
                    continue;
                }
                // Only the first pass can assign this. When no baseContent is given, it becomes
                // the content itself. Nested calls receive the content that holds the block
                // property, so their restriction checks use that holder's content type string.
                if (baseContent == null)
                {
                    baseContent = content;
                }
                if (baseBaseType != null && IsRestrictionProperty(workspace, baseContent, property, baseBaseType, logPropertyExcludeReason))
                {
                    continue;
                }

                var hasBackingType = false;
                var type = property.PropertyValueType;
                // The BackingType attribute is looked up on the property's value type class. When
                // it is present, only a string or long-string backing is kept. Any other backing
                // makes ResolveBackingType return null and the property is skipped, with a log
                // line only if logPropertyExcludeReason is set.
                var backingTypeAttribute =  Attribute.GetCustomAttributes(property.PropertyValueType).FirstOrDefault(x => x is BackingTypeAttribute) as BackingTypeAttribute;
                if (backingTypeAttribute != null)
                {
                    hasBackingType = true;
                    type = ResolveBackingType(backingTypeAttribute.BackingType);
                    if (type == null)
                    {
                        if (!logPropertyExcludeReason)
                        {
                            continue;
                        }
                        MicrosoftLogger.LogInfoLion(_logger, $"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Unknown property type.");
                        continue;
                    }
                }
                // A block value is not recorded itself. Its own properties are collected by a
                // nested call whose id prefix ends in a dot, and the current content is passed on
                // as that call's baseContent. A null block value makes the nested call return null
                // at once, so nothing is added.
                if (typeof(BlockData).IsAssignableFrom(type) || type.IsSubclassOf(typeof(BlockData)))
                {
                    var pageData = content[property.Name] as ContentData;
                    var props = GetPropertiesList(workspace, pageData, parentContentId, langID, blocksToBeTranslated, parentPropertyName + property.Name + ".", logPropertyExcludeReason, content);
                    if (props != null && props.Count > 0)
                    {
                        propertiesList.AddRange(props);
                    }
                }
                else
                {
                    // Only language-specific properties that have an entry in the collection
                    // produce a record; everything else falls to the logging branch below.
                    if (property.IsLanguageSpecific && content.Property[property.Name] != null)
                    {
                        var propertyType = GetPropertyType(type);
                        bool isProprtyTranslated = true;
                        // The CLR property of the same name is looked up on the base class so that
                        // its attributes can be read. A SelectOne attribute still yields a record,
                        // but with Translate set to false, so the value travels without being
                        // translated.
                        PropertyInfo propertyInfo = content.GetType().BaseType.GetProperties().FirstOrDefault(p => p.Name == property.Name);
                        if (propertyInfo != null)
                        {
                            if (propertyInfo.GetCustomAttributes(false).Any(attr => attr is global::EPiServer.Shell.ObjectEditing.SelectOneAttribute))
                            {
                                isProprtyTranslated = false;
                            }
                        }
                        if (!string.IsNullOrEmpty(propertyType))
                        {
                            // With a backing type, the value is the raw saved string from
                            // GetCustomValue. Otherwise it is whatever the GetPropertyValue
                            // extension returns for langID. In either case a null value means no
                            // record is added.
                            var translatableProperty = new PagePropertiesProperty
                            {
                                Id = parentPropertyName + property.Name,
                                Translate = isProprtyTranslated,
                                Type = propertyType,
                                Data = hasBackingType
                                    ? GetCustomValue(content, property, propertyType)
                                    : content.GetPropertyValue(property.Name, langID)
                            };
                            if (translatableProperty.Data != null)
                            {
                                propertiesList.Add(translatableProperty);

                                // When the value comes back as an XML node array, only the first
                                // node's text is scanned for referenced content, so the array must
                                // hold at least one node. Blocks found here go into
                                // blocksToBeTranslated, the list shared with every level of the
                                // recursion.
                                if (translatableProperty.Data is XmlNode[] nodeList)
                                {
                                    string strValue = nodeList[0].Value;
                                    // this is a block
                                    string guidPattern = @"data-contentguid=""([0-9a-z-]+)""";

                                    // Group 1 captures each data-contentguid attribute value made
                                    // of lowercase hex digits and hyphens. Each match is loaded by
                                    // Guid, then its last version in the target language branch is
                                    // fetched; when that is null, the reference is skipped. A load
                                    // failure, including a malformed Guid, is logged and skipped,
                                    // so one bad reference does not stop the walk. Contains keeps
                                    // repeats out of the list.
                                    var guidMatches = Regex.Matches(strValue, guidPattern);
                                    if (guidMatches.Count > 0)
                                    {
                                        foreach (Match m in guidMatches)
                                        {
                                            if (m.Success)
                                            {
                                                var contentGuid = m.Groups[1].Value;
                                                try
                                                {
                                                    var content2Guid = repo.Get<IContent>(new Guid(contentGuid));
                                                    var contentGuidContent = content2Guid?.GetContentDataLastVersion<IContent>(langID.LanguageBranch);
                                                    if (contentGuidContent == null)
                                                    {
                                                        continue;
                                                    }
                                                    if (!blocksToBeTranslated.Contains(contentGuidContent.ContentLink))
                                                    {
                                                        blocksToBeTranslated.Add(contentGuidContent.ContentLink);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    MicrosoftLogger.LogErrorLion(_logger, e, "Excluding block Guid " + contentGuid + " due to not found!");
                                                }
                                            }
                                        }
                                    }
                                    else if (property.GetType().Name.Equals("PropertyContentReferenceList"))
                                    {
                                        // Reached only when no Guid attribute matched and the
                                        // property's data class is PropertyContentReferenceList.
                                        // Every double-quoted run of digits is then read as a
                                        // content id: a value containing "12","34" yields
                                        // references 12 and 34. Each one is resolved and
                                        // de-duplicated as in the Guid case.
                                        string pattern = @"""([0-9]+)""";
                                        MatchCollection matches = Regex.Matches(strValue, pattern);
                                        foreach (Match m in matches)
                                        {
                                            if (m.Success)
                                            {
                                                var contentGuid = m.Groups[1].Value;
                                                try
                                                {
                                                    var content2Guid = repo.Get<IContent>(new ContentReference(contentGuid));
                                                    var contentGuidContent = content2Guid?.GetContentDataLastVersion<IContent>(langID.LanguageBranch);
                                                    if (contentGuidContent == null)
                                                    {
                                                        continue;
                                                    }
                                                    if (!blocksToBeTranslated.Contains(contentGuidContent.ContentLink))
                                                    {
                                                        blocksToBeTranslated.Add(contentGuidContent.ContentLink);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    MicrosoftLogger.LogErrorLion(_logger, e, "Excluding block Guid " + contentGuid + " due to not found!");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch never adds a record. The checks are tried in order and only
                        // choose which exclusion reason is logged; nothing is logged when
                        // logPropertyExcludeReason is false.
                        if (!property.PropertyValueType.GetCustomAttributes().Contains(new CultureSpecificAttribute()))
                        {
                            if (logPropertyExcludeReason)
                            {
                                MicrosoftLogger.LogInfoLion(_logger, $"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Not culture specific.");
                            }
                        }
                        else if (property.Name != "ContentReference" && property.Name != "ContentArea")
                        {
                            if (logPropertyExcludeReason)
                            {
                                MicrosoftLogger.LogInfoLion(_logger, $"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Not ContentReference nor ContentArea.");
                            }
                        }
                        else if (content.Property[property.Name] == null)
                        {
                            if (logPropertyExcludeReason)
                            {
                                MicrosoftLogger.LogInfoLion(_logger, $"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Empty property - no text to translate.");
                            }
                        }
                        else
                        {
                            if (logPropertyExcludeReason)
                            {
                                MicrosoftLogger.LogInfoLion(_logger, $"Excluding property {parentPropertyName + property.Name} on content {parentContentId}.");
                            }
                        }
                    }
                    // Runs for every non-block property that passed the earlier checks, whichever
                    // branch was taken, so references are collected even from properties that
                    // produced no record. The current list is handed to the GetReferencedContent
                    // extension, but AddRange itself does not drop duplicates.
                    blocksToBeTranslated.AddRange(content.GetReferencedContent(property.Name, langID, blocksToBeTranslated));
                }
            }
            // Callers must handle null for the no-results case; the recursive call above checks
            // for null before calling AddRange.
            return propertiesList.Count > 0 ? propertiesList : null;
        }

        /// <summary>
        /// Returns true when some restriction entry names this property on this class for the
        /// matching kind of content. Each entry is split on every character of
        /// ServiceHelper.SplitChar; its first segment must equal the property name and its last the
        /// class name, so an entry with no separator must equal both. Each list is tied to one
        /// content type string from CommerceHelper: catalog to "RootCatalog", generic node to
        /// "Catalog", then Product, Variant, Package, Bundle and ContentData. Null or empty lists
        /// are skipped.
        /// </summary>
        public static bool IsRestrictionProperty(Garveno.Translate.Workspace workspace, ContentData baseContent, PropertyData property, string className, bool logPropertyExcludeReason)
        {
            IList<CatalogRestrictionProperties> catalogRestrictionPropertyList = workspace.CatalogRestrictionPropertyList;
            IList<GenericNodeRestrictionProperties> genericNodeRestrictionPropertyList = workspace.GenericNodeRestrictionPropertyList;
            IList<ProductRestrictionProperties> productRestrictionPropertyList = workspace.ProductRestrictionPropertyList;
            IList<VariantRestrictionProperties> variantRestrictionPropertyList = workspace.VariantRestrictionPropertyList;
            IList<PackageRestrictionProperties> packageRestrictionPropertyList = workspace.PackageRestrictionPropertyList;
            IList<BundleRestrictionProperties> bundleRestrictionPropertyList = workspace.BundleRestrictionPropertyList;
            IList<ContentDataRestrictionProperty> contentDataRestrictionPropertyList = workspace.ContentDataRestrictionPropertyList;

            var splitChar = ServiceHelper.SplitChar.ToCharArray();
            var baseContentTypeString = CommerceHelper.GetSourceContentTypeString(baseContent);
            // A null property never counts as restricted.
            if (property != null)
            {
                if ((catalogRestrictionPropertyList != null && catalogRestrictionPropertyList.Count > 0 && catalogRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "RootCatalog")) ||
                    (genericNodeRestrictionPropertyList != null && genericNodeRestrictionPropertyList.Count > 0 && genericNodeRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "Catalog")) ||
                    (productRestrictionPropertyList != null && productRestrictionPropertyList.Count > 0 && productRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "Product")) ||
                    (variantRestrictionPropertyList != null && variantRestrictionPropertyList.Count > 0 && variantRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "Variant")) ||
                    (packageRestrictionPropertyList != null && packageRestrictionPropertyList.Count > 0 && packageRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "Package")) ||
                    (bundleRestrictionPropertyList != null && bundleRestrictionPropertyList.Count > 0 && bundleRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "Bundle")) ||
                    (contentDataRestrictionPropertyList != null && contentDataRestrictionPropertyList.Count > 0 && contentDataRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar)?.Last() == className && x.PropertyName?.Split(splitChar)?.First() == property.Name && baseContentTypeString == "ContentData"))
                    )
                {
                    if (logPropertyExcludeReason)
                    {
                        MicrosoftLogger.LogInfoLion(_logger,
                            $"Excluding property {className} - {property.Name} on content {((IContent)baseContent)?.ContentLink?.ID}. Due to restriction property in connector setting.");
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the status of one asset, found among the project's children by AssetID. The asset
        /// is saved as the current version with validation skipped and AccessLevel.NoAccess, so no
        /// access check is made. A project without a ContentLink, or an AssetID with no matching
        /// child, leaves everything unchanged. Once the stored project status is Cancelled, the
        /// asset is saved as Cancelled whatever status was requested.
        /// </summary>
        public static void UpdateAssetStatus(TranslationProject project, string assetId, AssetEnum assetStatus, bool retry = false)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            LogHelper.GetLogger();
            if (project.ContentLink == null)
            {
                return;
            }
            // The project is reloaded by id alone, dropping any version part of the link, so the
            // Cancelled test reads the stored status rather than the object passed in. This load
            // and the child lookup run outside the try, so their exceptions reach the caller.
            var translationProject = contentRepository.Get<TranslationProject>(new ContentReference(project.ContentLink.ID));
            var projectAsset = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink)
                .FirstOrDefault(x => x.AssetID == assetId)?
                .CreateWritableClone() as TranslationProjectAsset;
            try
            {
                if (projectAsset != null)
                {
                    if (translationProject.Status == (int)AssetEnum.Cancelled)
                    {
                        projectAsset.AssetStatus = AssetEnum.Cancelled;
                    }
                    else
                    {
                        projectAsset.AssetStatus = assetStatus;
                    }
                    // The save runs inside the try, so a deadlock while saving is retried once.
                    MicrosoftLogger.LogErrorLion(_logger, $"Update asset status from {projectAsset.AssetStatus} to {assetStatus}");
                    contentRepository.Save(projectAsset, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                }
            }
            catch (SqlException ex1) when (ex1.Number == 1205)
            {
                // Error 1205 is SQL Server's deadlock-victim error. The first deadlock triggers
                // one recursive retry with retry set to true. A deadlock during that retry is
                // swallowed without a log entry.
                if (!retry)
                {
                    ConnectorHelper.UpdateAssetStatus(project, assetId, assetStatus, retry: true);
                }
            }
            catch (Exception e)
            {
                // Any other failure is logged and not rethrown, so callers cannot tell whether the
                // save happened.
                MicrosoftLogger.LogErrorLion(_logger, $"Can not update asset status from {projectAsset.AssetStatus} to {assetStatus} due to {e.Message}");
            }
        }

        /// <summary>
        /// Sets the project status to the lowest AssetStatus among the given assets, compared by
        /// numeric enum value, and saves it. Archived projects, projects without a ContentLink and
        /// an empty asset list are left untouched. The project is modified and saved as passed in,
        /// with no writable clone, so the caller must supply a writable instance.
        /// </summary>
        public static void UpdateTranslationProjectStatus(IContentRepository contentRepository, TranslationProject project, List<TranslationProjectAsset> translationProjectAsset)
        {
            if (project.ContentLink != null && !project.Archive)
            {
                TranslationProject translationProject = project;
                LogHelper.GetLogger();
                if (translationProjectAsset.Any())
                {
                    var updateProjectStatus = translationProjectAsset.Min(x => x.AssetStatus);
                    translationProject.Status = (int)updateProjectStatus;
                    contentRepository.Save(translationProject, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                }
            }
        }

        /// <summary>
        /// Unlike UpdateTranslationProjectStatus, the status comes straight from assetEnum, and the
        /// project is first cloned to a writable copy, so a read-only instance may be passed. If
        /// the clone is not a TranslationProject, the call ends without saving.
        /// </summary>
        public static void UpdateTranslationProjectStatusByAssetMinStatus(IContentRepository contentRepository, TranslationProject project, AssetEnum assetEnum)
        {
            if (project.ContentLink == null || project.Archive)
            {
                return;
            }
            if (!(project.CreateWritableClone() is TranslationProject translationProject))
            {
                return;
            }
            translationProject.Status = (int)assetEnum;
            contentRepository.Save(translationProject, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
        }

        public static string GetTranslationProjectStatus(int statusValue, AssetEnum minAssetsStatus)
        {
            // The text comes only from minAssetsStatus, through EnumExtension.GetEnumDescription.
            return EnumExtension.GetEnumDescription(minAssetsStatus);
        }

        /// <summary>
        /// When both import and publish are allowed, the full action set is returned whatever the
        /// status, with ImportProject and PublishProject together. Otherwise the per-status table
        /// decides, and it may return null.
        /// </summary>
        public static List<TranslationActionEnum> GetAllowParentActions(AssetEnum status, bool canImport, bool canPublish)
        {
            if (canImport && canPublish)
            {
                return new List<TranslationActionEnum>()
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.ImportProject,
                    TranslationActionEnum.PublishProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                };
            }
            else
            {
                return GetAllowAssetActions(status);
            }
        }

        public static List<TranslationActionEnum> GetAllowActions(TranslationProject project, AssetEnum minAssetsStatus)
        {
            // The effective status is the larger of the stored project status and the lowest asset
            // status. For example, project 3 with minimum 5 gives 5, and project 7 with minimum 5
            // gives 7.
            int projectStatus = project.Status <= (int)minAssetsStatus ? (int)minAssetsStatus : project.Status;
            var status = (AssetEnum)projectStatus;
            // CanPublish unlocks the full action set except for ProviderNotAccepted and
            // UnchangedContent. Those two have no table entry, so they get null from
            // GetAllowAssetActions.
            if (project.CanPublish && status != AssetEnum.ProviderNotAccepted && status != AssetEnum.UnchangedContent)
            {
                return new List<TranslationActionEnum>()
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.ImportProject,
                    TranslationActionEnum.PublishProject,
                    TranslationActionEnum.ArchiveProject,
                    TranslationActionEnum.RemoveProject,
                    TranslationActionEnum.CloneJob
                };
            }
            else
            {
                return GetAllowAssetActions(status);
            }
        }

        public static List<TranslationActionEnum> GetAllowAssetActions(AssetEnum status)
        {
            // When no key matches, FirstOrDefault returns a default pair whose Value is null, so
            // an unknown status yields null. ToList returns a new list on each call, so callers
            // can change it without touching the shared table.
            return TranslationActions?.FirstOrDefault(t => t.Key.Equals(status)).Value?.ToList();
        }

        /// <summary>
        /// Removes from the selection items any item already stored in the restriction list for the
        /// given commerce type, comparing each item's Value text with the stored PropertyName in
        /// full. The first Workspace under the root page supplies the lists. With no workspace, no
        /// list or an unlisted commerce type, the items come back unchanged. Catalog maps to the
        /// catalog list and NodeContent to the generic node list. The filter is a lazy Where,
        /// evaluated only when the result is enumerated.
        /// </summary>
        public static IEnumerable<ISelectItem> GetSelectItems(IEnumerable<ISelectItem> items, CommerceAssetType commerceType)
        {
            List<string> selectedProperties;
            var translationWorkspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Garveno.Translate.Workspace>((ContentReference.RootPage)).FirstOrDefault();
            switch (commerceType)
            {
                case CommerceAssetType.NodeContent:
                    selectedProperties = translationWorkspace?.GenericNodeRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();
                    break;
                case CommerceAssetType.Product:
                    selectedProperties = translationWorkspace?.ProductRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();
                    break;
                case CommerceAssetType.Package:
                    selectedProperties = translationWorkspace?.PackageRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();
                    break;
                case CommerceAssetType.Bundle:
                    selectedProperties = translationWorkspace?.BundleRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();
                    break;
                case CommerceAssetType.Variant:
                    selectedProperties = translationWorkspace?.VariantRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();
                    break;
                case CommerceAssetType.Catalog:
                    selectedProperties = translationWorkspace?.CatalogRestrictionPropertyList?.Select(x => x.PropertyName)?.ToList();
                    break;
                default:
                    return items;
            }
            if (selectedProperties == null)
                return items;
            return items.Where(p => selectedProperties.All(s => s != p.Value.ToString()));
        }

        private static string GetCustomValue(ContentData page, PropertyData property, string propertyType)
        {
            if (propertyType == "PropertyLongString" || propertyType == "PropertyString")
            {
                // SaveData returns the property's stored form, taken here as a string for the two
                // string property types. Any other label gives null, which makes GetPropertiesList
                // drop the property.
                return (string)page.Property[property.Name].SaveData(page.Property);
            }
            return null;
        }

        private static Type ResolveBackingType(Type backingType)
        {
            // Collapses a backing type to one of the two string property types, checking the
            // long-string type first. Any other backing gives null.
            if (typeof(PropertyLongString).IsAssignableFrom(backingType) ||
                backingType.IsSubclassOf(typeof(PropertyLongString)))
            {
                return typeof(PropertyLongString);
            }
            if (typeof(PropertyString).IsAssignableFrom(backingType) ||
                backingType.IsSubclassOf(typeof(PropertyString)))
            {
                return typeof(PropertyString);
            }
            return null;
        }

        /// <summary>
        /// Builds a slash-separated path for a content id by recursing up through ParentLink. dict
        /// is a cache keyed by content id, and the caller may reuse it across calls. An item named
        /// "Root" contributes an empty name, and "Content Assets" is shown as "For this page".
        /// Example: if Root(1) has no parent and holds Start(5), which holds News(9),
        /// FindLocation(9) gives FindLocation(5) + "/News", which is FindLocation(1) + "/Start" +
        /// "/News", giving "/Start/News".
        /// </summary>
        public static string FindLocation(this IContentRepository contentRepository, Dictionary<int, IContent> dict, int id)
        {
            string location = string.Empty;
            IContent content;
            if (!(dict.ContainsKey(id)))
            {
                var contentReference = new ContentReference(id);
                content = contentRepository.Get<IContent>(contentReference);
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
                var name = content.Name == "Root" ? string.Empty : content.Name == "Content Assets" ? "For this page" : content.Name;
                if (!ContentReference.IsNullOrEmpty(content.ParentLink))
                {
                    location = FindLocation(contentRepository, dict, content.ParentLink.ID) + "/" + name;
                }
                else
                {
                    location = name;
                }
            }
            return location;
        }

        /// <summary>
        /// Gets a client-credentials token while RestUrl is temporarily set to the OAuth URL. It
        /// then points RestUrl at the workspace REST URL and builds a new service for that address.
        /// The provider request only checks the connection: an empty result is logged, but the
        /// settings are still returned with the token stored in AuthProvider. Null is returned only
        /// when no token is obtained.
        /// </summary>
        public static async Task<ApiSetting> GetApiAccessSetting(Garveno.Translate.Workspace workspace)
        {
            LogHelper.GetLogger();
            var apiSetting = new ApiSetting
            {
                Client_Id = workspace.ClientId,
                Client_Secret = workspace.ClientSecret,
                RestUrl = workspace.OAuthRestUrl,
                OAuthRestUrl = workspace.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };
            IContentApiService connector = new ContentApiService(apiSetting);
            var accessTokenResponse = await connector.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);
            if (accessTokenResponse == null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetApiAccessSetting:: Error: Could not get access token");
                return null;
            }
            apiSetting.RestUrl = workspace.RestUrl;
            connector = new ContentApiService(apiSetting);
            string accessToken = accessTokenResponse.AccessToken;
            var translationProvider = await connector.GetTranslationProviders(accessToken).ConfigureAwait(false);
            if (translationProvider?.Embedded?.Providers == null || translationProvider.Embedded.Providers.Count == 0)
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetApiAccessSetting:: Error: Could not get provides");
            }
            apiSetting.AuthProvider = accessTokenResponse.AccessToken;
            return apiSetting;
        }

        /// <summary>
        /// Uses the same token flow as GetApiAccessSetting but returns the provider list itself.
        /// The result is null when the token or the list is missing; an empty list is returned as
        /// it came, after a log line.
        /// </summary>
        public static async Task<List<Provider>> GetTranslationProviders(this Garveno.Translate.Workspace workspace)
        {
            LogHelper.GetLogger();
            var apiSetting = new ApiSetting
            {
                Client_Id = workspace.ClientId,
                Client_Secret = workspace.ClientSecret,
                RestUrl = workspace.OAuthRestUrl,
                OAuthRestUrl = workspace.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };
            IContentApiService connector = new ContentApiService(apiSetting);
            var accessTokenResponse = await connector.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);
            if (accessTokenResponse == null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetTranslationProviders:: Error: Could not get access token");
                return null;
            }
            apiSetting.RestUrl = workspace.RestUrl;
            connector = new ContentApiService(apiSetting);
            string accessToken = accessTokenResponse.AccessToken;
            var translationProvider = await connector.GetTranslationProviders(accessToken).ConfigureAwait(false);
            if (translationProvider?.Embedded?.Providers == null || translationProvider.Embedded.Providers.Count == 0)
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetTranslationProviders:: Error: Could not get provides");
            }
            var providerItemTemplateList = translationProvider?.Embedded?.Providers;
            if (providerItemTemplateList == null)
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetTranslationProviders:: Error: provides is null");
            }
            return providerItemTemplateList;
        }

        /// <summary>
        /// Unlike the two methods above, a token failure is only logged here. The early return
        /// happens only when the token response itself is null, so a response with an empty token
        /// still goes on to GetProvider. A missing provider is logged and returned as null.
        /// </summary>
        public static async Task<Provider> GetTranslationProviderById(Garveno.Translate.Workspace workspace, string providerId)
        {
            LogHelper.GetLogger();
            var apiSetting = new ApiSetting
            {
                Client_Id = workspace.ClientId,
                Client_Secret = workspace.ClientSecret,
                RestUrl = workspace.OAuthRestUrl,
                OAuthRestUrl = workspace.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };
            IContentApiService connector = new ContentApiService(apiSetting);
            var accessTokenResponse = await connector.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);
            if (accessTokenResponse == null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetTranslationProviders:: Error: Could not get access token");
            }
            apiSetting.RestUrl = workspace.RestUrl;
            connector = new ContentApiService(apiSetting);
            if (accessTokenResponse == null)
            {
                return null;
            }
            string accessToken = accessTokenResponse.AccessToken;
            var provider = await connector.GetProvider(accessToken, providerId).ConfigureAwait(false);
            if (provider == null)
            {
                MicrosoftLogger.LogErrorLion(_logger, $"GetTranslationProviderById:: Error: Could not get provide {providerId}");
            }
            return provider;
        }

        /// <summary>
        /// The name joins the current site's name and the assembly title with a hyphen, and the
        /// version comes from the assembly file version. GetAssemblyAttribute returns null when an
        /// attribute is absent, so this assembly must carry both attributes. SiteDefinition.Current
        /// must also resolve to a site.
        /// </summary>
        public static ConnectorInfo GetConnectorInfo()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var siteDefinition = SiteDefinition.Current;
            ConnectorInfo connectorInfo = new ConnectorInfo
            {
                ConnectorName = $"{siteDefinition.Name}-{GetAssemblyAttribute<AssemblyTitleAttribute>(assembly).Title}",
                ConnectorVersion = GetAssemblyAttribute<AssemblyFileVersionAttribute>(assembly).Version
            };
            return connectorInfo;
        }

        /// <summary>
        /// Converts to a rawp property.
        /// </summary>
        /// <param name="propertyLongString">The property long string.</param>
        /// <returns>Raw property.</returns>
        public static RawProperty ToRawProperty(this PropertyData propertyLongString)
        {
            // The flags and identity fields are copied one for one, and Value holds the saved form
            // produced by ToRawString. CustomData starts empty and is set to empty again before
            // returning.
            var rawProp = new RawProperty
            {
                IsDynamicProperty = propertyLongString.IsDynamicProperty,
                IsModified = propertyLongString.IsModified,
                IsNull = propertyLongString.IsNull,
                IsLanguageSpecific = propertyLongString.IsLanguageSpecific,
                IsPropertyData = propertyLongString.IsPropertyData,
                IsRequired = propertyLongString.IsRequired,
                Name = propertyLongString.Name,
                OwnerTab = propertyLongString.OwnerTab,
                PropertyDefinitionID = propertyLongString.PropertyDefinitionID,
                Type = propertyLongString.Type,
                Value = ToRawString(propertyLongString),
                CustomData = Array.Empty<RawNameAndXml>()
            };

            var typeNameSpace = propertyLongString.GetType().Namespace;
            var baseNameSpace = typeof(PropertyData).Namespace;

            // TypeName is the runtime class's full name. AssemblyName is the name of the assembly
            // running this code, not looked up from the property's own type.
            if (typeNameSpace != baseNameSpace)
            {
                // Pass through properties with the extra information required. 
                rawProp.AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                rawProp.TypeName = propertyLongString.GetType().ToString();
            }

            // Block properties carry their nested properties. The block definition type comes from
            // the property definition when PropertyDefinitionID is positive, and otherwise from
            // the type repository by BlockPropertyDefinitionTypeID. If it is not a
            // BlockPropertyDefinitionType, the call throws InvalidOperationException. Otherwise
            // each inner property goes through ToRawPropertyArray, which calls back into
            // ToRawProperty, so nested blocks recurse to any depth.
            var blockPropertyObject = propertyLongString as IPropertyBlock;
            if (blockPropertyObject != null)
            {
                PropertyDefinition propertyDefinition = null;
                if (rawProp.PropertyDefinitionID > 0)
                {
                    propertyDefinition =
                        ServiceLocator.Current
                            .GetInstance<IPropertyDefinitionRepository>()
                            .Load(rawProp.PropertyDefinitionID);
                }

                BlockPropertyDefinitionType blockPropertyDefinitionType = propertyDefinition != null
                    ? propertyDefinition.Type as BlockPropertyDefinitionType
                    : ServiceLocator.Current.GetInstance<IPropertyDefinitionTypeRepository>(propertyLongString.Locate
                        .Advanced)
                        .Load(blockPropertyObject.BlockPropertyDefinitionTypeID) as BlockPropertyDefinitionType;

                if (blockPropertyDefinitionType == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "Property '{0}' on content type '{1}' is implementing IPropertyBlock but PropertyDefinitionType is not BlockPropertyDefinitionType"
                        , propertyLongString.Name, propertyDefinition?.ContentTypeID));
                }

                rawProp.BlockProperties = ToRawPropertyArray(((IContentData)blockPropertyObject).Property);

                rawProp.BlockTypeReference = blockPropertyDefinitionType.BlockType;
            }

            rawProp.CustomData = Array.Empty<RawNameAndXml>();

            return rawProp;
        }

        /// <summary>
        /// A null property gives an empty string, but a property whose saved data is null gives
        /// null, so callers see two different empty results.
        /// </summary>
        public static string ToRawString(PropertyData value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Prevent trouble if the original is shared
            PropertyData clone = value.CreateWritableClone();

            object rawData = clone.SaveData(value.Parent);

            // Special treatment of DateTime
            if (rawData is DateTime)
            {
                // Invariant culture keeps the text form of a DateTime independent of the server's
                // current culture.
                return ((DateTime)rawData).ToString(CultureInfo.InvariantCulture);
            }

            // All other classes can be serialized directly (if not null!)
            if (rawData == null)
            {
                return null;
            }
            else
            {
                return rawData.ToString();
            }
        }

        /// <summary>
        /// The array keeps the collection's order and length, with one converted entry per
        /// property.
        /// </summary>
        private static RawProperty[] ToRawPropertyArray(PropertyDataCollection propertyDataCollection)
        {
            var rawPropertyArray = new RawProperty[propertyDataCollection.Count];
            for (int i = 0; i < propertyDataCollection.Count; i++)
            {
                rawPropertyArray[i] = ToRawProperty(propertyDataCollection[i]);
            }

            return rawPropertyArray;
        }

        /// <summary>
        /// The log service that saves the add-on's log rows.
        /// </summary>
        public static FenbeRio.Common.Services.GarvenoLogService GetGarvenoLogService()
        {
            // The service is resolved from the service locator on every call rather than cached.
            return ServiceLocator.Current.GetInstance<FenbeRio.Common.Services.GarvenoLogService>();
        }

        public static string CreateId()
        {
            // A new random Guid in its default hyphenated form, 36 characters long.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns every byte of the stream. A seekable stream is read from position 0, and its
        /// original position is restored in finally, even after an exception; a non-seekable stream
        /// is read from wherever it is. The buffer starts at 4096 bytes. Each time it fills, one
        /// extra byte is read to test for more data before the buffer doubles.
        /// </summary>
        public static byte[] ReadToEnd(Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills the remaining space, starting at offset totalBytesRead. A full
                // buffer with no probe byte leaves a count of 0, so the next Read returns 0 and
                // the loop ends.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        // Example for 5000 bytes: reads fill 4096, the probe byte exists, the
                        // buffer grows to 8192 holding 4097, the remaining 903 arrive, and the
                        // total is 5000. For exactly 4096 bytes the probe returns -1, and the full
                        // buffer is returned as is.
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the result to the bytes actually read; an empty stream gives a zero-length
                // array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }

                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        /// <summary>
        /// Returns the first attribute of type T found on the assembly, or null when there is none.
        /// </summary>
        private static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            object[] attributes
                = assembly.GetCustomAttributes(typeof(T), true);
            if (attributes.Length == 0)
            {
                return default(T);
            }
            return (T)attributes[0];
        }
    }
}
