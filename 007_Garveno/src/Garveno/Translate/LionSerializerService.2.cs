/*
 * Turns CMS content into Page and Block transfer objects for a translation job, reading properties
 * in the job's source language. Page serialization embeds the nested blocks that the job also
 * selected. It removes those blocks and the page itself from a caller-supplied list passed by
 * reference, so that list ends up holding only content not yet embedded. Block serialization
 * embeds selected nested blocks other than itself. Both pass each nested item to a private
 * serializer that picks a Page, Block or generic Page shape by content type, and all resolve
 * relative edit and public URLs against the content's site URL.
 */
namespace Garveno.Translate {
    using System.Collections.Generic;
    using System.Linq;

    using EPiServer;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.Editor;
    using EPiServer.Web.Routing;

    using Helpers;

    using Garveno.Translate.Extensions;
    using Garveno.Translate.Xml;

    /// <summary>
    /// Lion Serializer Service to serializer content
    /// </summary>
    public class LionSerializerService : ILionSerializerService {
        #region Fields

        /// <summary>
        /// The content repository
        /// </summary>
        private readonly IContentRepository _contentRepository;

        /// <summary>
        /// The content type repository
        /// </summary>
        private readonly IContentTypeRepository _contentTypeRepository;

        /// <summary>
        ///     The url resolver.
        /// </summary>
        private readonly IUrlResolver _urlResolver;

        /// <summary>
        ///     The lion storage service.
        /// </summary>
        private readonly ILionStorageService _lionStorageService;

        #endregion

        #region Constructors

        /// <summary>
        ///     The constructor
        /// </summary>
        /// <param name="contentRepository">The content repository.</param>
        /// <param name="contentTypeRepository">The content type repository.</param>
        /// <param name="urlResolver">The url resolver.</param>
        /// <param name="lionStorageService">The lion storage service.</param>
        public LionSerializerService(
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            IUrlResolver urlResolver,
            ILionStorageService lionStorageService) {
            // Dependencies are kept as given; the storage service supplies nested contents during
            // serialization.
            this._contentRepository = contentRepository;
            this._contentTypeRepository = contentTypeRepository;
            this._urlResolver = urlResolver;
            this._lionStorageService = lionStorageService;
        }

        #endregion

        #region Serialize Methods

        /// <summary>
        ///     Get Page /Container Page type with nested blocks and content area
        /// </summary>
        /// <param name="latestVersionContent">
        ///     The page content
        /// </param>
        /// <param name="job">
        ///     The job
        /// </param>
        /// <param name="workspace">The workspace</param>
        /// <param name="shouldOnlyBlocksBeChooseSpecific"></param>
        /// <returns>
        ///     The <see cref="IAssetDtoType" />.
        /// </returns>
        public IAssetDtoType SerializePageWithNestedContents(IContent latestVersionContent, TranslationProject job, Workspace workspace, ref List<IContent> shouldOnlyBlocksBeChooseSpecific) {
            // Blocks are handled by SerializeBlockWithNestedContents, so a null here tells the
            // caller the content is not a page-level item.
            if (latestVersionContent is BlockData) {
                return null;
            }

            // Init master languages
            var language = new LanguageSelector(job.SourceLanguage);

            // Prepare for site url
            var siteUrl = UrlHelper.GetSiteThroughIContent(latestVersionContent);
            // Properties are read through the workspace settings in the job's source language; a
            // job with SourceLanguage en reads the en version of each property.
            var propertiesList = ConnectorHelper.GetPropertiesList(
                workspace,
                latestVersionContent as ContentData,
                latestVersionContent.ContentLink.ID,
                language);

            // The content itself is dropped from the by-ref list first, so it is no longer counted
            // as needing separate handling; the assignment hands the caller a new list object
            // rather than changing the old one.
            shouldOnlyBlocksBeChooseSpecific = shouldOnlyBlocksBeChooseSpecific.Where(b => b.ContentLink.ID != latestVersionContent.ContentLink.ID).ToList();

            if (latestVersionContent is PageData) {
                var url = _urlResolver.GetUrl(latestVersionContent.ContentLink);
                var editUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);
                // Only nested blocks that the job also selected are embedded: a page holding
                // blocks 10 and 11, with only block 11 in job.Content, embeds just block 11. The
                // filter is lazy and is evaluated again by both the removal below and the loop.
                var nestedBlocks =
                    this._lionStorageService.GetNestedContents(latestVersionContent, language).Where(
                        c => c is BlockData && job.Content != null && job.Content.Items.Any(item => item.ContentLink.ID == c.ContentLink.ID));
                // Embedded blocks are removed from the by-ref list so it no longer lists them as
                // needing separate handling; with list IDs 5, 11 and 12 and block 11 embedded, the
                // list becomes 5 and 12.
                shouldOnlyBlocksBeChooseSpecific = shouldOnlyBlocksBeChooseSpecific.Where(b => !nestedBlocks.Any(nb => nb.ContentLink.ID == b.ContentLink.ID)).ToList();
                var includeBlocks = new List<Block>();
                foreach (var nestedBlock in nestedBlocks) {
                    // Nested blocks go through SerializeContent, which does not look for further
                    // nesting, so only one level of blocks is embedded.
                    includeBlocks.Add(this.SerializeContent(nestedBlock, job, workspace) as Block);
                }

                // Relative edit and public URLs are prefixed with the site URL while absolute ones
                // are kept as they are; the URL segment comes from the page's URLSegment.
                return new Page {
                    Id = latestVersionContent.ContentLink.ID,
                    Name = latestVersionContent.Name,
                    Translate = job.IsTranslatePageName,
                    UrlSegment =
                        new UrlSegmentProperty {
                            Data = latestVersionContent is PageData ? (latestVersionContent as PageData).URLSegment : string.Empty,
                            Translate = job.IsTranslateUrl
                        },
                    Properties = new PageProperties { Property = propertiesList?.ToArray() },
                    IncludedBlocks = includeBlocks.ToArray(),
                    PageTypeName = this._contentTypeRepository.Load(latestVersionContent.ContentTypeID).Name,
                    InternalUrl = editUrl.IsAbsoluteUrl() ? editUrl : string.Concat(siteUrl, editUrl),
                    ExternalUrl = url.IsAbsoluteUrl() ? url : string.Concat(siteUrl, url),
                };
            }

            // Content that is neither a page nor a block gets the same Page shape, but its URL
            // segment carries the resolved public URL instead of a URLSegment value, and no blocks
            // are embedded.
            var urlUsed = _urlResolver.GetUrl(latestVersionContent.ContentLink);
            var editUrlUsed = PageEditing.GetEditUrl(latestVersionContent.ContentLink);

            return new Page {
                Id = latestVersionContent.ContentLink.ID,
                Name = latestVersionContent.Name,
                Translate = job.IsTranslatePageName,
                UrlSegment =
                    new UrlSegmentProperty {
                        Data = urlUsed,
                        Translate = job.IsTranslateUrl
                    },
                Properties = new PageProperties { Property = propertiesList?.ToArray() },
                PageTypeName = this._contentTypeRepository.Load(latestVersionContent.ContentTypeID)?.Name,
                InternalUrl = editUrlUsed.IsAbsoluteUrl() ? editUrlUsed : string.Concat(siteUrl, editUrlUsed),
                ExternalUrl = urlUsed.IsAbsoluteUrl() ? urlUsed : string.Concat(siteUrl, urlUsed),
            };
        }

        /// <summary>
        ///     Get Page /Container Page type with nested blocks and content area
        /// </summary>
        /// <param name="latestVersionContent">
        ///     The page content
        /// </param>
        /// <param name="job">
        ///     The job
        /// </param>
        /// <param name="workspace">The workspace</param>
        /// <returns>
        ///     The <see cref="IAssetDtoType" />.
        /// </returns>
        public IAssetDtoType SerializeBlockWithNestedContents(IContent latestVersionContent, TranslationProject job, Workspace workspace) {
            // Mirror of the page method's guard: anything that is not a block returns null.
            if (!(latestVersionContent is BlockData)) {
                return null;
            }

            // Init master languages
            var language = new LanguageSelector(job.SourceLanguage);

            // Prepare for site url
            var siteUrl = UrlHelper.GetSiteThroughIContent(latestVersionContent);
            var propertiesList = ConnectorHelper.GetPropertiesList(
                workspace,
                latestVersionContent as ContentData,
                latestVersionContent.ContentLink.ID,
                language);

            var editUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);
            // The block itself is excluded from its own nested contents, and only blocks the job
            // also selected are embedded; unlike the page method, no by-ref list is updated here.
            var nestedBlocks =
                this._lionStorageService.GetNestedContents(latestVersionContent, language).Where(
                    c => c is BlockData && c.ContentLink.ID != latestVersionContent.ContentLink.ID && job.Content != null && job.Content.Items.Any(item => item.ContentLink.ID == c.ContentLink.ID));
            var includeBlocks = new List<Block>();
            foreach (var nestedBlock in nestedBlocks) {
                includeBlocks.Add(this.SerializeContent(nestedBlock, job, workspace) as Block);
            }

            // Blocks carry no URL segment, public URL or type name, only properties, embedded
            // blocks and the edit URL made absolute.
            return new Block {
                Id = latestVersionContent.ContentLink.ID,
                Name = latestVersionContent.Name,
                Properties = new PageProperties { Property = propertiesList?.ToArray() },
                IncludedBlocks = includeBlocks.ToArray(),
                InternalUrl = editUrl.IsAbsoluteUrl() ? editUrl : string.Concat(siteUrl, editUrl),
            };
        }

        /// <summary>
        /// Get Content
        /// </summary>
        /// <param name="latestVersionContent">
        ///     The page content
        /// </param>
        /// <param name="job">
        ///     The job
        /// </param>
        /// <param name="workspace">The workspace</param>
        /// <returns>
        ///     The <see cref="IAssetDtoType" />.
        /// </returns>
        private IAssetDtoType SerializeContent(IContent latestVersionContent, TranslationProject job, Workspace workspace) {
            // Init master languages
            var language = new LanguageSelector(job.SourceLanguage);

            // Prepare for site url
            var siteUrl = UrlHelper.GetSiteThroughIContent(latestVersionContent);
            // Properties are read exactly as in the public methods, so an embedded item carries
            // the same property set it would have if serialized on its own.
            var propertiesList = ConnectorHelper.GetPropertiesList(
                workspace,
                latestVersionContent as ContentData,
                latestVersionContent.ContentLink.ID,
                language);

            // The public methods pass only BlockData here, so they receive the Block branch; the
            // page and fallback branches build the same shapes as SerializePageWithNestedContents
            // but without embedded blocks.
            if (latestVersionContent is PageData) {
                var url = _urlResolver.GetUrl(latestVersionContent.ContentLink);
                var editUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);

                return new Page {
                    Id = latestVersionContent.ContentLink.ID,
                    Name = latestVersionContent.Name,
                    Translate = job.IsTranslatePageName,
                    UrlSegment =
                        new UrlSegmentProperty {
                            Data = latestVersionContent is PageData ? (latestVersionContent as PageData).URLSegment : string.Empty,
                            Translate = job.IsTranslateUrl
                        },
                    Properties = new PageProperties { Property = propertiesList?.ToArray() },
                    PageTypeName = this._contentTypeRepository.Load(latestVersionContent.ContentTypeID).Name,
                    InternalUrl = editUrl.IsAbsoluteUrl() ? editUrl : string.Concat(siteUrl, editUrl),
                    ExternalUrl = url.IsAbsoluteUrl() ? url : string.Concat(siteUrl, url),
                };
            }

            if (latestVersionContent is BlockData) {
                var editUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);

                return new Block {
                    Id = latestVersionContent.ContentLink.ID,
                    Name = latestVersionContent.Name,
                    Properties = new PageProperties { Property = propertiesList?.ToArray() },
                    InternalUrl = editUrl.IsAbsoluteUrl() ? editUrl : string.Concat(siteUrl, editUrl),
                };
            }

            // Fallback for other content: the resolved public URL doubles as the URL segment data,
            // and a content type that does not load leaves PageTypeName null.
            var contentUrl = _urlResolver.GetUrl(latestVersionContent.ContentLink);
            var contentEditUrl = PageEditing.GetEditUrl(latestVersionContent.ContentLink);

            return new Page {
                Id = latestVersionContent.ContentLink.ID,
                Name = latestVersionContent.Name,
                Translate = job.IsTranslatePageName,
                UrlSegment =
                    new UrlSegmentProperty {
                        Data = contentUrl,
                        Translate = job.IsTranslateUrl
                    },
                Properties = new PageProperties { Property = propertiesList?.ToArray() },
                PageTypeName = this._contentTypeRepository.Load(latestVersionContent.ContentTypeID)?.Name,
                InternalUrl = contentEditUrl.IsAbsoluteUrl() ? contentEditUrl : string.Concat(siteUrl, contentEditUrl),
                ExternalUrl = contentUrl.IsAbsoluteUrl() ? contentUrl : string.Concat(siteUrl, contentUrl),
            };
        }
        #endregion
    }
}
