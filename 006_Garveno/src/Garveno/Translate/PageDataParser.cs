/*
 * Builds send models for the items of a translation project, one set per target language, and
 * saves a TranslationProjectAsset map for each item it handles. GetAssetsFromProject gathers items
 * from the project's content area and its semicolon-separated commerce IDs, loads each item's
 * newest saved version in its language, and calls StoreAssetMap before any model is built. The
 * model comes from GetProjectAssetModel or, when individual asset handling is on, from
 * GetLegacyProjectAssetModel, which also writes the item into a wrapped XML file through
 * SerializeIndividualAsset. Both paths use ProcessAsset, which makes the same block, page or
 * commerce node choice that the XML writer makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Editor;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using Garveno.Translate.Extensions;
using Garveno.Translate.Xml;
using FenbeRio.EPiServer.Workspace.Helpers;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.Workspace.Helpers;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
    public class PageDataParser
    {
        private readonly IContentRepository _contentRepository;
        private readonly BuildHelper _buildHelper;
        /// <summary>
        /// Language mapping XML passed to LanguageMapping.Get to turn a CMS language name into the
        /// code stored on the asset map and sent.
        /// </summary>
        private readonly string _languageMappingXml;
        private readonly Injected<ILogger<PageDataParser>> _logger;
        private XmlSerializer _pageSerializer;
        private XmlSerializer _blockSerializer;
        private XmlSerializer _commerceNodeSerializer;
        /// <summary>
        /// Shared by every instance; SerializeIndividualAsset uses it to write each wrapped XML
        /// file.
        /// </summary>
        private static XmlSerializer _wrappedAssetSerializer;

        public PageDataParser(IContentRepository contentRepository, BuildHelper buildHelper, string languageMappingXml)
        {
            // The wrapped serializer is static and is built by the first constructor call, so one
            // serializer is shared by all instances.
            if (_wrappedAssetSerializer == null)
                _wrappedAssetSerializer = new XmlSerializer(typeof(Xml.TranslationProject), new Type[] { typeof(Xml.Information), typeof(Xml.TargetLanguages), typeof(Xml.GenericString[]), typeof(Xml.Page), typeof(Xml.Page[]), typeof(Xml.CommerceNode), typeof(Xml.Block), typeof(Xml.Block[]), typeof(Xml.Link), typeof(Xml.Link[]), typeof(XmlCDataSection) });

            _contentRepository = contentRepository;
            _buildHelper = buildHelper;
            _languageMappingXml = languageMappingXml;
            _pageSerializer = new XmlSerializer(typeof(Xml.Page), new Type[] { typeof(Xml.GenericString[]), typeof(Xml.Block), typeof(Xml.Block[]), typeof(Xml.Link), typeof(Xml.Link[]), typeof(XmlCDataSection) });
            _commerceNodeSerializer = new XmlSerializer(typeof(Xml.CommerceNode), new Type[] { typeof(Xml.GenericString[]), typeof(Xml.Block), typeof(Xml.Block[]), typeof(Xml.Link), typeof(Xml.Link[]), typeof(XmlCDataSection) });
            _blockSerializer = new XmlSerializer(typeof(Xml.Block), new Type[] { typeof(Xml.GenericString[]), typeof(Xml.Block), typeof(Xml.Block[]), typeof(Xml.Link), typeof(Xml.Link[]), typeof(XmlCDataSection) });
        }

        private void AddGetaContentToList(List<IContent> contents, LanguageSelector sourceLanguageSelector)
        {
        }

        /// <summary>
        /// Returns models in target-language order, then item order. Each handled item also gets a
        /// TranslationProjectAsset that is saved under the project and added to its Assets area, so
        /// a second call stores a second set. An exception while building a model stops the whole
        /// run, and asset maps saved before it stay saved.
        /// </summary>
        public List<SendProjectAssetModel> GetAssetsFromProject(
            Workspace workspace,
            TranslationProject translationProject,
            bool UseIndividualAssetHandling)
        {
            List<SendProjectAssetModel> result = new List<SendProjectAssetModel>();

            var sourceLanguageSelector = new LanguageSelector(translationProject.SourceLanguage);
            List<IContent> contents = new List<IContent>();

            // Items are loaded in the source language. Null results are logged and skipped in the
            // loop below.
            if (translationProject.Content != null)
                contents = translationProject.Content.Items.Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector)).ToList();

            if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
            {
                // Entries that do not parse as a positive number are skipped, including the empty
                // entry left by a trailing ';'. For "15;;abc;7", only 15 and 7 are loaded.
                foreach (var commerceId in translationProject.CommerceContentIds.Split(';'))
                {
                    if (long.TryParse(commerceId, out long commerceIdValue) && commerceIdValue > 0)
                    {
                        var commerceContentReference = new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId));
                        contents.Add(_contentRepository.Get<IContent>(commerceContentReference, sourceLanguageSelector));
                    }
                }
            }
            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            // Each comma-separated target language gets its own duplicate set, so one item yields
            // a model for every language.
            foreach (var targetLanguage in translationProject.TargetLanguages.Split(','))
            {
                Dictionary<string, string> added = new Dictionary<string, string>();
                foreach (var content in contents.AsEnumerable())
                {
                    if (content == null)
                    {
                        // A null item is skipped and the run goes on. The project's ErrorMessage
                        // keeps only the latest such message.
                        var message = $"Project: {translationProject.Pages} has asset not existing at language: {sourceLanguageSelector.LanguageBranch}";
                        MicrosoftLogger.LogErrorLion(_logger.Service, message);
                        translationProject.ErrorMessage = message;
                        continue;
                    }
                    // Items from a content provider get a "c" prefix and their provider name, so
                    // page 12 and provider item 12 have different keys.
                    var Key = string.IsNullOrEmpty(content.ContentLink.ProviderName) ? content.ContentLink.ID.ToString() : "c" + content.ContentLink.ProviderName + ":" + content.ContentLink.ID.ToString();
                    // An item already recorded for this target language is skipped, so an item
                    // listed twice gives only one asset in that language.
                    if (added.Keys.Contains(Key) && added.Values.Contains(content.ContentLink.ProviderName))
                    {
                        continue;
                    }
                    // Picks the most recently saved version in the loaded item's language branch,
                    // which need not be the published one. First throws if that language has no
                    // version. The properties sent come from this version, not from the item
                    // loaded above.
                    ContentReference contentReference = contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved).First(x => x.LanguageBranch == content.LanguageBranch()).ContentLink;
                    IContent contentClone = _contentRepository.Get<IContent>(contentReference);

                    List<ContentReference> referencedContentList = new List<ContentReference>();
                    // Collects the property list sent for translation from the chosen version. The
                    // source-language ID is passed as the item ID.
                    List<PagePropertiesProperty> pageProperties = ConnectorHelper.GetPropertiesList(
                        workspace,
                        contentClone as EPiServer.Core.ContentData,
                        content.ContentLink.ID,
                        sourceLanguageSelector,
                        referencedContentList);
                    // Each call makes a fresh ID, so the same item gets a different asset ID in
                    // each target language. This ID names the asset map and is sent as
                    // TargetNativeAssetID.
                    var assetId = Guid.NewGuid().ToString("D").ToLower();
                    int[] referringContent = new int[0];
                    int[] referencedContent = new int[0];
                    // Only blocks record who uses them: the owner ID of each reference to the
                    // block. Pages and commerce items keep an empty array, which is stored as an
                    // empty string.
                    if (contentClone is BlockData)
                    {
                        referringContent = _contentRepository.GetReferencesToContent(contentClone.ContentLink, false)
                        .ToList().Select(rc => rc.OwnerID.ID).ToArray();
                    }
                    // IDs of the content this item references. They are stored comma-joined on the
                    // map and sent back as IncludedBlockIds.
                    referencedContent = TreeStoreHelper.GetReferencedContent(contentClone, _contentRepository, sourceLanguageSelector, new List<ContentReference>()).Select(cr => cr.ID).ToArray();

                    // The map is saved before the model is built, so it exists even if building
                    // fails below.
                    var assetMap = StoreAssetMap(
                        translationProject,
                        contentClone.ContentLink,
                        targetLanguage,
                        assetId,
                        new List<String>(),
                        referringContent,
                        referencedContent);

                    // Prevent duplecats in the job
                    added.Add(Key, contentClone.ContentLink.ProviderName);
                    try
                    {
                        // Content without a positive ID gets an asset map but no send model.
                        if (contentClone.ContentLink?.ID > 0)
                        {
                            SendProjectAssetModel sendProjectAssetModel = null;
                            // Individual handling adds FileBytes with one wrapped XML file per
                            // asset and sets TargetLanguage. The other path leaves the file out
                            // and sets TargetLanguages instead.
                            if (UseIndividualAssetHandling)
                            {
                                sendProjectAssetModel = GetLegacyProjectAssetModel(
                                    translationProject,
                                    contentClone,
                                    contentClone.Name,
                                    targetLanguage,
                                    pageProperties,
                                    assetId,
                                    assetMap,
                                    contentClone is BlockData);
                            }
                            else
                            {
                                sendProjectAssetModel = GetProjectAssetModel(
                                    translationProject,
                                    contentClone,
                                    contentClone.Name,
                                    targetLanguage,
                                    pageProperties,
                                    assetId,
                                    assetMap,
                                    contentClone is BlockData);
                            }
                            result.Add(sendProjectAssetModel);
                        }
                    }
                    catch (Exception ex)
                    {
                        var message = "Could not process asset: " + content.Name + "(" + content.ContentLink.ID.ToString() + ")";
                        MicrosoftLogger.LogErrorLion(_logger.Service, message);
                        // The original exception is kept as the inner exception. The rethrow ends
                        // processing of all remaining items and languages.
                        throw new Exception(message, ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a send model with no file content: the asset's DTO, which the grouped file is made
        /// from, and the IDs stored in its asset map.
        /// </summary>
        private SendProjectAssetModel GetProjectAssetModel(
            TranslationProject translationProject,
            IContent content,
            string contentName,
            string targetLanguage,
            List<PagePropertiesProperty> pageProperties,
            string assetId,
            TranslationProjectAsset assetMap,
            bool isBlock = false)
        {

            SendProjectAssetModel result = new SendProjectAssetModel();
            result.Asset = ProcessAsset(translationProject, content, contentName, pageProperties, isBlock, assetMap);
            // CmsJobId is the item's own ID as text, while CmsAssetId is the ID of the saved asset
            // map.
            result.CmsJobId = content.ContentLink.ID.ToString();
            result.CmsAssetId = assetMap.ContentLink.ID;
            result.Name = contentName;
            result.TargetNativeAssetID = assetMap.AssetID;
            // A one-element array holding the mapped code, since each model covers a single target
            // language.
            result.TargetLanguages = new string[] { LanguageMapping.Get(targetLanguage, _languageMappingXml) };

            return result;
        }

        /// <summary>
        /// Builds the DTO for one item: a Block when isBlock is set, otherwise a Page for content
        /// with no provider name and a CommerceNode for provider content. Only pages get a URL
        /// segment and a public URL. Each URL that is relative is prefixed with the item's site
        /// URL, and an absolute one is kept as it is.
        /// </summary>
        private Xml.IAssetDtoType ProcessAsset(
            TranslationProject translationProject,
            IContent content,
            string contentName,
            List<PagePropertiesProperty> pageProperties,
            bool isBlock,
            TranslationProjectAsset assetMap)
        {
            var baseUrl = UrlHelper.GetSiteThroughIContent(content);

            if (isBlock)
            {
                var editUrl = PageEditing.GetEditUrl(content.ContentLink);
                // IncludedBlockIds splits the map's comma-joined IDs back apart, so "5,9" gives
                // ["5","9"] and an empty string gives a single empty entry.
                return new Block
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    Properties = new PageProperties { Property = pageProperties?.ToArray() },
                    IncludedBlockIds = assetMap.ReferencedContent?.Split(','),
                    InternalUrl = UrlHelper.IsAbsoluteUrl(editUrl) ? editUrl : baseUrl + editUrl
                };
            }

            if (string.IsNullOrEmpty(content.ContentLink.ProviderName))
            {
                var externalUrl = ServiceLocator.Current.GetInstance<IUrlResolver>().GetUrl(content.ContentLink);
                var internalUrl = PageEditing.GetEditUrl(content.ContentLink);

                // UrlSegment holds the page's URL segment, or an empty string for non-page
                // content, together with whether the project asks for URL translation.
                return new Page
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    UrlSegment = new UrlSegmentProperty
                    {
                        Data = content is PageData pageData ? pageData.URLSegment : string.Empty,
                        Translate = translationProject.IsTranslateUrl
                    },
                    Properties = new PageProperties { Property = pageProperties?.ToArray() },
                    IncludedBlockIds = assetMap.ReferencedContent?.Split(','),
                    InternalUrl = UrlHelper.IsAbsoluteUrl(internalUrl) ? internalUrl : baseUrl + internalUrl,
                    ExternalUrl = UrlHelper.IsAbsoluteUrl(externalUrl) ? externalUrl : baseUrl + externalUrl
                };
            }
            else
            {
                var editUrl = PageEditing.GetEditUrl(content.ContentLink);
                return new CommerceNode
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    Properties = new PageProperties { Property = pageProperties?.ToArray() },
                    IncludedBlockIds = assetMap.ReferencedContent?.Split(','),
                    InternalUrl = UrlHelper.IsAbsoluteUrl(editUrl) ? editUrl : baseUrl + editUrl
                };
            }
        }

        private SendProjectAssetModel GetLegacyProjectAssetModel(
            TranslationProject translationProject,
            IContent content,
            string contentName,
            string targetLanguage,
            List<PagePropertiesProperty> pageProperties,
            string assetId,
            TranslationProjectAsset assetMap,
            bool isBlock = false)
        {
            // The XML is written to a string first and then encoded as UTF-8 without a byte order
            // mark. ProcessAsset still supplies the DTO alongside the file.
            Utf8StringWriter stringWriter = new Utf8StringWriter();
            SerializeIndividualAsset(translationProject, content, contentName, targetLanguage, pageProperties, isBlock, stringWriter, assetMap);

            var fileBytes = new UTF8Encoding(false).GetBytes(stringWriter.ToString());
            return new SendProjectAssetModel()
            {
                Asset = ProcessAsset(translationProject, content, contentName, pageProperties, isBlock, assetMap),
                FileBytes = fileBytes,
                CmsJobId = content.ContentLink.ID.ToString(),
                CmsAssetId = assetMap.ContentLink.ID,
                Name = contentName,
                TargetNativeAssetID = assetMap.AssetID,
                TargetLanguage = LanguageMapping.Get(targetLanguage, _languageMappingXml)
            };
        }

        /// <summary>
        /// Writes one wrapped translation project document holding a single asset, plus the source
        /// and target language and the SEO flag as "Yes" or "No". It uses the same three-way choice
        /// as ProcessAsset, but the block variant carries no IncludedBlockIds and no variant
        /// carries URLs.
        /// </summary>
        private void SerializeIndividualAsset(
            TranslationProject translationProject,
            IContent content,
            string contentName,
            string targetLanguage,
            List<PagePropertiesProperty> pageProperties,
            bool isBlock,
            Utf8StringWriter stringWriter,
            TranslationProjectAsset assetMap)
        {
            var translationProjectXml = new Xml.TranslationProject()
            {
                NameElement = translationProject.Name,
                Information = new Information()
                {
                    SourceLanguage = translationProject.SourceLanguage,
                    TargetLanguage = targetLanguage,
                    SEOTranslation = translationProject.SEOTranslation ? "Yes" : "No",
                }
            };

            // Mapping an empty prefix to an empty namespace stops the serializer from adding its
            // default xsi and xsd declarations to the root element.
            XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
            xmlSerializerNamespaces.Add(string.Empty, string.Empty);
            if (isBlock)
            {
                var blockAsset = new Block()
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    Properties = new PageProperties()
                    {
                        Property = pageProperties == null ? null : pageProperties.ToArray()
                    }
                };
                translationProjectXml.BlockAssets = new Block[] { blockAsset };
                _wrappedAssetSerializer.Serialize(stringWriter, translationProjectXml, xmlSerializerNamespaces);
                return;
            }

            var providerName = content.ContentLink.ProviderName;
            if (string.IsNullOrEmpty(providerName))
            {
                var pageAsset = new Xml.Page()
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    UrlSegment = new UrlSegmentProperty
                    {
                        Data = content is PageData pageData ? pageData.URLSegment : string.Empty,
                        Translate = translationProject.IsTranslateUrl
                    },
                    Properties = new PageProperties()
                    {
                        Property = pageProperties == null ? null : pageProperties.ToArray()
                    },
                    IncludedBlockIds = assetMap.ReferencedContent?.Split(',')
                };
                translationProjectXml.PageAssets = new Xml.Page[] { pageAsset };
                _wrappedAssetSerializer.Serialize(stringWriter, translationProjectXml, xmlSerializerNamespaces);
                return;
            }
            var commerceAsset = new Xml.CommerceNode()
            {
                Id = content.ContentLink.ID,
                Name = contentName,
                Properties = new PageProperties()
                {
                    Property = pageProperties == null ? null : pageProperties.ToArray()
                },
                IncludedBlockIds = assetMap.ReferencedContent?.Split(',')
            };
            translationProjectXml.CommerceNodeAssets = new CommerceNode[] { commerceAsset };
            _wrappedAssetSerializer.Serialize(stringWriter, translationProjectXml, xmlSerializerNamespaces);
        }

        /// <summary>
        /// Creates and saves the map that records one item in one target language, as a child of
        /// the project in the master language. The asset ID doubles as the map's name.
        /// </summary>
        private TranslationProjectAsset StoreAssetMap(TranslationProject translationProject, ContentReference contentReference, string targetLanguage, string assetId, IList<String> referredAssets, int[] referringContent, int[] referencedContent)
        {
            var assetMap = _contentRepository.GetDefault<TranslationProjectAsset>(translationProject.ContentLink, _buildHelper.GetMasterLanguage());
            assetMap.ItemRef = contentReference;
            // TargetLanguage holds the mapped code, while EPiServerTargetLanguage keeps the CMS
            // language name as given.
            assetMap.TargetLanguage = LanguageMapping.Get(targetLanguage, _languageMappingXml); ;
            assetMap.EPiServerTargetLanguage = targetLanguage;
            assetMap.AssetID = assetId;
            assetMap.Name = assetMap.AssetID;
            // Arrays become comma-joined strings: [5, 9] becomes "5,9", and an empty array becomes
            // an empty string.
            assetMap.ReferencedAssets = string.Join(",", referredAssets.AsEnumerable().ToList());
            assetMap.ReferencingContent = string.Join(",", referringContent);
            assetMap.ReferencedContent = string.Join(",", referencedContent);
            assetMap.AssetStatus = AssetEnum.Sending;
            MicrosoftLogger.LogInfoLion(_logger.Service, $"Store translation asset: {assetId}, contentId: {contentReference.ID}");
            // The required access level is NoAccess, so the save does not depend on the current
            // user's rights.
            _contentRepository.Save(assetMap, SaveAction.Default, AccessLevel.NoAccess);
            // add TranslationProjectAsset to assets ContentArea of TranslationProject
            if (translationProject.Assets == null)
                translationProject.Assets = new ContentArea();
            // The reference is added only to the in-memory project, which is not saved here.
            translationProject.Assets.Items.Add(new ContentAreaItem
            {
                ContentLink = assetMap.ContentLink
            });
            return assetMap;
        }
    }
}
