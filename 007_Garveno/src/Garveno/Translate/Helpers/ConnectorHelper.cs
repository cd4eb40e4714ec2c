/*
 * Collects the fields of CMS content that should go to translation, and supports the translation
 * project workflow built around them. GetPropertiesList walks a content item's properties and
 * drops those excluded by per-property settings, by workspace ID lists or by commerce restriction
 * lists (checked through IsRestrictionProperty). It also recurses into embedded blocks and records
 * referenced blocks in a list the caller owns. The status helpers write asset and project statuses
 * through IContentRepository, and the action helpers turn a status into allowed actions using the
 * static TranslationActions table. The API helpers build an ApiSetting from workspace credentials,
 * fetch a token from the OAuth URL, then switch to the REST URL for provider calls; the remaining
 * helpers save log entries, build location paths, read assembly info and read streams.
 */
using FenbeRio.Workspace.Helpers;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using EPiServer.ServiceLocation;
using EPiServer;
using System.Text.RegularExpressions;
using Garveno.Translate.Extensions;
using Garveno.Translate.Xml;
using EPiServer.Core;
using EPiServer.Core.PropertySettings;
using EPiServer.DataAnnotations;
using EPiServer.DataAccess;
using EPiServer.Security;
using System;
using System.Reflection;
using EPiServer.Shell.ObjectEditing;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;
using GarnoNex;
using Newtonsoft.Json;
using SyneRex.ContentApi.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.IO;
using FenbeRio.EPiServer.Workspace.Models;
using System.Data.SqlClient;
using SyneRex.ContentApi.Services;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using System.Collections;
using Garveno.Translate.Identity.Helpers;
using FenbeRio.EPiServer.Services;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;

namespace Garveno.Translate.Helpers
{
    /// <summary>
    /// Static helper with no instance state. Apart from the cached log service field, every method
    /// resolves the services it needs from ServiceLocator each time it is called.
    /// </summary>
    internal static class ConnectorHelper
    {
        /// <summary>
        /// Resolved once, when the class is first initialized, so the service locator must already
        /// be ready before any member of this class is used. If resolution throws here, the
        /// exception surfaces as a TypeInitializationException on that first use.
        /// </summary>
        private static readonly FenbeRio.Common.Services.IGarvenoLogService _garvenoLogService = GetGarvenoLogService();

        #region Dictionary
        /// <summary>
        /// Maps each asset status to the actions a user may take in that state, and
        /// GetAllowAssetActions reads it. The array order is kept when callers receive the list, so
        /// it is the order they see. A status with no entry here yields null, not an empty list.
        /// For example, ReadyForImport offers ImportProject, while Importing and Publishing allow
        /// only ViewProject and CloneJob. CloneJob is present in every entry.
        /// </summary>
        private static readonly Dictionary<AssetEnum, TranslationActionEnum[]> TranslationActions = new Dictionary<AssetEnum, TranslationActionEnum[]>()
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
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.CloneJob
                }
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
                new[]
                {
                    TranslationActionEnum.ViewProject,
                    TranslationActionEnum.CloneJob
                }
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
        #endregion

        /// <summary>
        /// Turns a CLR type into the type tag sent with a property, matching only on Type.Name, so
        /// the namespace is ignored. Both String and String[] become "text". Any name not listed
        /// here returns null, and GetPropertiesList treats null as not translatable, so such a
        /// property produces no entry.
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
            // The generic fallback applies only when the type's definition is exactly IList<> or
            // IEnumerable<>. A concrete List<string> has the definition List<>, so it gets no tag
            // and stays null.
            if (result == null && type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(IList<>) ||
                    type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    result = "GenericList";
                }
            }

            return result;
        }

        /// <summary>
        /// Decides from Type.Name alone whether a value is copied as it is rather than translated.
        /// Boolean, Int32, Double, DateTime, Url, ContentReference and ContentArea give true, and
        /// every other name falls through to false.
        /// </summary>
        public static bool PropertyTypeValueShouldBeCopied(Type type)
        {
            var result = false;

            switch (type.Name)
            {
                case "ContentReference":
                    result = true;
                    break;
                case "ContentArea":
                    result = true;
                    break;
                case "Boolean":
                    result = true;
                    break;
                case "Int32":
                    result = true;
                    break;
                case "Double":
                    result = true;
                    break;
                case "Url":
                    result = true;
                    break;
                case "DateTime":
                    result = true;
                    break;
                case "IList<ContentReference>":
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Recursively turns the properties of content into PagePropertiesProperty entries with
        /// dotted Ids, and appends referenced blocks to blocksToBeTranslated, which is shared
        /// across all recursive calls. It returns null, not an empty list, when content is null or
        /// when nothing qualifies. parentPropertyName prefixes the Ids of nested block fields: a
        /// field Title inside a block property Hero gets the Id "Hero.Title". When
        /// logPropertyExcludeReason is false, every exclusion is silent.
        /// </summary>
        public static List<PagePropertiesProperty> GetPropertiesList(
            Workspace workspace,
            ContentData content, 
            int parentContentId, 
            LanguageSelector langID, 
            List<ContentReference> blocksToBeTranslated,
            string parentPropertyName = "",
            bool logPropertyExcludeReason = true,
            ContentData baseContent = null)
        {
            // An empty block property reaches this point through the recursive call below, and
            // contributes nothing.
            if (content == null)
            {
                return null;
            }

            // A null argument is replaced with a new local list so that the Add calls below work.
            // The caller then never sees the blocks found during this call.
            if (blocksToBeTranslated == null)
            {
                blocksToBeTranslated = new List<ContentReference>();
            }

            var contentProperties = content.Property
                .Where(x => x.IsPropertyData);

            var settingsResolver = ServiceLocator.Current.GetInstance<PropertySettingsResolver>();

            var logger = LogHelper.GetLogger();

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var result = new List<PagePropertiesProperty>();
            // Restriction entries are compared with this full name of the base type, not with the
            // runtime type's own name. When it is null, the restriction check is skipped.
            string baseClass = content.GetType().BaseType?.FullName;
            foreach (var property in contentProperties)
            {
                // Properties whose definition ID is in RestrictTranslatePropertyIds are skipped
                // without any log line, unlike the other exclusions below.
                if ((workspace.RestrictTranslatePropertyIds == null ||
                     !(workspace.RestrictTranslatePropertyIds.Contains(property.PropertyDefinitionID))))
                {
                    // A property is dropped when any of its settings is the connector's own
                    // property settings type with its disallow-translate flag set. Settings of any
                    // other type are ignored by this test.
                    var settings = property.SettingsContainer?.Settings?.Values;
                    if (settings != null)
                    {
                        if (settings.Select(setting => setting.PropertySettings)
                            .Where(settingProperty => settingProperty is FenbeRioPropertySettings)
                            .Select(settingProperty => settingProperty as FenbeRioPropertySettings)
                            .Any(s => s.DisallowSyneRexTranslate))
                        {
                            if (logPropertyExcludeReason)
                            {
                                logger.LogInfo($"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Due to restriction property in custom setting.");
                            }
                            continue;
                        }
                    }

                    // Set on the first property only. Nested calls receive the parent content
                    // here, so a block field is checked with the parent's commerce type string
                    // combined with the block's own base class name.
                    if (baseContent == null)
                    {
                        baseContent = content;
                    }

                    // Six arguments with a logger select the overload that checks only the
                    // commerce lists; the ContentData restriction list belongs to the other
                    // overload.
                    if (baseClass == null || !(IsRestrictionProperty(workspace, logger, baseContent, property, baseClass, logPropertyExcludeReason)))
                    {
                        var isBackingProperty = false;
                        var propertyValueType = property.PropertyValueType;
                        // A value type marked with BackingTypeAttribute is read through its
                        // backing property class. Only PropertyLongString and PropertyString
                        // backings are supported; any other backing excludes the property and logs
                        // it as unknown.
                        var customAttribute = property.PropertyValueType.GetCustomAttributes()
                            .FirstOrDefault(x => x is BackingTypeAttribute) as BackingTypeAttribute;
                        if (customAttribute != null)
                        {
                            isBackingProperty = true;
                            propertyValueType = ResolveBackingType(customAttribute.BackingType);
                            if (propertyValueType == null)
                            {
                                if (logPropertyExcludeReason)
                                {
                                    logger.LogInfo($"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Unknown property type.");
                                }
                                continue;
                            }
                        }

                        //Check if property value is ContentData (IBlock)
                        if (typeof(BlockData).IsAssignableFrom(propertyValueType) || propertyValueType.IsSubclassOf(typeof(BlockData)))
                        {
                            var contentData = content[property.Name] as ContentData;
                            var nestedProperties = GetPropertiesList(
                                workspace, contentData, 
                                parentContentId, 
                                langID, 
                                blocksToBeTranslated, 
                                 parentPropertyName + property.Name + ".",
                                logPropertyExcludeReason,
                                content);

                            if (nestedProperties != null && nestedProperties.Count > 0)
                            {
                                result.AddRange(nestedProperties);
                            }
                        }
                        else
                        {

                            // Entries are built only for language-specific properties. A property
                            // that is not language-specific falls to the logging chain further
                            // down.
                            if (property.IsLanguageSpecific && content.Property[property.Name] != null)
                            {
                                // A type that GetPropertyType does not recognise ends here with no
                                // entry and no log line.
                                var propertyType = GetPropertyType(propertyValueType);
                                if (!string.IsNullOrEmpty(propertyType))
                                {
                                    var propertyName = property.Name;
                                    var propertyTranslate = true;

                                    //Check if property value is EP8 enum (SelectOne)
                                    var reflectionProperty = content.GetType().BaseType.GetProperties().FirstOrDefault(p => p.Name == propertyName);
                                    if (reflectionProperty != null)
                                    {
                                        //Check if property is SelectOne Enum
                                        if (reflectionProperty.GetCustomAttributes(false).Any(attr => attr is SelectOneAttribute))
                                        {
                                            propertyTranslate = false;
                                        }
                                    }

                                    // Backed properties use GetCustomValue, which returns the raw
                                    // saved string. All others use the language-aware
                                    // GetPropertyValue for langID.
                                    var element = new PagePropertiesProperty()
                                    {
                                        Id = $"{parentPropertyName}{property.Name}",
                                        Translate = propertyTranslate,
                                        Type = propertyType,
                                        Data = (isBackingProperty) ? GetCustomValue(content, property, propertyType) :
                                        //Using new getter for property data
                                        content.GetPropertyValue(property.Name, langID)
                                    };

                                    // An entry whose Data is null is dropped, so an empty field
                                    // adds nothing and is not scanned for block links.
                                    if (element.Data != null)
                                    {
                                        result.Add(element);

                                        //Check if property value is XhtmlString
                                        var xhtmlCollection = element.Data as XmlNode[];

                                        if (xhtmlCollection != null)
                                        {
                                            string theString = xhtmlCollection[0].Value;

                                            // The character class allows only lowercase letters,
                                            // digits and hyphens, so a GUID written in uppercase
                                            // is not matched.
                                            string pattern = @"data-contentguid=""([0-9a-z-]+)""";
                                            MatchCollection matches = Regex.Matches(theString, pattern);

                                            if (matches.Count > 0)
                                            {
                                                foreach (Match match in matches)
                                                {
                                                    if (match.Success)
                                                    {
                                                        // Each captured GUID is resolved to content, and
                                                        // then to its last version in the target language
                                                        // branch. The Contains check queues each block once,
                                                        // so two links to the same block in one field add
                                                        // one reference.
                                                        var id = match.Groups[1].Value;
                                                        Guid guid;
                                                        IContent linkedContent;
                                                        var item = Guid.TryParse(id, out guid) && contentRepository.TryGet<IContent>(guid, out linkedContent)
                                                            ? linkedContent.GetContentDataLastVersion(langID.LanguageBranch)
                                                            : null;
                                                        if (item != null
                                                            && !blocksToBeTranslated.Contains(item.ContentLink))
                                                        {
                                                            blocksToBeTranslated.Add(item.ContentLink);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (!property.PropertyValueType.GetCustomAttributes().Contains(new CultureSpecificAttribute()))
                            {
                                if (logPropertyExcludeReason)
                                {
                                    logger.LogInfo($"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Not culture specific.");
                                }
                            }
                            else if (property.Name != "ContentReference" && property.Name != "ContentArea")
                            {
                                if (logPropertyExcludeReason)
                                {
                                    logger.LogInfo($"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Not ContentReference nor ContentArea.");
                                }
                            }
                            else if (content.Property[property.Name] == null)
                            {
                                if (logPropertyExcludeReason)
                                {
                                    logger.LogInfo($"Excluding property {parentPropertyName + property.Name} on content {parentContentId}. Empty property - no text to translate.");
                                }
                            }
                            else
                            {
                                if (logPropertyExcludeReason)
                                {
                                    logger.LogInfo($"Excluding property {parentPropertyName + property.Name} on content {parentContentId}.");
                                }
                            }

                            // Runs for every property that is not a block, whether or not an entry
                            // was emitted. This way, blocks referenced by fields that are never
                            // sent still get gathered. AddRange appends whatever
                            // GetReferencedContent returns, without filtering here.
                            blocksToBeTranslated.AddRange(content.GetReferencedContent(property.Name, langID,
                                blocksToBeTranslated));
                        }
                    }
                }

            }

            // Callers, including the recursive call above, must handle null for "nothing to
            // translate".
            if (result.Count <= 0)
                return null;

            return result;
        }

        /// <summary>
        /// Returns true when a commerce restriction list has an entry naming this property on this
        /// class for the matching commerce type of baseContent. Each list is paired with one type
        /// string: catalog with RootCatalog, generic node with Catalog, and product, variant,
        /// package and bundle with their own names. An entry's PropertyName is split so that its
        /// first part must equal the property name and its last part must equal className, e.g.
        /// "Description", separator, "My.Models.ProductModel".
        /// </summary>
        public static bool IsRestrictionProperty(Workspace workspace, IMyLogger logger, ContentData baseContent, PropertyData property, string className, bool logPropertyExcludeReason)
        {
            IList<CatalogRestrictionProperties> catalogRestrictionPropertyList = workspace.CatalogRestrictionPropertyList;
            IList<GenericNodeRestrictionProperties> genericNodeRestrictionPropertyList = workspace.GenericNodeRestrictionPropertyList;
            IList<ProductRestrictionProperties> productRestrictionPropertyList = workspace.ProductRestrictionPropertyList;
            IList<VariantRestrictionProperties> variantRestrictionPropertyList = workspace.VariantRestrictionPropertyList;
            IList<PackageRestrictionProperties> packageRestrictionPropertyList = workspace.PackageRestrictionPropertyList;
            IList<BundleRestrictionProperties> bundleRestrictionPropertyList = workspace.BundleRestrictionPropertyList;
            // Split receives the whole array, so every character of SplitChar acts as a separator
            // on its own.
            char[] splitChar = ServiceHelper.SplitChar.ToCharArray();
            // The type string comes from baseContent, the top-level or parent item, not from the
            // content that owns the property.
            string commerceBaseContentTypeString = CommerceHelper.GetSourceContentTypeString(baseContent);
            // An entry with no separator has the same first and last part, so it matches only when
            // the property name equals className. An entry with a null PropertyName never matches.
            if (property != null
                && ((catalogRestrictionPropertyList != null && catalogRestrictionPropertyList.Count > 0 && catalogRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && commerceBaseContentTypeString == "RootCatalog"))
                    || (genericNodeRestrictionPropertyList != null && genericNodeRestrictionPropertyList.Count > 0 && genericNodeRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && commerceBaseContentTypeString == "Catalog"))
                    || (productRestrictionPropertyList != null && productRestrictionPropertyList.Count > 0 && productRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && commerceBaseContentTypeString == "Product"))
                    || (variantRestrictionPropertyList != null && variantRestrictionPropertyList.Count > 0 && variantRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && commerceBaseContentTypeString == "Variant"))
                    || (packageRestrictionPropertyList != null && packageRestrictionPropertyList.Count > 0 && packageRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && commerceBaseContentTypeString == "Package"))
                    || (bundleRestrictionPropertyList != null && bundleRestrictionPropertyList.Count > 0 && bundleRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && commerceBaseContentTypeString == "Bundle"))
                ))
            {
                if (logPropertyExcludeReason)
                {
                    logger.LogInfo($"Excluding property {className} - {property.Name} on content {((IContent)baseContent)?.ContentLink?.ID}. Due to commerce restriction property in connector setting.");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same rule as the overload above, and also checks
        /// ContentDataRestrictionPropertyList for the type string "ContentData". This overload
        /// creates its own Log4NetLogger and writes through LogInfoLion. GetPropertiesList does not
        /// call it, because that method always passes a logger.
        /// </summary>
        public static bool IsRestrictionProperty(Workspace workspace, ContentData baseContent, PropertyData property, string className, bool logPropertyExcludeReason)
        {
            Log4NetLogger logger = new Log4NetLogger("Garveno");

            IList<CatalogRestrictionProperties> catalogRestrictionPropertyList = workspace.CatalogRestrictionPropertyList;
            IList<GenericNodeRestrictionProperties> genericNodeRestrictionPropertyList = workspace.GenericNodeRestrictionPropertyList;
            IList<ProductRestrictionProperties> productRestrictionPropertyList = workspace.ProductRestrictionPropertyList;
            IList<VariantRestrictionProperties> variantRestrictionPropertyList = workspace.VariantRestrictionPropertyList;
            IList<PackageRestrictionProperties> packageRestrictionPropertyList = workspace.PackageRestrictionPropertyList;
            IList<BundleRestrictionProperties> bundleRestrictionPropertyList = workspace.BundleRestrictionPropertyList;
            IList<ContentDataRestrictionProperty> contentDataRestrictionPropertyList = workspace.ContentDataRestrictionPropertyList;

            char[] splitChar = ServiceHelper.SplitChar.ToCharArray();
            string baseContentTypeString = CommerceHelper.GetSourceContentTypeString(baseContent);
            if (property != null
                && ((catalogRestrictionPropertyList != null && catalogRestrictionPropertyList.Count > 0 && catalogRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "RootCatalog"))
                    || (genericNodeRestrictionPropertyList != null && genericNodeRestrictionPropertyList.Count > 0 && genericNodeRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "Catalog"))
                    || (productRestrictionPropertyList != null && productRestrictionPropertyList.Count > 0 && productRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "Product"))
                    || (variantRestrictionPropertyList != null && variantRestrictionPropertyList.Count > 0 && variantRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "Variant"))
                    || (packageRestrictionPropertyList != null && packageRestrictionPropertyList.Count > 0 && packageRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "Package"))
                    || (bundleRestrictionPropertyList != null && bundleRestrictionPropertyList.Count > 0 && bundleRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "Bundle"))
                    || (contentDataRestrictionPropertyList != null && contentDataRestrictionPropertyList.Count > 0 && contentDataRestrictionPropertyList.Any(x => x.PropertyName?.Split(splitChar).Last() == className && x.PropertyName?.Split(splitChar).First() == property.Name && baseContentTypeString == "ContentData"))
                ))
            {
                if (logPropertyExcludeReason)
                {
                    logger.LogInfoLion($"Excluding property {className} - {property.Name} on content {((IContent)baseContent)?.ContentLink?.ID}. Due to restriction property in connector setting.");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reloads the project, finds its child asset whose AssetID equals assetId, and takes a
        /// writable clone of it. The status written is assetStatus, except that Cancelled is
        /// written when the reloaded project's Status equals 8. The save sits in the try block
        /// and runs whenever an asset was found. When no child matches, nothing is saved.
        /// </summary>
        public static void UpdateAssetStatus(TranslationProject project, string assetId, AssetEnum assetStatus, bool retry = false)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var logger = LogHelper.GetLogger();

            // A project with no ContentLink is ignored, and no repository call is made.
            if (project.ContentLink == null) return;

            // Built from the ID alone, so this reads the repository's default version rather than
            // the version held in project.
            var projectDraft = contentRepository.Get<TranslationProject>(new ContentReference(project.ContentLink.ID));
            var projectAsset = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink).FirstOrDefault(x => x.AssetID == assetId)?.CreateWritableClone() as TranslationProjectAsset;

            try
            {
                if (projectAsset != null)
                {
                    if (projectDraft.Status == 8)
                    {
                        projectAsset.AssetStatus = AssetEnum.Cancelled;
                    }
                    else
                    {
                        projectAsset.AssetStatus = assetStatus;
                    }
                    contentRepository.Save(projectAsset, SaveAction.Save, AccessLevel.NoAccess);
                }
            }
            catch (SqlException ex) when (ex.Number == 1205 /*SqlExceptionNumber*/ )
            {
                // A SqlException numbered 1205 leads to a single further call with retry set, so
                // the recursion is at most one level deep.
                if (!retry)
                {
                    UpdateAssetStatus(project, assetId, assetStatus, retry: true);
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"Can not update asset status from {projectAsset.AssetStatus} to {assetStatus} due to", ex);
            }
            finally
            {
                if (projectAsset != null)
                {
                    logger.LogError($"Update asset status from {projectAsset.AssetStatus} to {assetStatus}");
                }
            }
        }

        /// <summary>
        /// Sets project.Status to the smallest AssetStatus among the given assets, comparing the
        /// enum's underlying integers. Archived projects and an empty list leave the project
        /// unchanged. No writable clone is taken here, unlike in
        /// UpdateTranslationProjectStatusByAssetMinStatus, so a project loaded from the repository
        /// must already be writable.
        /// </summary>
        public static void UpdateTranslationProjectStatus(IContentRepository contentRepository, TranslationProject project, List<TranslationProjectAsset> translationProjectAsset)
        {
            if (project.ContentLink == null || project.Archive) return;

            var logger = LogHelper.GetLogger();

            if (!translationProjectAsset.Any()) return;

            var translationProjectStatus = translationProjectAsset.Min(x => x.AssetStatus);

            project.Status = (int)translationProjectStatus;

            contentRepository.Save(project, SaveAction.Save, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Writes assetEnum as the project status on a writable clone and saves it. Projects
        /// without a ContentLink, archived projects, and clones that are not a TranslationProject
        /// are left as they are.
        /// </summary>
        public static void UpdateTranslationProjectStatusByAssetMinStatus(IContentRepository contentRepository, TranslationProject project, AssetEnum assetEnum)
        {
            if (project.ContentLink == null || project.Archive) return;

            var updatedProject = project.CreateWritableClone() as TranslationProject;

            if (updatedProject == null) return;

            updatedProject.Status = (int)assetEnum;
            contentRepository.Save(updatedProject, SaveAction.Save, AccessLevel.NoAccess);
        }

        /// <summary>
        /// The text returned comes only from the description of minAssetsStatus, read through
        /// EnumExtension.GetEnumDescription.
        /// </summary>
        public static string GetTranslationProjectStatus(int statusValue, AssetEnum minAssetsStatus)
        {
            var result = EnumExtension.GetEnumDescription(minAssetsStatus);

            return result;
        }

        /// <summary>
        /// When both import and publish are allowed, a fixed wide list is returned whatever status
        /// is. Otherwise the table entry for status is returned, or null if that status has no
        /// entry.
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

            return GetAllowAssetActions(status);
        }

        public static List<TranslationActionEnum> GetAllowActions(TranslationProject project, AssetEnum minAssetsStatus)
        {
            // The effective status is the larger of the stored Status and minAssetsStatus as
            // integers. For example, Status 3 with a minimum of 6 gives 6.
            var status = project.Status > (int)minAssetsStatus ? project.Status : (int)minAssetsStatus;
            // A publishable project gets the fixed wide list unless the effective status is 5 or
            // 7. In those two cases it falls back to the table.
            if (project.CanPublish && status != 5 && status != 7)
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

            // An integer with no matching AssetEnum entry in the table yields null.
            return GetAllowAssetActions((AssetEnum)status);
        }

        /// <summary>
        /// Returns a new list copied from the table, so callers can change it without touching the
        /// shared arrays.
        /// </summary>
        public static List<TranslationActionEnum> GetAllowAssetActions(AssetEnum status)
        {
            // A missing key gives a default KeyValuePair whose Value is null, and the
            // null-conditional call below passes that null on.
            var translationActions = TranslationActions.FirstOrDefault(t => t.Key.Equals(status)).Value;

            return translationActions?.ToList();
        }

        /// <summary>
        /// Filters editor select options by removing any option whose Value text equals an entry
        /// already present in the restriction list for commerceType. The options are compared with
        /// the whole stored PropertyName, separator and class name included. Any other commerce
        /// type, a missing workspace or a null list returns items unchanged. The Where is lazy and
        /// runs only when the caller enumerates the result.
        /// </summary>
        public static IEnumerable<ISelectItem> GetSelectItems(IEnumerable<ISelectItem> items, CommerceAssetType commerceType)
        {

            // Only the first Workspace child of the root page is consulted; this is null when
            // there is none.
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            List<string> selectedProperties;
            switch (commerceType)
            {
                case CommerceAssetType.NodeContent:
                    selectedProperties = workspace?.GenericNodeRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
                    break;
                case CommerceAssetType.Product:
                    selectedProperties = workspace?.ProductRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
                    break;
                case CommerceAssetType.Package:
                    selectedProperties = workspace?.PackageRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
                    break;
                case CommerceAssetType.Bundle:
                    selectedProperties = workspace?.BundleRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
                    break;
                case CommerceAssetType.Variant:
                    selectedProperties = workspace?.VariantRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
                    break;
                case CommerceAssetType.Catalog:
                    selectedProperties = workspace?.CatalogRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
                    break;
                default:
                    return items;
            }

            if (selectedProperties == null)
            {
                return items;
            }

            return items.Where(p => selectedProperties.All(s => s != p.Value.ToString()));
        }

        #region Additional methods
        /// <summary>
        /// For string-backed properties, returns the serialized form given by SaveData rather than
        /// the typed value. Any other tag returns null, and GetPropertiesList then drops the entry.
        /// </summary>
        private static string GetCustomValue(ContentData page, PropertyData property, string propertyType)
        {
            if (propertyType == "PropertyLongString" || propertyType == "PropertyString")
            {
                return (string)page.Property[property.Name].SaveData(page.Property);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Normalizes a backing property class to PropertyLongString or PropertyString, testing
        /// them in that order. Any other class returns null, which excludes the property.
        /// </summary>
        private static Type ResolveBackingType(Type backingType)
        {
            if (typeof(PropertyLongString).IsAssignableFrom(backingType) || backingType.IsSubclassOf(typeof(PropertyLongString)))
            {
                return typeof(PropertyLongString);
            }
            else if (typeof(PropertyString).IsAssignableFrom(backingType) || backingType.IsSubclassOf(typeof(PropertyString)))
            {
                return typeof(PropertyString);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finding page location for catalog protal
        /// </summary>
        public static string FindLocation(IContentRepository contentRepository, Dictionary<int, IContent> dict, int id)
        {
            // Builds a slash-separated path from the top down by recursing through ParentLink, and
            // stops at an item with an empty ParentLink. Loaded items are cached in dict by
            // content ID, so ancestors shared across calls load only once. For example, Root, then
            // Catalog, then Shoes gives "/Catalog/Shoes", because Root contributes an empty
            // segment.
            string result = string.Empty;

            IContent item;
            if (!dict.ContainsKey(id))
            {
                ContentReference f = new ContentReference(id);
                item = contentRepository.Get<IContent>(f);
                if (item != null)
                {
                    dict.Add(item.ContentLink.ID, item);
                }
            }
            else
            {
                item = dict[id];
            }

            if (item != null)
            {
                // An item named Root adds an empty segment, an item named Content Assets is shown
                // as "For this page", and any other item adds its own name.
                var thisPart = item.Name == "Root" ? string.Empty : item.Name == "Content Assets" ? "For this page" : item.Name;
                if (!ContentReference.IsNullOrEmpty(item.ParentLink))
                {
                    result = FindLocation(contentRepository, dict, item.ParentLink.ID) + "/" + thisPart;
                }
                else
                {
                    result = thisPart;
                }
            }

            return result;
        }

        /// <summary>
        /// This method gets the API access setting, including the access token used for requests to the translation API.
        /// </summary>
        public async static Task<ApiSetting> GetApiAccessSetting(Workspace workspace)
        {
            // Builds an ApiSetting from the workspace credentials, with RestUrl set to the OAuth
            // URL so the token request goes there. It then switches RestUrl to the API URL and
            // fetches providers with the token. The providers are only checked and logged, not
            // returned. The token is stored in AuthProvider. A failure to get a token or providers
            // is logged, and the method carries on.
            GarnoNex.IMyLogger logger = LogHelper.GetLogger();

            //Get api access setting from workspace
            var apiSetting = new ApiSetting()
            {
                Client_Id = workspace.ClientId,
                Client_Secret = workspace.ClientSecret,
                RestUrl = workspace.OAuthRestUrl,
                OAuthRestUrl = workspace.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };


            //Get access token for the translation API
            IContentApiService contentApiService = new ContentApiService(apiSetting);
            // ConfigureAwait(false) lets the code after this await continue without the captured
            // context, so that code must not depend on the request context.
            var accessTokenResponse = await contentApiService.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);


            if (accessTokenResponse == null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
            {
                logger.LogError("GetApiAccessSetting:: Error: Could not get access token");
            }

            // RestUrl is changed from the OAuth URL to the API URL, and a second service is built
            // with the updated setting for the provider call.
            apiSetting.RestUrl = workspace.RestUrl;
            contentApiService = new ContentApiService(apiSetting);
            var accessToken = accessTokenResponse?.AccessToken;


            //Get translation providers
            TranslationProvider providerResult = await contentApiService.GetTranslationProviders(accessToken).ConfigureAwait(false);
            if (providerResult?.Embedded?.Providers == null || providerResult.Embedded.Providers.Count == 0)
            {
                logger.LogError("GetApiAccessSetting:: Error: Could not get provides");
            }

            // Callers read the access token from AuthProvider.
            apiSetting.AuthProvider = accessTokenResponse?.AccessToken;

            return apiSetting;
        }

        /// <summary>
        /// This method gets the translation providers from the translation API.
        /// </summary>
        public async static Task<List<Provider>> GetTranslationProviders(Workspace workspace)
        {
            // Follows the same token flow as GetApiAccessSetting: token from the OAuth URL, then
            // the provider call on the REST URL. It returns the Providers list from the response's
            // Embedded section. Missing tokens and empty provider lists are only logged.
            GarnoNex.IMyLogger logger = LogHelper.GetLogger();

            //Get api access setting from workspace
            var apiSetting = new ApiSetting()
            {
                Client_Id = workspace.ClientId,
                Client_Secret = workspace.ClientSecret,
                RestUrl = workspace.OAuthRestUrl,
                OAuthRestUrl = workspace.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };

            //Get access token for the translation API
            IContentApiService contentApiService = new ContentApiService(apiSetting);
            var accessTokenResponse = await contentApiService.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);

            if (accessTokenResponse == null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
            {
                logger.LogError("GetTranslationProviders:: Error: Could not get access token");
            }

            apiSetting.RestUrl = workspace.RestUrl;
            contentApiService = new ContentApiService(apiSetting);
            var accessToken = accessTokenResponse?.AccessToken;


            //Get translation providers
            TranslationProvider thetranslationProvider = await contentApiService.GetTranslationProviders(accessToken).ConfigureAwait(false);
            if (thetranslationProvider?.Embedded?.Providers == null || thetranslationProvider.Embedded.Providers.Count == 0)
            {
                logger.LogError("GetTranslationProviders:: Error: Could not get provides");
            }

            var result = thetranslationProvider?.Embedded?.Providers;
            if (result == null)
            {
                logger.LogError("GetTranslationProviders:: Error: provides is null");
            }

            return result;
        }

        /// <summary>
        /// This method gets a translation provider by its id from the translation API.
        /// </summary>
        public async static Task<Provider> GetTranslationProviderById(Workspace workspace, string providerId)
        {
            // Follows the same token flow, then fetches the single provider with providerId. It
            // returns null when no token response came back, and returns whatever GetProvider
            // gives otherwise, logging a null result.
            GarnoNex.IMyLogger logger = LogHelper.GetLogger();

            //Get api access setting from workspace
            var apiSetting = new ApiSetting()
            {
                Client_Id = workspace.ClientId,
                Client_Secret = workspace.ClientSecret,
                RestUrl = workspace.OAuthRestUrl,
                OAuthRestUrl = workspace.OAuthRestUrl,
                Grant_Type = "client_credentials"
            };

            //Get access token for the translation API
            IContentApiService contentApiService = new ContentApiService(apiSetting);
            var accessTokenResponse = await contentApiService.GetAccessTokenAuthor2(apiSetting).ConfigureAwait(false);

            if (accessTokenResponse == null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
            {
                logger.LogError("GetTranslationProviders:: Error: Could not get access token");
            }

            apiSetting.RestUrl = workspace.RestUrl;
            contentApiService = new ContentApiService(apiSetting);

            // Only a null response ends the method here. A response with an empty token is logged
            // above and still goes on to GetProvider.
            if (accessTokenResponse == null)
            {
                return null;
            }

            var accessToken = accessTokenResponse.AccessToken;

            //Get translation provider by provider id
            Provider theTranslationProvider = await contentApiService.GetProvider(accessToken, providerId).ConfigureAwait(false);
            if (theTranslationProvider == null)
            {
                logger.LogError("GetTranslationProviderById:: Error: Could not get provide " + providerId);
            }

            return theTranslationProvider;
        }

        public static FenbeRio.EPiServer.Workspace.Models.ConnectorInfo GetConnectorInfo()
        {
            // GetExecutingAssembly is the assembly holding this class, so its title and file
            // version are the values reported. The name joins the current site's name and the
            // assembly title with a hyphen: site "Main" and title "Connector" give
            // "Main-Connector".
            Assembly assembly = Assembly.GetExecutingAssembly();
            var connectorInfo = new FenbeRio.EPiServer.Workspace.Models.ConnectorInfo();
            connectorInfo.ConnectorName = EPiServer.Web.SiteDefinition.Current.Name + "-" + GetAssemblyAttribute<AssemblyTitleAttribute>(assembly).Title;
            connectorInfo.ConnectorVersion = GetAssemblyAttribute<AssemblyFileVersionAttribute>(assembly).Version;
            return connectorInfo;
        }

        private static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            // Returns the first attribute of type T, or null when the assembly has none; casting
            // null to the reference type T succeeds.
            object attribute = assembly.GetCustomAttributes(typeof(T), true).FirstOrDefault();
            return (T)attribute;
        }

        /// <summary>
        /// Get Log Service for save Log
        /// </summary>
        public static FenbeRio.Common.Services.GarvenoLogService GetGarvenoLogService()
        {
            // Resolves a new lookup on every call. The static field at the top of the class calls
            // this once during type initialization.
            FenbeRio.Common.Services.GarvenoLogService garvenoLogService = ServiceLocator.Current.GetInstance<FenbeRio.Common.Services.GarvenoLogService>();
            return garvenoLogService;
        }


        /// <summary>
        /// Create log
        /// </summary>
        public static void SaveGarveNoLog(TranslationProject translationProject, string methodName, string logType)
        {
            // Each entry gets a new GUID as its Id. ProjectId is the project's content ID as text
            // and the message is the project's ErrorMessage, so the project's ContentLink must be
            // set.
            FenbeRio.Common.Services.GarvenoLogService logService = ServiceLocator.Current.GetInstance<FenbeRio.Common.Services.GarvenoLogService>();
            var garvenoLog = new FenbeRio.Common.Domain.GarvenoLog()
            {
                Id = Guid.NewGuid(),
                ProjectId = translationProject.ContentLink.ID.ToString(),
                ProjectName = translationProject.Name,
                Procedure = methodName,
                EventType = logType,
                LogMessage = translationProject.ErrorMessage
            };

            logService.SaveGarvenoLog(garvenoLog);
        }

        /// <summary>
        /// Create log
        /// </summary>
        public static void SaveGarveNoLog(string projectId, string projectName, string assetId, string methodName, string eventType, string logMessage)
        {
            // Stores the given values as they are, with a new GUID as the entry Id. This overload
            // also records the asset ID.
            FenbeRio.Common.Services.GarvenoLogService logService = ServiceLocator.Current.GetInstance<FenbeRio.Common.Services.GarvenoLogService>();
            var garvenoLog = new FenbeRio.Common.Domain.GarvenoLog()
            {
                Id = Guid.NewGuid(),
                ProjectId = projectId,
                ProjectName = projectName,
                AssetId = assetId,
                Procedure = methodName,
                EventType = eventType,
                LogMessage = logMessage
            };

            logService.SaveGarvenoLog(garvenoLog);
        }

        public static string CreateId()
        {
            // Uses the default Guid format: 32 hex digits with four hyphens, 36 characters in all.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Reads the whole stream into an array of exactly the right size. A seekable stream is
        /// read from the start and its original position is restored afterwards. A stream that
        /// cannot seek is read from its current position.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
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

                // Each Read fills the unused tail of the buffer, starting at totalBytesRead.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is full, one extra byte is read to tell the end of the
                    // stream from a buffer that is exactly full. For a 4096-byte stream, ReadByte
                    // returns -1, the next Read asks for zero bytes and gets 0, and the buffer is
                    // returned as it is. For a 5000-byte stream, the buffer doubles to 8192, takes
                    // the extra byte, and is then trimmed.
                    if (totalBytesRead == readBuffer.Length)
                    {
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

                // The result is copied into a shorter array only when the buffer was not filled
                // exactly.
                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Runs even when a read throws, so the caller's stream position is restored on
                // both success and failure.
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        #endregion
    }
}
