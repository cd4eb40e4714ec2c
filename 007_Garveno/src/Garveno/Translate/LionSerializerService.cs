using FenbeRio.Optimizely.Workspace.Helpers;
/*
 * Builds translation packages from CMS content and writes translated values back into
 * target-language content. On export, the page, block and generic serializers each pick a DTO
 * shape (Page or Block) and call SerializeProperties, which filters fields through
 * IsAllowTranslateProperty and turns each value into XML-friendly data with SerializeProperty or
 * GetCustomValue. On import, DeserializeLionFileXml turns an XML string into a flat list of DTOs.
 * DeserializeAndUpdateProperties then applies each DTO property to a writable clone, sending
 * dotted ids through SetPropertyByXmlName and plain ids through DeserializeProperty. The injected
 * repositories, the shared project XmlSerializer and the logger are the only state, and they are
 * set once in the constructor.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Editor;
using EPiServer.Framework.Serialization;
using EPiServer.Shell.ObjectEditing;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Garveno.Translate.Extensions;
using Garveno.Translate.Xml;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using FenbeRio.Workspace.Helpers;

namespace Garveno.Translate
{
    /// <summary>
    /// Stateless apart from its injected collaborators, so one instance can serialize many items;
    /// every public method takes the job and workspace it needs as arguments.
    /// </summary>
    public class LionSerializerService : ILionSerializerService
    {
        #region Contructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LionSerializerService" /> class.
        /// </summary>
        public LionSerializerService(IContentRepository contentRepository, IContentTypeRepository contentTypeRepository,
            IUrlResolver urlResolver, IObjectSerializer objectSerializer, ILionStorageService lionStorageService)
        {
            _contentRepository = contentRepository;
            _contentTypeRepository = contentTypeRepository;
            _urlResolver = urlResolver;
            _lionStorageService = lionStorageService;
            _objectSerializer = objectSerializer;
            // The logger is created here rather than injected, under the fixed name "garveno", so
            // every instance writes to that same log4net logger.
            _logger = new Log4NetLogger("garveno");
        }

        #endregion

        #region Private Properties
        /// <summary>
        /// Serializers
        /// </summary>
        private readonly IContentRepository _contentRepository;
        /// <summary>
        /// Used only to look up the content type name that is written to PageTypeName.
        /// </summary>
        private readonly IContentTypeRepository _contentTypeRepository;
        /// <summary>
        /// Resolves the public URL of a content item, which becomes ExternalUrl, or the UrlSegment
        /// data for content that is not a page.
        /// </summary>
        private readonly IUrlResolver _urlResolver;
        /// <summary>
        /// Handles generic property values: it serializes them on export and parses them again from
        /// the decoded XML text on import.
        /// </summary>
        private readonly IObjectSerializer _objectSerializer;
        /// <summary>
        /// Serializer for a whole TranslationProject document. The extra types list every
        /// polymorphic or array type that can appear inside the project graph, so XmlSerializer can
        /// read and write them. It is built once per instance and reused by DeserializeLionFileXml.
        /// </summary>
        private readonly XmlSerializer _wrappedAssetSerializer = new XmlSerializer(typeof(Xml.TranslationProject),
            new[]
            {
                typeof(GenericString[]),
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

        /// <summary>
        /// Serializers for bare Page, CommerceNode and Block documents, built on first use and
        /// shared by all instances.
        /// </summary>
        private static XmlSerializer _xmlPageSerializer;
        private static XmlSerializer _xmlCommerceSerializer;
        private static XmlSerializer _xmlBlockSerializer;

        /// <summary>
        /// Log4Net Logger
        /// </summary>
        private readonly Log4NetLogger _logger;
        /// <summary>
        /// Supplies the nested contents of a page or block, which are filtered to blocks before
        /// being added to IncludedBlocks.
        /// </summary>
        private readonly ILionStorageService _lionStorageService;

        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes the specified content and contained blocks content.
        /// </summary>
        /// <param name="sourceLatestVersionContent"></param>
        /// <param name="job">The job DTO.</param>
        /// <returns></returns>
        public IAssetDtoType SerializePageWithNestedContents(IContent sourceLatestVersionContent, TranslationProject job, Workspace workspace, ref List<IContent> shouldOnlyBlocksBeChooseSpecific)
        {
            // Not support
            if (sourceLatestVersionContent is BlockData)
            {
                // Blocks are not handled here; SerializeBlockWithNestedContents is the block
                // counterpart, and this early null tells the caller the content was not packaged.
                return null;
            }

            // The source language of the job is used both for the nested-content lookup and for
            // the property serialization of this item.
            var langSelector = new LanguageSelector(job.SourceLanguage);

            // Site root prefix that is put in front of any URL that IsAbsoluteUrl reports as not
            // absolute, so both URLs in the package can be opened from outside the CMS.
            var sitePath = sourceLatestVersionContent.GetSiteThroughIContent();

            // May be null when no property qualifies, which is why the DTO below uses
            // properties?.ToArray().
            var properties = SerializeProperties(workspace, sourceLatestVersionContent as ContentData, langSelector);

            // Because the list is passed by ref and replaced with a new filtered list, the
            // caller's variable no longer contains this page. For example, ids {5, 10, 20} with
            // page 5 become {10, 20}.
            shouldOnlyBlocksBeChooseSpecific = shouldOnlyBlocksBeChooseSpecific.Where(b => b.ContentLink.ID != sourceLatestVersionContent.ContentLink.ID).ToList();

            if (sourceLatestVersionContent is PageData)
            {
                // Public URL, used for ExternalUrl.
                var url = _urlResolver.GetUrl(sourceLatestVersionContent.ContentLink);
                // Edit-mode URL, used for InternalUrl so a reviewer can open the item in the
                // editor.
                var editableUrl = PageEditing.GetEditUrl(sourceLatestVersionContent.ContentLink);

                // Serializes the blocks.
                var nestedBlocks = _lionStorageService.GetNestedContents(sourceLatestVersionContent, langSelector).Where(c => c is BlockData
                    && job.Content != null && job.Content.Items.Any(item => item.ContentLink.ID == c.ContentLink.ID)
                ); //BlockData support

                // The query on nestedBlocks keeps only blocks whose ids appear in
                // job.Content.Items, and it yields nothing when job.Content is null. Every block
                // carried inside this page is removed from the caller's list. For example, {10,
                // 20, 30} with nested {20} becomes {10, 30}, so the caller is left with only the
                // blocks this page does not already include.
                shouldOnlyBlocksBeChooseSpecific = shouldOnlyBlocksBeChooseSpecific.Where(b => !nestedBlocks.Any(nb => nb.ContentLink.ID == b.ContentLink.ID)).ToList();

                var includedBlocks = new List<Block>();

                foreach (var content in nestedBlocks)
                {
                    // SerializeIContent returns a Block for BlockData, so the cast holds. It does
                    // not gather IncludedBlocks, so each nested block is packaged one level deep
                    // only.
                    includedBlocks.Add(SerializeIContent(content, job, workspace) as Block);
                }

                // Page DTO for PageData. The UrlSegment carries the page's URL segment, and the
                // name and segment translate flags come from the job.
                return new Page
                {
                    Id = sourceLatestVersionContent.ContentLink.ID,
                    Name = sourceLatestVersionContent.Name,
                    Translate = job.IsTranslatePageName,
                    UrlSegment = new UrlSegmentProperty()
                    {
                        Data = (sourceLatestVersionContent is PageData) ? (sourceLatestVersionContent as PageData).URLSegment : string.Empty,
                        Translate = job.IsTranslateUrl
                    },
                    Properties = new PageProperties
                    {
                        Property = properties?.ToArray(),
                    },
                    IncludedBlocks = includedBlocks.ToArray(),
                    PageTypeName = _contentTypeRepository.Load(sourceLatestVersionContent.ContentTypeID).Name,
                    InternalUrl = editableUrl.IsAbsoluteUrl() ? editableUrl : sitePath + editableUrl,
                    ExternalUrl = url.IsAbsoluteUrl() ? url : sitePath + url
                };
            }
            else
            {
                // Content that is neither a block nor a page ends up here. This shape has no
                // IncludedBlocks, and the resolved URL itself is used as the UrlSegment data.
                var url = _urlResolver.GetUrl(sourceLatestVersionContent.ContentLink);
                var editableUrl = PageEditing.GetEditUrl(sourceLatestVersionContent.ContentLink);

                return new Page
                {
                    Id = sourceLatestVersionContent.ContentLink.ID,
                    Name = sourceLatestVersionContent.Name,
                    Translate = job.IsTranslatePageName,
                    UrlSegment = new UrlSegmentProperty()
                    {
                        Data = url,
                        Translate = job.IsTranslateUrl
                    },
                    Properties = new PageProperties
                    {
                        Property = properties?.ToArray(),
                    },
                    PageTypeName = _contentTypeRepository.Load(sourceLatestVersionContent.ContentTypeID)?.Name,
                    InternalUrl = editableUrl.IsAbsoluteUrl() ? editableUrl : sitePath + editableUrl,
                    ExternalUrl = url.IsAbsoluteUrl() ? url : sitePath + url
                };
            }
        }

        /// <summary>
        /// Serializes the block and contained blocks content.
        /// </summary>
        /// <param name="sourceLatestVersionContent"></param>
        /// <param name="job">The job DTO.</param>
        /// <returns></returns>
        public IAssetDtoType SerializeBlockWithNestedContents(IContent sourceLatestVersionContent, TranslationProject job, Workspace workspace)
        {
            // Not a BlockData
            if (!(sourceLatestVersionContent is BlockData))
            {
                // Only BlockData is packaged by this method; any other content returns null.
                return null;
            }

            var langSelector = new LanguageSelector(job.SourceLanguage);

            var sitePath = sourceLatestVersionContent.GetSiteThroughIContent();

            // Block properties go through the same filter and prefixing as page properties, so
            // local blocks inside this block appear as dotted ids.
            var properties = SerializeProperties(workspace, sourceLatestVersionContent as ContentData, langSelector);
            // Blocks have no public URL, so only the edit-mode URL is recorded.
            var editableUrl = PageEditing.GetEditUrl(sourceLatestVersionContent.ContentLink);
            // Serializes the blocks.
            var nestedBlocks = _lionStorageService.GetNestedContents(sourceLatestVersionContent, langSelector).Where(c => c is BlockData && c.ContentLink.ID != sourceLatestVersionContent.ContentLink.ID
                && job.Content != null && job.Content.Items.Any(item => item.ContentLink.ID == c.ContentLink.ID)
          ); //BlockData support   

            // Each nested block is serialized without its own IncludedBlocks, which keeps the
            // package one level deep.
            var includedBlocks = new List<Block>();

            foreach (var content in nestedBlocks)
            {
                includedBlocks.Add(SerializeIContent(content, job, workspace) as Block);
            }

            // A Block DTO has no ExternalUrl, page type name or translate flags for the name or
            // URL, unlike the Page shape.
            return new Block
            {
                Id = sourceLatestVersionContent.ContentLink.ID,
                Name = sourceLatestVersionContent.Name,
                Properties = new PageProperties
                {
                    Property = properties?.ToArray(),
                },
                IncludedBlocks = includedBlocks.ToArray(),
                InternalUrl = editableUrl.IsAbsoluteUrl() ? editableUrl : sitePath + editableUrl,
            };
        }

        /// <summary>
        /// Serializes the content.
        /// </summary>
        /// <param name="latestVersionContent">The content.</param>
        /// <param name="job">The job DTO.</param>
        /// <returns></returns>
        public IAssetDtoType SerializeIContent(IContent latestVersionContent, TranslationProject job, Workspace workspace)
        {
            // Serializes a single item without collecting nested blocks. The nested-content
            // methods above use it for each included block.
            var langSelector = new LanguageSelector(job.SourceLanguage);

            // Site prefix for relative URLs, taken from the content itself in the same way as in
            // the nested methods.
            var sitePath = latestVersionContent.GetSiteThroughIContent();
            // Computed once for whichever DTO shape is chosen below; null means no translatable
            // property was found.
            var properties = SerializeProperties(workspace, latestVersionContent as ContentData, langSelector);

            // PageData`1 and etc
            if (latestVersionContent is PageData)
            {
                // Public and edit URLs for a page; relative values get the site prefix in the
                // initializer.
                var url = _urlResolver.GetUrl(latestVersionContent.ContentLink);
                var editableUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);
                // Same page shape as SerializePageWithNestedContents, but with no IncludedBlocks.
                return new Page
                {
                    Id = latestVersionContent.ContentLink.ID,
                    Name = latestVersionContent.Name,
                    Translate = job.IsTranslatePageName,
                    UrlSegment = new UrlSegmentProperty()
                    {
                        Data = (latestVersionContent is PageData) ? (latestVersionContent as PageData).URLSegment : string.Empty,
                        Translate = job.IsTranslateUrl
                    },
                    Properties = new PageProperties
                    {
                        Property = properties?.ToArray(),
                    },
                    PageTypeName = _contentTypeRepository.Load(latestVersionContent.ContentTypeID).Name,
                    InternalUrl = editableUrl.IsAbsoluteUrl() ? editableUrl : sitePath + editableUrl,
                    ExternalUrl = url.IsAbsoluteUrl() ? url : sitePath + url
                };
            }
            // A page has already returned by this point, so this check only chooses between the
            // Block shape and the generic Page shape.
            if (latestVersionContent is BlockData)
            {
                // Only the edit-mode URL is needed for a block.
                var editableUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);
                // Block DTO without nested blocks.
                return new Block
                {
                    Id = latestVersionContent.ContentLink.ID,
                    Name = latestVersionContent.Name,
                    Properties = new PageProperties
                    {
                        Property = properties?.ToArray(),
                    },
                    InternalUrl = editableUrl.IsAbsoluteUrl() ? editableUrl : sitePath + editableUrl,
                };
            }
            else
            {
                // Fallback for content that is neither a page nor a block. The resolved URL is
                // stored as the UrlSegment data, and the type lookup is null-tolerant.
                var url = _urlResolver.GetUrl(latestVersionContent.ContentLink);
                var editableUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);

                // Generic content is still packaged as a Page DTO so the import side can treat it
                // uniformly.
                return new Page
                {
                    Id = latestVersionContent.ContentLink.ID,
                    Name = latestVersionContent.Name,
                    Translate = job.IsTranslatePageName,
                    UrlSegment = new UrlSegmentProperty()
                    {
                        Data = url,
                        Translate = job.IsTranslateUrl
                    },
                    Properties = new PageProperties
                    {
                        Property = properties?.ToArray(),
                    },
                    PageTypeName = _contentTypeRepository.Load(latestVersionContent.ContentTypeID)?.Name,
                    InternalUrl = editableUrl.IsAbsoluteUrl() ? editableUrl : sitePath + editableUrl,
                    ExternalUrl = url.IsAbsoluteUrl() ? url : sitePath + url
                };
            }
        }

        /// <summary>
        /// Deserializes the file and returns the results.
        /// Returns the list of deserialized contents.
        /// </summary>
        /// <param name="xml">The XML format contents to deserialize.</param>
        /// <returns></returns>
        /// <summary>
        /// The project file of a language: the project as UTF-8 XML without a byte order mark or
        /// the default namespace declarations.
        /// </summary>
        public byte[] SerializeToByteAsset(Xml.TranslationProject xmlData)
        {
            var xmlWithUTF8Encoding = new Utf8StringWriter();
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            _wrappedAssetSerializer.Serialize(xmlWithUTF8Encoding, xmlData, ns);
            return new UTF8Encoding(false).GetBytes(xmlWithUTF8Encoding.ToString());
        }

        public List<IAssetDtoType> DeserializeLionFileXml(string xml)
        {
            // A single reader is shared by all the CanDeserialize probes below. CanDeserialize
            // only inspects the root element, so the reader stays positioned for the Deserialize
            // call that follows.
            var reader = XmlReader.Create(new StringReader(xml));
            // An empty list is returned when the root element matches none of the four
            // serializers.
            var results = new List<IAssetDtoType>();
            // Serializers for documents whose root is a single Page, CommerceNode or Block rather
            // than a whole project.
            var xmlPageSerializer = _xmlPageSerializer ?? (_xmlPageSerializer = new XmlSerializer(typeof(Page),
                new[]
                {
                    typeof(GenericString[]),
                    typeof(Block), typeof(Block[]),
                    typeof(Link),
                    typeof(Link[]),
                    typeof(XmlCDataSection)
                }));
            // The CommerceNode serializer is probed after Page and before Block, so an XML root
            // matching several root types resolves in that order.
            var xmlCommerceSerializer = _xmlCommerceSerializer ?? (_xmlCommerceSerializer = new XmlSerializer(typeof(CommerceNode),
                new[]
                {
                    typeof(GenericString[]),
                    typeof(Block), typeof(Block[]),
                    typeof(Link),
                    typeof(Link[]),
                    typeof(XmlCDataSection)
                }));
            // The Block serializer is the last probe.
            var xmlBlockSerializer = _xmlBlockSerializer ?? (_xmlBlockSerializer = new XmlSerializer(typeof(Block),
                new[]
                {
                    typeof(GenericString[]),
                    typeof(Block), typeof(Block[]),
                    typeof(Link),
                    typeof(Link[]),
                    typeof(XmlCDataSection)
                }));

            // The root element decides the format. A TranslationProject wrapper is tried first,
            // then a bare page, a bare commerce node and a bare block. The first match wins.
            if (_wrappedAssetSerializer.CanDeserialize(reader))
            {
                // The wrapper holds separate arrays for pages, commerce nodes and blocks, and each
                // may be absent.
                var wrappedAsset = (Xml.TranslationProject)_wrappedAssetSerializer.Deserialize(reader);

                if (wrappedAsset.PageAssets != null)
                {
                    // Null entries in the arrays are dropped so that later code can read Id and
                    // IncludedBlocks without checks.
                    results.AddRange(wrappedAsset.PageAssets.Where(a => a != null));
                }

                if (wrappedAsset.CommerceNodeAssets != null)
                {
                    // Commerce node assets are appended after the pages.
                    results.AddRange(wrappedAsset.CommerceNodeAssets.Where(a => a != null));
                }

                if (wrappedAsset.BlockAssets != null)
                {
                    // Block assets are appended after the commerce nodes.
                    results.AddRange(wrappedAsset.BlockAssets.Where(a => a != null));
                }

                // The loop walks a snapshot copy, so adding to results inside it does not break
                // enumeration. Blocks added here are not themselves expanded, which keeps the
                // flattening one level deep.
                foreach (var asset in new List<IAssetDtoType>(results.Where(a => a != null)))
                {
                    if (asset.IncludedBlocks != null)
                    {
                        // Included blocks are lifted to the top level unless their id is already
                        // present. For example, page 5 including blocks 7 and 8, with block 7 also
                        // a top-level asset, appends only block 8.
                        results.AddRange(asset.IncludedBlocks.Where(b => !results.Any(a => a.Id == b.Id)));
                    }
                }
            }
            else if (xmlPageSerializer.CanDeserialize(reader))
            {
                // A document whose root is a single page gives a one-item list.
                var page = (Page)xmlPageSerializer.Deserialize(reader);
                results.Add(page);
            }
            else if (xmlCommerceSerializer.CanDeserialize(reader))
            {
                // A bare commerce node gives a one-item list.
                var page = (CommerceNode)xmlCommerceSerializer.Deserialize(reader);
                results.Add(page);
            }
            else if (xmlBlockSerializer.CanDeserialize(reader))
            {
                // A bare block gives a one-item list.
                var block = (Block)xmlBlockSerializer.Deserialize(reader);
                results.Add(block);
            }

            // The reader is released only after the chosen serializer has finished reading.
            reader.Dispose();
            return results;
        }

        /// <summary>
        /// Serializes the properties.
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="content">The content.</param>
        /// <param name="langID">The lang ID.</param>
        /// <returns></returns>
        public List<PagePropertiesProperty> SerializeProperties(Workspace workspace, ContentData content,
            LanguageSelector langID, string parentPropertyName = "")
        {
            // Returning null rather than an empty list is what callers check for with ?. and null
            // tests.
            if (content == null)
            {
                return null;
            }

            // Only entries that are real property data are considered.
            var pageProperties = content.Property.Where(x => x.IsPropertyData);
            var properties = new List<PagePropertiesProperty>();

            foreach (var property in pageProperties)
            {
                // Properties with no value are skipped before any type checks, so null blocks and
                // empty fields never appear in the package.
                if (IsAllowTranslateProperty(property.Name, content, workspace) && !property.IsNull)
                {
                    // Nested contents

                    if (typeof(BlockData).IsAssignableFrom(property.PropertyValueType)
                        || property.PropertyValueType.IsSubclassOf(typeof(BlockData)))
                    {
                        // A property whose value type is a block holds a local block. Its fields
                        // are collected recursively with a dotted prefix, so Heading inside a
                        // Teaser block becomes Teaser.Heading. SetPropertyByXmlName later splits
                        // that id on the dots.
                        var nestedContent = content[property.Name] as ContentData;
                        var newProperties = SerializeProperties(workspace, nestedContent, langID,
                            parentPropertyName + property.Name + ".");

                        // Nested blocks (but not block in ContentArea);
                        if (newProperties != null && newProperties.Count > 0)
                        {
                            // Nested fields are merged into the same flat list as the parent's
                            // fields, and no entry is written for the block itself.
                            properties.AddRange(newProperties);
                        }
                    }
                    // Skip contentArea. Covered in subsequent version.
                    else if (!(content.Property[property.Name] is PropertyContentArea)
                        && property.IsLanguageSpecific)
                    {
                        // The search uses the base type of the runtime type, so attributes
                        // declared on the model class's properties are found. Properties marked
                        // SelectOne are left out.
                        var propertyInfo = content.GetType().BaseType.GetProperties().FirstOrDefault(p => p.Name == property.Name);

                        if (propertyInfo != null && propertyInfo.GetCustomAttributes(false).Any(attr => attr is SelectOneAttribute))
                        {
                            continue;
                        }

                        #region GetPropertyProperty Type
                        // The value type normally drives serialization; a BackingTypeAttribute on
                        // that type switches to the raw stored data instead.
                        var propertyType = property.PropertyValueType;
                        var isOverrideGetData = false;
                        var attribute = Attribute.GetCustomAttributes(property.PropertyValueType).FirstOrDefault(x => x is BackingTypeAttribute) as BackingTypeAttribute;
                        if (attribute != null)
                        {
                            isOverrideGetData = true;
                            // Only backing types that ResolveBackingType maps to a string-based
                            // property are supported. Any other backing type returns null, and the
                            // property is skipped by the continue below.
                            propertyType = ResolveBackingType(attribute.BackingType);
                            if (propertyType == null)
                            {
                                continue;
                            }
                        }
                        #endregion

                        // The id is the dotted path prefix plus the name. For example, a prefix of
                        // "Teaser." and a name of "Heading" give "Teaser.Heading". Type records
                        // the value type's name.
                        var pageItemProperty = new PagePropertiesProperty
                        {
                            Id = parentPropertyName + property.Name,
                            Translate = true,
                            Type = property.PropertyValueType.Name,
                            Data = isOverrideGetData
                                ? GetCustomValue(content, property, GetPropertyType(propertyType))
                                : SerializeProperty(property, string.IsNullOrEmpty(parentPropertyName) ? "" : parentPropertyName + "."),
                        };

                        // Xml(ptsData)
                        if (pageItemProperty.Data != null)
                        {
                            // Entries whose serialized data is null are left out. This happens,
                            // for example, for content areas, content references and numeric or
                            // date lists.
                            properties.Add(pageItemProperty);
                        }
                    }
                }

            }
            // An empty result becomes null so that callers treat "nothing to translate" the same
            // way as a null content.
            return properties.Count > 0 ? properties : null;
        }

        /// <summary>
        /// Updates the content and his properties.
        /// </summary>
        /// <param name="writeableData"></param>
        /// <param name="sourceData"></param>
        /// <param name="xmlContent">Asset content.</param>
        /// <param name="writeableAsset"></param>
        /// <param name="workspace"></param>
        /// <param name="isIgnoreErrorProp"></param>
        public void DeserializeAndUpdateProperties(ContentData writeableData, ContentData sourceData, IAssetDtoType xmlContent, bool isIgnoreErrorProp
            , TranslationProjectAsset writeableAsset, TranslationProject writeableJob, Workspace workspace)
        {
            // Both the writable target and its source are needed. Permission checks and property
            // clones use the source, and writes go to the target.
            if (writeableData == null || sourceData == null)
            {
                // Nothing is written at all when either side is missing, including the name.
                return;
            }

            // 一定要设定Name
            if (!string.IsNullOrEmpty(xmlContent.Name) && writeableData is IContent && !writeableData.IsReadOnly)
            {
                ((IContent)writeableData).Name = xmlContent.Name;
            }

            if (xmlContent?.Properties?.Property == null)
            {
                // The name is applied before this check, so a DTO with no properties still renames
                // the target.
                return;
            }

            // Properties are applied in package order. Each one is guarded by its own try block,
            // so one failure does not stop the others when errors are ignored.
            foreach (var pageProperty in xmlContent.Properties.Property)
            {
                // The check runs against the source content. Dotted ids always pass here, and
                // their last segment is checked again in SetPropertyByXmlName.
                if (IsAllowTranslateProperty(pageProperty.Id, sourceData, workspace))
                {
                    try
                    {
                        // Content areas are never overwritten, even when the package contains
                        // them.
                        if (writeableData.Property[pageProperty.Id] is PropertyContentArea)
                        {
                            continue; // Skip contentArea, covered in subsequent version.
                        }

                        // An id with a dot after its first character is a path into local blocks.
                        // IndexOf > 0 excludes a leading dot.
                        if (pageProperty.Id.IndexOf(".") > 0)
                        {
                            // The segments are reversed before they are pushed, so the first
                            // segment ends up on top. For example, "Teaser.Heading" splits into
                            // [Teaser, Heading], is reversed to [Heading, Teaser], and the stack
                            // pops Teaser first.
                            var myStackArray = pageProperty.Id.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries)
                            .Reverse();
                            var myStack = new Stack<string>(myStackArray);
                            SetPropertyByXmlName(pageProperty.Data, myStack, writeableData, sourceData, workspace);
                        }
                        else
                        {
                        // A plain id is deserialized against the source property, so its type and
                        // definition come from the source. The result then replaces the target's
                        // property of the same name.
                        writeableData.Property[pageProperty.Id] = DeserializeProperty(pageProperty.Data, sourceData.Property[pageProperty.Id], workspace);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Builds a readable content path for the error message, with a new cache
                        // for each failure. It assumes the writable data is also an IContent.
                        var location = FindLocation(new Dictionary<int, IContent>(), ((IContent)writeableData).ContentLink.ID);
                        // The exception wraps the original error together with the property id,
                        // its content path, its type and the target language.
                        var cannotSetPropertyException = new CannotSetPropertyException(pageProperty.Id, location, pageProperty.Type
                            , writeableAsset.TargetLanguage, ex);

                        if (!isIgnoreErrorProp)
                        {
                            // When errors are not ignored, the first failing property ends the
                            // whole update; properties already set stay on the writable object.
                            throw cannotSetPropertyException;
                        }

                        // When errors are ignored, the message is logged against the job and the
                        // full exception against the asset, and the loop goes on to the next
                        // property.
                        _logger.LogErrorLion(writeableJob, cannotSetPropertyException.Message);
                        _logger.LogErrorLion(writeableAsset, cannotSetPropertyException);
                    }
                }
            }
        }

        /// <summary>
        /// Set the property value to the target content by using the XML format name.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="myStack"></param>
        /// <param name="writeableTargetContent"></param>
        /// <param name="sourceData"></param>
        /// <param name="workspace"></param>
        private void SetPropertyByXmlName(object data, Stack<string> myStack, ContentData writeableTargetContent, ContentData sourceData, Workspace workspace)
        {
            // The recursion stops when a path segment does not lead to a local block on the
            // target.
            if (writeableTargetContent == null)
            {
                return;
            }

            // The recursion also stops when the stack is empty, which is how the call made after
            // writing the leaf returns.
            if (!myStack.Any())
            {
                return;
            }

            // Each level consumes one segment of the dotted id, descending one local block.
            var targetPropertyName = myStack.Pop();

            // The last segment names the field to write, and the translation check applies to it
            // here rather than in the caller.
            if (myStack.Count == 0)
            {
                if(!IsAllowTranslateProperty(targetPropertyName, sourceData, workspace))
                {
                    return;
                }
                // Unlike the top-level path, the clone is made from the target's own nested
                // property, not the source's.
                writeableTargetContent.Property[targetPropertyName] = DeserializeProperty(data, writeableTargetContent.Property[targetPropertyName], workspace);
            }

            // For intermediate segments, descends into the matching local block on both sides.
            // After a leaf write the stack is empty, so the call below returns at once.
            var nestedWriteableData = writeableTargetContent[targetPropertyName] as ContentData;
            var nestedSourceData = sourceData[targetPropertyName] as ContentData;

            SetPropertyByXmlName(data, myStack, nestedWriteableData, nestedSourceData, workspace);
        }

        /// <summary>
        /// Serializes the property.
        /// </summary>
        /// <param name="property">The property data.</param>
        /// <param name="fullName">Full property name in XML, like properties.heading</param>
        /// <returns></returns>
        private object SerializeProperty(PropertyData property, string fullName = "")
        {
            // A null property or a null value yields null, which makes SerializeProperties drop
            // the entry.
            if (property == null)
            {
                return null;
            }

            var value = property.Value;

            if (value == null)
            {
                return null;
            }

            // For getting RTE string
            var propertyXhtmlString = property as PropertyXhtmlString;
            if (propertyXhtmlString != null)
            {
                // Rich text is exported as the raw property's Value rather than the XhtmlString
                // object.
                return (propertyXhtmlString as PropertyData).ToRawProperty().Value;
            }

            // The type match is exact, so only LinkItemCollection itself takes this branch. Each
            // link keeps its Href and Target marked not to translate, while Text and Title are
            // left for translation.
            if (value.GetType() == typeof(LinkItemCollection))
            {
                var links = (LinkItemCollection)value;
                var languages = new List<Link>();
                foreach (LinkItem link in links)
                {
                    var dtoLink = new Link()
                    {
                        Href = new Href
                        {
                            Value = link.Href,
                            Translate = false
                        },
                        Target = new Target
                        {
                            Value = link.Target,
                            Translate = false
                        },
                        Text = link.Text,
                        Title = link.Title
                    };

                    languages.Add(dtoLink);
                }
                // Returns a Link array, which DeserializeProperty maps back into a
                // LinkItemCollection.
                return languages.ToArray();
            }
            else if (value.GetType() == typeof(LinkItem))
            {
                var link = (LinkItem)value;

                // A single LinkItem becomes one Link with the same translate flags as in a
                // collection.
                return new Link
                {
                    Href = new Href
                    {
                        Value = link.Href,
                        Translate = false
                    },
                    Target = new Target
                    {
                        Value = link.Target,
                        Translate = false
                    },
                    Text = link.Text,
                    Title = link.Title
                };
            }
            else if (value.GetType() == typeof(ContentArea)
                     || value.GetType() == typeof(ContentReference)
                     || value is IEnumerable<int>
                     || value is IEnumerable<DateTime>
                     || value is IEnumerable<Double>
                    )
            {
                // References, content areas and numeric or date lists carry no translatable text,
                // so null removes them from the package.
                return null;
            }
            else if (value is IEnumerable<string>)
            {
                var strings = value as IEnumerable<string>;
                if (property.PropertyValueType.Name == "String[]")
                {
                    // A plain string array is sent as one newline-joined text. For example, ["a",
                    // "b"] becomes "a\nb".
                    return string.Join("\n", strings);
                }
                else
                {
                    // Other string sequences keep one GenericString element per item, which
                    // DeserializeProperty turns back into a string sequence.
                    return strings.Select(s => new GenericString() { Item = s }).ToArray();
                }
            }
            else if (value.GetType().IsGenericType)
            {
                // Any other generic value, such as a list of blocks, goes through the injected
                // object serializer. The import side parses it with the same serializer.
                return _objectSerializer.Serialize(property.Value);
            }
            else
            {
                // Everything else is exported as its ToString text.
                return property.Value.ToString();
            }
        }

        /// <summary>
        /// Deserializes the specified data and returns the results.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sourcePropertyData"></param>
        /// <param name="workspace"></param>
        /// <returns></returns>
        private PropertyData DeserializeProperty(object data, PropertyData sourcePropertyData, Workspace workspace)
        {
            if (sourcePropertyData == null)
            {
                // Callers assign this null into the property collection, so a missing source
                // property clears the target's entry.
                return null;
            }

            // The clone carries over the source's definition and type, and only its value is
            // replaced below.
            var result = sourcePropertyData.CreateWritableClone();

            if (sourcePropertyData?.PropertyValueType == null)
            {
                // Without a value type the clone is returned unchanged, and it is not flagged as
                // modified.
                return result;
            }

            // For native link
            if (data is Link[])
            {
                // Links are rebuilt from the translated package. Href must be present, because a
                // link without one throws here and the caller reports it.
                var links = new LinkItemCollection();
                foreach (var link in (Link[])data)
                {
                    links.Add(new LinkItem
                    {
                        Href = link.Href.Value,
                        Title = link.Title,
                        Target = link.Target?.Value,
                        Text = link.Text
                    });
                }
                result.Value = links;
            }
            else if (data is Link)
            {
                // A single link is rebuilt the same way, and Target may be absent.
                var link = new LinkItem
                {
                    Href = ((Link)data).Href.Value,
                    Title = ((Link)data).Title,
                    Target = ((Link)data).Target?.Value,
                    Text = ((Link)data).Text
                };
                result.Value = link;
            }
            else if (data is GenericString[])
            {
                var arrayStrings = (GenericString[])data;
                // GenericString items are turned back into a string sequence in their original
                // order.
                result.Value = arrayStrings.Select(s => s.Item);
            }
            else if (data is XmlNode[] && !(data is List<LionItemObject>))
            {
                // XmlSerializer hands mixed or CDATA content back as XmlNode[], and only the first
                // node's value is read. Here the value is decoded from HTML entities, then parsed
                // as a list of rich-text strings.
                if (sourcePropertyData.PropertyValueType == typeof(IList<XhtmlString>))
                {
                    result.Value =
                        _objectSerializer.Deserialize(HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value),
                            typeof(IList<XhtmlString>));
                }
                else if (sourcePropertyData is PropertyXhtmlString)
                {
                    // A single rich-text field takes the decoded markup directly.
                    result.Value = HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value);
                }
                else if (sourcePropertyData.PropertyValueType.IsGenericType &&
                         sourcePropertyData.PropertyValueType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    // For other IList<> value types, the text is parsed by the object serializer
                    // using the source's declared value type.
                    var propertyValue = ((XmlNode[])data)[0].Value;
                    object properties = (_objectSerializer.Deserialize(propertyValue, sourcePropertyData.PropertyValueType));
                    var blockData = properties as IEnumerable<ContentData>;
                    if (blockData != null)
                    {
                        // A list of blocks is assigned as a ContentData sequence.
                        result.Value = blockData;
                    }
                    else
                    {
                        result.Value = properties;
                        // Any other list is assigned as parsed, and this path returns before the
                        // IsModified flag below is set.
                        return result;
                    }
                }
                else
                {
                    // Other node content is treated as plain text after HTML decoding.
                    result.Value = HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value);
                }
            }
            else
            {
                // Strings and other simple values are assigned exactly as deserialized.
                result.Value = data;
            }

            // The clone is flagged as changed so that the value is saved with the content.
            result.IsModified = true;

            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Serializes the property value to  the list of objects.
        /// </summary>
        /// <param name="jsonObject">The JSON object.</param>
        /// <param name="disallowPropNames"></param>
        /// <param name="xhtmlPropNames"></param>
        /// <param name="parentName">The parent property name.</param>
        /// <returns></returns>
        private static List<LionItemObject> SerializePropertyItemList(
            object jsonObject, List<string> disallowPropNames, List<string> xhtmlPropNames, string parentName = "")
        {
            // A bare JProperty is not expected at this level and yields null.
            if (jsonObject is JProperty)
            {
                return null;
            }

            // The JSON is split into LionItemObjects: one per nested object, plus one holder for
            // the scalar values of an array.
            var lionItemObjects = new List<LionItemObject>();

            // If the value is "[some subnodes..., ...]".
            var jsonArray = jsonObject as JArray;
            // For an array, object elements become separate items, and all scalar elements are
            // gathered into a single holder that is added last. For example, ["a", {"x":1}, "b"]
            // gives [item for {x:1}, holder with strings a and b].
            if (jsonArray != null)
            {
                var array = new LionItemObject();
                var propertyValues = new List<GenericString>();
                // Lion array can contain many LionStrings and LionProperties
                // Go serializes each JSON
                foreach (var value in jsonArray)
                {
                    var jsonValue = value as JValue;
                    if (jsonValue != null)
                    {
                        // String value
                        var sValue = jsonValue.Value?.ToString();
                        // Values under a path listed as rich text are HTML-decoded so that
                        // translators see markup rather than escaped entities.
                        if (IsXhtmlStringPropertyName(parentName, xhtmlPropNames))
                        {
                            sValue = WebUtility.HtmlDecode(sValue);
                        }
                        propertyValues.Add(
                            new GenericString()
                            {
                                Item = sValue
                            });
                    }
                    else
                    {
                        var jsonObj = value as JObject;
                        if (jsonObj != null)
                        {
                            // Nested objects keep the same parent path, so their properties are
                            // named relative to the array's path.
                            var dataObj = GetLionItemObject(jsonObj, disallowPropNames, xhtmlPropNames, parentName);

                            lionItemObjects.Add(dataObj);
                        }
                    }
                }
                array.LionStrings = propertyValues.ToArray();
                lionItemObjects.Add(array);
                return lionItemObjects;
            }

            var jsonObject1 = jsonObject as JObject;
            if (jsonObject1 != null)
            {
                // A single object becomes a one-item list, and GetLionItemObject reads it with
                // First().
                var dataObj = GetLionItemObject(jsonObject1, disallowPropNames, xhtmlPropNames, parentName);

                lionItemObjects.Add(dataObj);
                return lionItemObjects;
            }

            // Anything else, such as a bare scalar, gives an empty list.
            return lionItemObjects;
        }

        /// <summary>
        /// Deserializes the property.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        private static JArray DeserializePropertyList(object result)
        {
            // Reverses SerializePropertyItemList, turning LionItemObjects back into a JSON array.
            if (result == null)
            {
                return null;
            }

            var jsonArray = new JArray();
            // The input may be a list of items or a single item.
            var list = result as List<LionItemObject>;

            if (list != null)
            {
                foreach (var itemObject in list)
                {
                    var jsonObj = GetLionJsonObject(itemObject);
                    // Ignore some empty nodes.
                    if (jsonObj.HasValues)
                    {
                        // Items that produce no JSON properties are dropped so that empty nodes do
                        // not reappear in the value.
                        jsonArray.Add(jsonObj);
                    }
                }
            }
            else
            {
                var itemObject = result as LionItemObject;
                if (itemObject != null)
                {
                    var jsonObj = GetLionJsonObject(itemObject);

                    if (!jsonObj.HasValues)
                    {
                        // A single empty item gives an empty array.
                        return jsonArray;
                    }

                    jsonArray.Add(jsonObj);
                }
            }

            return jsonArray;
        }

        /// <summary>
        /// LionItemObject converts JObject.
        /// </summary>
        /// <param name="xmlObject">The XML object.</param>
        /// <returns></returns>
        private static JObject GetLionJsonObject(LionItemObject xmlObject)
        {
            // Each LionItemProperty becomes one JProperty named by its Id.
            var jsonObj = new JObject();

            foreach (var item in xmlObject.LionItemProperties)
            {
                // LionItemObjects
                if (item.LionItemObjects != null && item.LionItemObjects.Any())
                {
                    // A list of nested items becomes a JSON array.
                    var jsonArray = DeserializePropertyList(item.LionItemObjects);
                    var jsonProperty = new JProperty(item.Id, jsonArray);
                    jsonObj.Add(jsonProperty);
                }
                // LionItemObject
                else if (item.LionItemObject != null)
                {
                    var jsonArray = DeserializePropertyList(item.LionItemObject);
                    // A single nested item is unwrapped to its first array element, which mirrors
                    // the First() taken on export.
                    var jsonProperty = new JProperty(item.Id, jsonArray?.First());
                    jsonObj.Add(jsonProperty);
                }
                // String
                else
                {
                    // Translated text is taken from LionPropertyData and untranslated text from
                    // Info, matching how GetLionItemObject stored it.
                    var propertyData = item.Translate ? item.LionPropertyData : item.Info;
                    var jsonProperty = new JProperty(item.Id, propertyData);
                    jsonObj.Add(jsonProperty);
                }

            }
            return jsonObj;
        }

        /// <summary>
        /// JObject to LionItemObject
        /// </summary>
        /// <param name="obJOject">The JSON object</param>
        /// <param name="disallowPropNames"></param>
        /// <param name="xhtmlPropNames"></param>
        /// <param name="parentName">The parent property name</param>
        /// <returns>LionItemObject</returns>
        private static LionItemObject GetLionItemObject(JObject obJOject, List<string> disallowPropNames, List<string> xhtmlPropNames, string parentName)
        {
            // Converts one JSON object into a LionItemObject with one LionItemProperty per JSON
            // property, recursing into arrays and objects.
            var dataObj = new LionItemObject
            {
                LionItemProperties = new List<LionItemProperty>()
            };

            // Every JObject has some JProperty which contain name and value.
            foreach (var jsonProp in obJOject.Properties())
            {
                // Paths are built as parent + "." + name, so the top level starts with a dot. For
                // example, "" and "Title" give ".Title", and ".Items" and "Title" give
                // ".Items.Title". This matches the format of GetXhtmlStringPropertyName.
                var currentPath = $"{parentName}.{jsonProp.Name}";
                var lionProp = new LionItemProperty
                {
                    Id = jsonProp.Name,
                    Translate = IsTranslate(parentName.Substring(parentName.LastIndexOf('.') + 1), jsonProp.Name, disallowPropNames)
                };

                // if the value is  "JSON Array".
                if (jsonProp.Value is JArray)
                {
                    // An array value becomes a list of items, named under the current path.
                    lionProp.LionItemObjects = SerializePropertyItemList(jsonProp.Value, disallowPropNames, xhtmlPropNames, currentPath);
                }
                // if the value is  "JSON Object", pull the first element of results
                else if (jsonProp.Value is JObject)
                {
                    var result = SerializePropertyItemList(jsonProp.Value, disallowPropNames, xhtmlPropNames, currentPath);
                    // An object value becomes a single item, the first of the list.
                    lionProp.LionItemObject = result?.First();
                }
                else // value is JValue
                {
                    var jsonValue = jsonProp.Value as JValue;
                    if (jsonValue != null)
                    {
                        // A null JSON value becomes an empty string.
                        var propertyString = jsonValue.Value?.ToString() ?? string.Empty;
                        if (IsXhtmlStringPropertyName(currentPath, xhtmlPropNames))
                        {
                            propertyString = WebUtility.HtmlDecode(propertyString);
                        }
                        // The value is stored in exactly one of the two slots. Translatable text
                        // goes to LionPropertyData, and everything else is kept verbatim in Info
                        // so that it survives the round trip.
                        lionProp.LionPropertyData = lionProp.Translate ? propertyString : null;
                        lionProp.Info = lionProp.Translate ? null : propertyString;
                    }
                }

                dataObj.LionItemProperties.Add(lionProp);
            }

            return dataObj;
        }

        /// <summary>
        /// Determines whether the property can be translated.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="sourceContent">The content.</param>
        /// <returns>
        ///     <c>true</c> if the property is translatable; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsAllowTranslateProperty(string name, ContentData sourceContent, Workspace workspace)
        {
            // A dotted id passes unconditionally here, and its last segment is checked when
            // SetPropertyByXmlName reaches it.
            if (name.IndexOf(".") > 0)
            {
                return true;
            }

            // A name the source does not define is never translatable.
            if (sourceContent.Property[name] == null)
            {
                return false;
            }

            // Property definitions restricted by the workspace are excluded by their definition
            // id.
            if (workspace.RestrictTranslatePropertyIds != null
                && workspace.RestrictTranslatePropertyIds.Contains(sourceContent.Property[name].PropertyDefinitionID))
            {
                return false;
            }

            // Non-language-specific properties are excluded, except content areas, which pass here
            // and are skipped separately by the callers.
            if ((!sourceContent.Property[name].IsLanguageSpecific
                && !(sourceContent.Property[name] is PropertyContentArea))
                || sourceContent.Property[name] == null)
            {
                return false;
            }

            // skip property select one, SelectOne Attribute
            var propertyInfo = sourceContent.GetType().BaseType.GetProperties().FirstOrDefault(p => p.Name == name);

            if (propertyInfo != null && propertyInfo.GetCustomAttributes(false).Any(attr => attr is SelectOneAttribute))
            {
                return false;
            }

            // Property not supported translate
            if (sourceContent.Property[name] is PropertyBoolean
                || sourceContent.Property[name] is PropertyDate
                || sourceContent.Property[name] is PropertyDateList
                || sourceContent.Property[name] is PropertyColor
                || sourceContent.Property[name] is PropertyIntegerList
                || sourceContent.Property[name] is PropertyDoubleList
                || sourceContent.Property[name] is PropertyFloatNumber
                || sourceContent.Property[name] is PropertyDropDownList
                || sourceContent.Property[name] is PropertyContentReference
                || sourceContent.Property[name] is PropertyContentReferenceList
                || sourceContent.Property[name] is PropertyNumber)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the LionItemProperty is translated .
        /// </summary>
        /// <param name="parent">The property parent name.</param>
        /// <param name="child">The property name.</param>
        /// <param name="disallowProp">Disalow translate propirty name.</param>
        /// <returns>
        ///     <c>true</c> if the property is translatable; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsTranslate(string parent, string child, List<string> disallowProp)
        {
            // Names on the caller's list are excluded, compared case-insensitively.
            if (disallowProp.Any(s => s.Equals(child, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // Skip some special property, such as IdStructure, hyperLink, Block container.
            if (child.Equals("contentTypeGuid", StringComparison.OrdinalIgnoreCase)
                || child.Equals("target", StringComparison.OrdinalIgnoreCase)
                || child.Equals("href", StringComparison.OrdinalIgnoreCase)
                || child.Equals("publicUrl", StringComparison.OrdinalIgnoreCase)
                || child.Equals("typeIdentifier", StringComparison.OrdinalIgnoreCase)
                || child.Equals("contentLink", StringComparison.OrdinalIgnoreCase)
                || (child.Equals("target", StringComparison.OrdinalIgnoreCase) && parent.Equals("attributes", StringComparison.OrdinalIgnoreCase))
                || (child.Equals("href", StringComparison.OrdinalIgnoreCase) && parent.Equals("attributes", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the LionItemProperty is XhtmlString
        /// </summary>
        /// <param name="child">The property parent name.</param>
        /// <param name="disallowProp">XhtmlString propirty name.</param>
        /// <returns>
        ///     <c>true</c> if the property is XhtmlString; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsXhtmlStringPropertyName(string child, List<string> disallowProp)
        {
            // A null list means no rich-text paths, so nothing is decoded.
            if (disallowProp == null)
            {
                return false;
            }
            // The whole path must match, ignoring case. For example, ".Body" matches ".body" but
            // not ".Teaser.Body".
            return disallowProp.Any(p => p.Equals(child, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Gets the disallow property name list.
        /// </summary>
        /// <param name="propertyList"></param>
        /// <returns></returns>
        private List<string> GetDisallowPropertyTranslate(PropertyData propertyList)
        {
            // Builds the exclusion list for a generic list property from the properties of its
            // first type argument.
            var disallowProperties = new List<string>();
            // A null value type gives an empty list.
            var genericType = (propertyList.PropertyValueType?.GenericTypeArguments)?.First();
            if (genericType == null)
            {
                return disallowProperties;
            }
            foreach (var propertyInfo in genericType.GetProperties())
            {
                if (propertyInfo != null)
                {
                    // SelectOne fields are excluded, because their values are fixed choices.
                    if (propertyInfo.GetCustomAttributes(false).Any(attr => attr is SelectOneAttribute))
                    {
                        disallowProperties.Add(propertyInfo.Name);
                    }
                }
                // Reference-typed fields are excluded too, because they hold ids rather than text.
                if (propertyInfo.PropertyType == typeof(ContentReference)
                    || propertyInfo.PropertyType == typeof(List<ContentReference>))
                {
                    disallowProperties.Add(propertyInfo.Name);
                }

            }
            return disallowProperties;
        }

        /// <summary>
        /// Gets the XhtmlString property list.
        /// </summary>
        /// <param name="genericType"></param>
        /// <returns></returns>
        private static List<string> GetXhtmlStringPropertyName(Type genericType, string nestedName = "")
        {
            // Collects the dotted paths of rich-text fields, in the same leading-dot format that
            // GetLionItemObject builds.
            var xhtmlStringProps = new List<string>();
            if (genericType == null)
            {
                return xhtmlStringProps;
            }
            foreach (var propertyInfo in genericType.GetProperties())
            {
                if (propertyInfo == null)
                {
                    continue;
                }
                // For example, an empty nestedName and a property named Body give ".Body"; inside
                // Teaser they give ".Teaser.Body".
                var propertyName = $"{nestedName}.{propertyInfo.Name}";
                if (propertyInfo.PropertyType != null && propertyInfo.PropertyType.GetGenericArguments().Length > 0)
                {
                    // A generic property whose first type argument derives directly from
                    // BlockData, or a property carrying an EditorDescriptor attribute, is
                    // descended into through that type argument instead of being checked itself.
                    if (propertyInfo.PropertyType.GetGenericArguments().First().BaseType?.FullName == typeof(BlockData).FullName
                        || propertyInfo.CustomAttributes.Any(cus => cus.AttributeType.FullName == typeof(EditorDescriptorAttribute).FullName))
                    {
                        xhtmlStringProps.AddRange(GetXhtmlStringPropertyName(propertyInfo.PropertyType.GetGenericArguments().First(), propertyName));
                        continue;
                    }
                }
                // Only a direct base of BlockData counts, because FullName is compared with the
                // immediate base type.
                if (propertyInfo.PropertyType.BaseType?.FullName == typeof(BlockData).FullName)
                {
                    xhtmlStringProps.AddRange(GetXhtmlStringPropertyName(propertyInfo.PropertyType, propertyName));
                }
                else if (propertyInfo.PropertyType.FullName == typeof(XhtmlString).FullName || propertyInfo.PropertyType.FullName == typeof(IList<XhtmlString>).FullName)
                {
                    // Both a single XhtmlString and an IList of them are recorded as rich-text
                    // paths.
                    xhtmlStringProps.Add(propertyName);
                }
            }
            return xhtmlStringProps;
        }

        /// <summary>
        /// Finds the location of content, which is from Optimizely root.
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="id">Edit Mode content id.</param>
        /// <returns></returns>
        private string FindLocation(Dictionary<int, IContent> dict, int id)
        {
            // Builds a slash-separated path from the root to the content. The dictionary caches
            // loaded items for this one call chain.
            const string CUSTOM_NAME = "Content Assets";

            var location = string.Empty;

            IContent iContent;
            if (!dict.ContainsKey(id))
            {
                // Items not yet in the cache are loaded from the repository.
                var iContentId = new ContentReference(id);
                // get site content
                iContent = _contentRepository.Get<IContent>(iContentId);
                if (iContent != null)
                {
                    dict.Add(iContent.ContentLink.ID, iContent);
                }
            }
            else
            {
                iContent = dict[id];
            }

            if (iContent != null)
            {
                // The root contributes an empty name, so paths start with "/", and the content
                // assets folder is shown as "For this page". For example, Root > Start > About
                // gives "/Start/About".
                var name = (iContent.Name == "Root") ? string.Empty : (iContent.Name == CUSTOM_NAME) ? "For this page" : iContent.Name;
                if (!ContentReference.IsNullOrEmpty(iContent.ParentLink))
                {
                    // Recurses to the parent first, so the names come out in root-to-leaf order.
                    location = FindLocation(dict, iContent.ParentLink.ID) + "/" + name;
                }
                else
                {
                    // An item without a parent contributes its name alone.
                    location = name;
                }
            }

            // An empty string is returned if the item could not be loaded.
            return location;
        }

        /// <summary>
        /// Resolves the type of the back.
        /// </summary>
        /// <param name="backingType">Type of the back.</param>
        /// <returns></returns>
        private static Type ResolveBackingType(Type backingType)
        {
            // Long strings are checked first, so a type matching both checks maps to
            // PropertyLongString.
            if (typeof(PropertyLongString).IsAssignableFrom(backingType) || backingType.IsSubclassOf(typeof(PropertyLongString)))
            {
                return typeof(PropertyLongString);
            }
            if (typeof(PropertyString).IsAssignableFrom(backingType) || backingType.IsSubclassOf(typeof(PropertyString)))
            {
                return typeof(PropertyString);
            }

            // Null tells SerializeProperties to skip the property.
            return null;
        }
        /// <summary>
        /// Gets the value of PropertyData.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="property">the PropertyData</param>
        /// <param name="propertyType">property type(must cannot empty)</param>
        /// <returns></returns>
        private static string GetCustomValue(ContentData page, PropertyData property, string propertyType)
        {
            // Include some language specific property. Ex.
            // PropertyBoolean, PropertyDate, PropertyFloatNumber, PropertyNumber, PropertyDropDownList, PropertyCategory, PropertyColor.
            // currently Get the expected property.

            if (propertyType == "PropertyLongString" || propertyType == "PropertyString")
            {
                // The property's stored form is read from the content's own collection and
                // returned as the package text.
                return (string)page.Property[property.Name].SaveData(page.Property);
            }

            // Other type labels give null, so the entry is dropped.
            return null;
        }
        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static string GetPropertyType(Type type)
        {
            var typeName = "";
            // Maps a type name to the label that GetCustomValue compares against.
            switch (type.Name)
            {
                case "PropertyLongString":
                    typeName = "PropertyLongString";
                    break;
                case "String[]":
                    typeName = "text";
                    break;
                case "PropertyString":
                    typeName = "PropertyString";
                    break;
                case "String":
                    typeName = "text";
                    break;
                case "XhtmlString":
                    typeName = "XhtmlString";
                    break;
                case "html":
                    typeName = "html";
                    break;
                case "ContentArea":
                    typeName = "ContentArea";
                    break;
                case "ContentReference":
                    typeName = "ContentReference";
                    break;
                case "LinkItemCollection":
                    typeName = "LinkItemCollection";
                    break;
                case "ContentReferenceList":
                    typeName = "ContentReferenceList";
                    break;
                default:
                    // Unknown names give null, unless the generic check below applies.
                    typeName = null;
                    break;
            }
            if (typeName == null && type.IsGenericType)
            {
                // Only IList<> and IEnumerable<> definitions count. For example, List<string>
                // keeps null, while IList<string> gives "GenericList".
                if (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    typeName = "GenericList";
                }
            }
            return typeName;
        }
        #endregion
    }
} 
