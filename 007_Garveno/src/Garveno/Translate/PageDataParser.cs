/*
 * Turns the content items listed in a translation project into outgoing asset models, one for each
 * item and each target language. GetAssetsFromProject loads the project's content links and its
 * semicolon-separated commerce node IDs in the source language. For each comma-separated target
 * language, it takes each item's newest saved version in its own language and gathers that
 * version's properties and referenced content. StoreAssetMap then saves a TranslationProjectAsset
 * map for the item before the model is built. ProcessAsset shapes the payload as a Block, Page or
 * CommerceNode. The legacy path also serializes the same shape, wrapped in a TranslationProject
 * XML document, to UTF-8 bytes. Every saved map is appended to the project's Assets area in
 * memory, but the project itself is not saved here.
 */
using GarnoNex;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Editor;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using FenbeRio.Api;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.Models;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using Garveno.Translate.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Garveno.Translate
{
    /// <summary>
    /// Builds translation payloads and persists one asset map for each item and language. The maps
    /// link each CMS item to the asset sent out for translation.
    /// </summary>
    public class PageDataParser
    {
        private readonly IContentRepository _contentRepository;
        private readonly BuildHelper _buildHelper;
        /// <summary>
        /// Mapping handed to LanguageMapping.Get to turn a CMS language branch into the language
        /// code placed on asset models and asset maps.
        /// </summary>
        private readonly string _languageMappingXml;
        private readonly IMyLogger _logger;

        /// <summary>
        /// Known types used for serialization
        /// </summary>
        private readonly XmlSerializer _pageSerializer;

        private readonly XmlSerializer _blockSerializer;
        private readonly XmlSerializer _commerceNodeSerializer;
        /// <summary>
        /// Static, so it is shared by all instances and replaced by each constructor call.
        /// SerializeIndividualAsset uses it to write the whole TranslationProject wrapper.
        /// </summary>
        private static XmlSerializer _wrappedAssetSerializer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contentRepository">ContentRepository</param>
        /// <param name="buildHelper">BuildHelper</param>
        /// <param name="languageMappingXml">languageMappingXml</param>
        /// <param name="logger">IMyLogger</param>
        public PageDataParser(IContentRepository contentRepository, BuildHelper buildHelper, string languageMappingXml, IMyLogger logger)
        {
            // The extra types tell XmlSerializer which concrete types can appear inside the
            // wrapper, so arrays of pages, blocks, links and CDATA sections can be written.
            _wrappedAssetSerializer = new XmlSerializer(typeof(TranslationProject), new Type[] { typeof(Information), typeof(TargetLanguages), typeof(GenericString[]), typeof(Page), typeof(Page[]), typeof(CommerceNode), typeof(Block), typeof(Block[]), typeof(Link), typeof(Link[]), typeof(XmlCDataSection) });
            _contentRepository = contentRepository;
            _buildHelper = buildHelper;
            _languageMappingXml = languageMappingXml;
            _logger = logger;
            _pageSerializer = new XmlSerializer(typeof(Page), new Type[] { typeof(GenericString[]), typeof(Block), typeof(Block[]), typeof(Link), typeof(Link[]), typeof(XmlCDataSection) });
            _commerceNodeSerializer = new XmlSerializer(typeof(CommerceNode), new Type[] { typeof(GenericString[]), typeof(Block), typeof(Block[]), typeof(Link), typeof(Link[]), typeof(XmlCDataSection) });
            _blockSerializer = new XmlSerializer(typeof(Block), new Type[] { typeof(GenericString[]), typeof(Block), typeof(Block[]), typeof(Link), typeof(Link[]), typeof(XmlCDataSection) });
        }

        /// <summary>
        /// Gathers assets from a TranslationProject
        /// </summary>
        /// <param name="translationProject">TranslationProject</param>
        /// <param name="workspace">Workspace</param>
        /// <param name="UseIndividualAssetHandling">Bool, if asset should be handled by it self</param>
        /// <returns>A list of SendProjectAssetModel</returns>
        public List<SendProjectAssetModel> GetAssetsFromProject(Workspace workspace, TranslationProject translationProject, bool UseIndividualAssetHandling)
        {
            var models = new List<SendProjectAssetModel>();

            // Both the initial loads and the property gathering below read through this
            // source-language selector.
            var sourceLanguageSelector = new LanguageSelector(translationProject.SourceLanguage);

            var contentReferenceList = new List<IContent>();

            // With no Content area the list stays empty, and only commerce IDs can add items.
            if (translationProject.Content != null)
            {
                // Items with an empty link are dropped before loading.
                contentReferenceList = translationProject.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
               .Select(x => _contentRepository.Get<IContent>(x.ContentLink, sourceLanguageSelector)).ToList();
            }

            if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
            {
                // For example, "12;abc;0;3000000000" loads only node 12: "abc" fails to parse, 0
                // fails the positive check, and 3000000000 exceeds int.MaxValue, which would
                // otherwise overflow Convert.ToInt32.
                foreach (string commerceNodeCode in translationProject.CommerceContentIds.Split(';'))
                {
                    long nodeCode;
                    bool parsed = long.TryParse(commerceNodeCode, out nodeCode);
                    if (parsed && nodeCode > 0 && nodeCode <= int.MaxValue)
                    {
                        var commerceHelper = new CommerceHelper();
                        var contentRef = commerceHelper.GetContentReference(Convert.ToInt32(commerceNodeCode));

                        contentReferenceList.Add(_contentRepository.Get<IContent>(contentRef, sourceLanguageSelector));
                    }
                }
            }

            // Resolved once and reused for every item and language.
            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            // Each target language is handled separately with its own processedList, so the same
            // item gets one asset and one asset map per language. For example, "de,fr" yields two
            // of each per item.
            foreach (var targetLanguage in translationProject.TargetLanguages.Split(','))
            {
                var processedList = new Dictionary<string, string>();
                foreach (var content in contentReferenceList.AsEnumerable())
                {
                    // A missing item is logged, written to the project's ErrorMessage and saved to
                    // the log store, then skipped so the remaining items still go out.
                    if (content == null)
                    {
                        var error = $"Project: {translationProject.Pages} has asset not existing at language: {sourceLanguageSelector.LanguageBranch}";
                        _logger.LogError(error);
                        translationProject.ErrorMessage = error;
                        ConnectorHelper.SaveGarveNoLog(translationProject, "GetAssetsFromProject", Level.Error.ToString());
                        continue;
                    }

                    // Local content is keyed by its bare ID, such as "42". Provider content is
                    // keyed as "c" + provider + ":" + ID, so ID 42 from provider "p" gives "cp:42"
                    // and does not clash with local ID 42.
                    var contentId = string.IsNullOrEmpty(content.ContentLink.ProviderName) ? content.ContentLink.ID.ToString() : "c" + content.ContentLink.ProviderName + ":" + content.ContentLink.ID.ToString();

                    // An item is processed unless its key is already recorded for this language
                    // and its provider name already appears among the recorded provider names.
                    if (!processedList.Keys.Contains(contentId) ||
                        !processedList.Values.Contains(content.ContentLink.ProviderName))
                    {
                        // Picks the most recently saved version in the item's own language branch,
                        // so that version is what gets sent. First throws if that branch has no
                        // version, and because this call is outside the try below, that failure is
                        // not logged here.
                        var contentVersion = contentVersionRepository.List(content.ContentLink).OrderByDescending(y => y.Saved)
                                           .First(x => x.LanguageBranch == content.LanguageBranch()).ContentLink;

                        var localizedContent = _contentRepository.Get<IContent>(contentVersion);

                        var referencedBlocks = new List<ContentReference>();
                        // Properties are read from the chosen version, with the item's ID and the
                        // source selector passed along.
                        var pageProperties = ConnectorHelper.GetPropertiesList(workspace, localizedContent as ContentData, content.ContentLink.ID, sourceLanguageSelector, referencedBlocks, string.Empty);
                        // A fresh lowercase GUID for each item and language. It becomes the asset
                        // map's AssetID and Name and the model's TargetNativeAssetID.
                        var assetId = Guid.NewGuid().ToString().ToLower();

                        int[] referencingContent = new int[0];

                        int[] referencedContent = new int[0];

                        // Only blocks record which content references them. For pages and commerce
                        // nodes the array stays empty and is stored as an empty string.
                        if (localizedContent is BlockData)
                        {
                            referencingContent = _contentRepository.GetReferencesToContent(localizedContent.ContentLink, false).ToList().Select(rc => rc.OwnerID.ID).ToArray();
                        }

                        // Referenced content IDs are collected for every kind of item.
                        // StoreAssetMap joins them as "3,7", and ProcessAsset later splits them
                        // back into IncludedBlockIds.
                        referencedContent = TreeStoreHelper.GetReferencedContent(localizedContent, _contentRepository, sourceLanguageSelector, new List<ContentReference>()).Select(cr => cr.ID).ToArray();

                        // Store the link between the original content cms item and the content of the translation project for auto-import of translated assets
                        var assetMap = StoreAssetMap(translationProject, localizedContent.ContentLink, targetLanguage, assetId, new List<string>(), referencingContent, referencedContent);

                        processedList.Add(contentId, localizedContent.ContentLink.ProviderName);
                        try
                        {
                            // The asset map has already been saved, but a model is built only when
                            // the content has a positive ID.
                            if (localizedContent.ContentLink?.ID > 0)
                            {
                                SendProjectAssetModel model = null;
                                // The legacy model carries serialized file bytes and a single
                                // TargetLanguage. The other model sets TargetLanguages to a
                                // one-element array.
                                if (UseIndividualAssetHandling == true)
                                {
                                    model = GetLegacyProjectAssetModel(translationProject, localizedContent, localizedContent.Name, targetLanguage, pageProperties, assetId, assetMap, localizedContent is BlockData);
                                }
                                else
                                {
                                    model = GetProjectAssetModel(translationProject, localizedContent, localizedContent.Name, targetLanguage, pageProperties, assetId, assetMap, localizedContent is BlockData);
                                }
                                models.Add(model);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and rethrown wrapped, which aborts the whole
                            // call: no models are returned, and asset maps saved so far stay
                            // saved.
                            var localizedTextError = "Could not process asset: " + content.Name + "(" + content.ContentLink.ID.ToString() + ")";
                            _logger.LogError(localizedTextError);
                            ConnectorHelper.SaveGarveNoLog(translationProject.ContentLink.ID.ToString(), translationProject.Name, assetId, "GetAssetsFromProject", Level.Error.ToString(), $"{localizedTextError}: {ex}");

                            throw new Exception(localizedTextError, ex);
                        }
                    }
                }
            }

            return models;
        }

        /// <summary>
        /// CmsJobId is the content's ID as text, and CmsAssetId is the ID of the asset map saved
        /// for it.
        /// </summary>
        private SendProjectAssetModel GetProjectAssetModel(TranslationProject translationProject, IContent content, string contentName, string targetLanguage, List<PagePropertiesProperty> pageProperties, string assetId, TranslationProjectAsset assetMap, bool isBlock = false)
        {
            var projectAssetModel = new SendProjectAssetModel();
            projectAssetModel.Asset = ProcessAsset(translationProject, content, contentName, pageProperties, isBlock, assetMap);
            projectAssetModel.CmsJobId = content.ContentLink.ID.ToString();
            projectAssetModel.CmsAssetId = assetMap.ContentLink.ID;
            projectAssetModel.Name = contentName;
            projectAssetModel.TargetNativeAssetID = assetMap.AssetID;
            projectAssetModel.TargetLanguages = new[] { LanguageMapping.Get(targetLanguage, _languageMappingXml) };
            return projectAssetModel;
        }

        private IAssetDtoType ProcessAsset(TranslationProject translationProject, IContent content, string contentName, List<PagePropertiesProperty> pageProperties, bool isBlock, TranslationProjectAsset assetMap)
        {
            // Site root used as a prefix whenever an edit or public URL comes back relative.
            string siteUrl = content.GetSiteThroughIContent();

            // Blocks carry only an edit URL, not a public one.
            if (isBlock == true)
            {
                var editUrl = PageEditing.GetEditUrl(content.ContentLink);
                Block block = new Block();
                block.Id = content.ContentLink.ID;
                block.Name = contentName;
                block.Properties = new PageProperties { Property = pageProperties?.ToArray() };
                block.IncludedBlockIds = assetMap.ReferencedContent?.Split(new char[] { ',' });
                // A relative edit URL such as "/edit/5" becomes siteUrl + "/edit/5". An absolute
                // one is kept as it is.
                block.InternalUrl = editUrl.IsAbsoluteUrl() ? editUrl : siteUrl + editUrl;

                return block;
            }

            Page page;
            // Content without a provider name is treated as a page. Any provider-backed content
            // that is not a block falls through to the commerce node shape.
            if (string.IsNullOrEmpty(content.ContentLink.ProviderName))
            {
                var url = ServiceLocator.Current.GetInstance<UrlResolver>().GetUrl(content.ContentLink);
                var editUrl = PageEditing.GetEditUrl(content.ContentLink);
                page = new Page();
                page.Id = content.ContentLink.ID;
                page.Name = contentName;
                // Only PageData has a URL segment to offer; other content sends an empty one. The
                // project decides whether the segment is translated.
                page.UrlSegment = new UrlSegmentProperty
                {
                    Data = content is PageData ? ((PageData)content).URLSegment : string.Empty,
                    Translate = translationProject.IsTranslateUrl
                };
                page.Properties = new PageProperties { Property = pageProperties?.ToArray() };
                page.IncludedBlockIds = assetMap.ReferencedContent?.Split(new char[] { ',' });
                page.InternalUrl = editUrl.IsAbsoluteUrl() ? editUrl : siteUrl + editUrl;
                // Pages also get their public URL, made absolute in the same way as the edit URL.
                page.ExternalUrl = url.IsAbsoluteUrl() ? url : siteUrl + url;
                return page;
            }

            // Commerce nodes get only the edit URL.
            var commerceEditUrl = PageEditing.GetEditUrl(content.ContentLink);
            CommerceNode commerceNode = new CommerceNode();
            commerceNode.Id = content.ContentLink.ID;
            commerceNode.Name = contentName;
            commerceNode.Properties = new PageProperties { Property = pageProperties?.ToArray() };
            commerceNode.IncludedBlockIds = assetMap.ReferencedContent?.Split(new char[] { ',' });
            commerceNode.InternalUrl = commerceEditUrl.IsAbsoluteUrl() ? commerceEditUrl : siteUrl + commerceEditUrl;

            return commerceNode;
        }

        private SendProjectAssetModel GetLegacyProjectAssetModel(TranslationProject translationProject, IContent content, string contentName, string targetLanguage, List<PagePropertiesProperty> pageProperties, string assetId, TranslationProjectAsset assetMap, bool isBlock = false)
        {
            // The same shape chosen in ProcessAsset is also written as a standalone
            // TranslationProject XML document, and its text is turned into the file bytes.
            var stringWriter = new FenbeRio.Workspace.Helpers.Utf8StringWriter();
            SerializeIndividualAsset(translationProject, content, contentName, targetLanguage, pageProperties, isBlock, stringWriter, assetMap);
            string xmlString = stringWriter.ToString();
            var utf8WithoutBom = new UTF8Encoding(false); //set the encoding to utf-8 without the byte order mark
            byte[] fileBytes = utf8WithoutBom.GetBytes(xmlString);

            var projectAssetModel = new SendProjectAssetModel();

            // The structured Asset is filled in just as in GetProjectAssetModel, so both paths
            // carry it.
            projectAssetModel.Asset = ProcessAsset(translationProject, content, contentName, pageProperties, isBlock, assetMap);
            projectAssetModel.FileBytes = fileBytes;
            projectAssetModel.CmsJobId = content.ContentLink.ID.ToString();
            projectAssetModel.CmsAssetId = assetMap.ContentLink.ID;
            projectAssetModel.Name = contentName;
            projectAssetModel.TargetNativeAssetID = assetMap.AssetID;
            projectAssetModel.TargetLanguage = LanguageMapping.Get(targetLanguage, _languageMappingXml);
            return projectAssetModel;
        }

        private void SerializeIndividualAsset(TranslationProject translationProject, IContent content, string contentName, string targetLanguage, List<PagePropertiesProperty> pageProperties, bool isBlock, FenbeRio.Workspace.Helpers.Utf8StringWriter stringWriter, TranslationProjectAsset assetMap)
        {
            var cmsService = ServiceLocator.Current.GetInstance<IDxpApplicationContextService>();
            // Wraps the single asset in a project header with the name, source language, SEO flag
            // as "Yes" or "No", and the current environment, which is marked as not to be
            // translated.
            TranslationProject translationProjectAsset = new TranslationProject
            {
                NameElement = translationProject.Name,
                Information = new Information
                {
                    SourceLanguage = translationProject.SourceLanguage,
                    SEOTranslation = translationProject.SEOTranslation ? "Yes" : "No",
                },
                Environment = new UrlSegmentProperty
                {
                    Data = cmsService.GetCurrentEnvironment().ToString(),
                    Translate = false
                }
            };

            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding the
            // default xsi and xsd declarations to the root element.
            var xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add(string.Empty, string.Empty);

            if (isBlock == true)
            {
                // Unlike the Block built in ProcessAsset, this one has no IncludedBlockIds or
                // URLs.
                var block = new Block
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    Properties = new PageProperties { Property = pageProperties?.ToArray() }
                };

                translationProjectAsset.BlockAssets = new[] { block };
                _wrappedAssetSerializer.Serialize(stringWriter, translationProjectAsset, xmlnsEmpty);
                return;
            }

            // Same page-versus-commerce split as ProcessAsset: no provider name means a page.
            if (string.IsNullOrEmpty(content.ContentLink.ProviderName))
            {
                var page = new Page
                {
                    Id = content.ContentLink.ID,
                    Name = contentName,
                    UrlSegment = new UrlSegmentProperty
                    {
                        Data = content is PageData ? ((PageData)content).URLSegment : string.Empty,
                        Translate = translationProject.IsTranslateUrl
                    },
                    Properties = new PageProperties { Property = pageProperties?.ToArray() },
                    IncludedBlockIds = assetMap.ReferencedContent?.Split(new char[] { ',' })
                };

                translationProjectAsset.PageAssets = new[] { page };
                _wrappedAssetSerializer.Serialize(stringWriter, translationProjectAsset, xmlnsEmpty);
                return;
            }

            var commerceNode = new CommerceNode
            {
                Id = content.ContentLink.ID,
                Name = contentName,
                Properties = new PageProperties { Property = pageProperties?.ToArray() },
                IncludedBlockIds = assetMap.ReferencedContent?.Split(new char[] { ',' })
            };

            translationProjectAsset.CommerceNodeAssets = new[] { commerceNode };
            _wrappedAssetSerializer.Serialize(stringWriter, translationProjectAsset, xmlnsEmpty);
        }

        /// <summary>
        /// Creates the asset map as a child of the project in the master language, fills it in for
        /// one item and target language, and saves it.
        /// </summary>
        private TranslationProjectAsset StoreAssetMap(TranslationProject translationProject, ContentReference contentReference,string targetLanguage, string assetId, IList<string> referredAssets, int[] referringContent, int[] referencedContent)
        {
            var assetMap = _contentRepository.GetDefault<TranslationProjectAsset>(translationProject.ContentLink,
                                                                                  _buildHelper.GetMasterLanguage());

            assetMap.ItemRef = contentReference;
            // Stores both the mapped external code and the CMS language branch, so either form can
            // be used to match later.
            assetMap.TargetLanguage = LanguageMapping.Get(targetLanguage, _languageMappingXml);
            assetMap.EPiServerTargetLanguage = targetLanguage;
            assetMap.AssetID = assetId;
            assetMap.Name = assetMap.AssetID;
            // Joined as comma-separated text. The list passed in from GetAssetsFromProject is
            // always empty, giving "", and arrays such as [3,7] give "3,7".
            assetMap.ReferencedAssets = string.Join(",", referredAssets);
            assetMap.ReferencingContent = string.Join(",", referringContent);
            assetMap.ReferencedContent = string.Join(",", referencedContent);
            // Each new map starts in the InTranslation state.
            assetMap.AssetStatus = AssetEnum.InTranslation;
            _logger.LogInfo("Store translation asset: " + assetId + ", contentId: " + contentReference.ID.ToString());
            // Saved with AccessLevel.NoAccess, so the current user's rights do not limit the save.
            // The save happens before the map's ContentLink is placed in the project's content
            // area.
            _contentRepository.Save(assetMap, SaveAction.Default, AccessLevel.NoAccess);

            // The Assets area is created on first use. Only the in-memory project is changed,
            // since the project itself is not saved here.
            if (translationProject.Assets == null)
            {
                translationProject.Assets = new ContentArea();
            }

            translationProject.Assets.Items.Add(new ContentAreaItem {ContentLink = assetMap.ContentLink});

            return assetMap;
        }
    }
}
