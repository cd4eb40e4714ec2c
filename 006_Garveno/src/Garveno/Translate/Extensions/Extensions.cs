/*
 * Turns CMS content into nodes for a translation-selection tree, and moves property values between
 * content and the translation XML types. TreeNode, BlockTreeNode and RelatedTreeNode build their
 * nodes the same way: name, children flag, ID and selection come first, then translated languages
 * from the version list, missing languages as the rest of the available ones, and referenced block
 * and page IDs from TreeStoreHelper. GetPropertyValue converts a stored value into an export
 * shape, and SetPropertyValue maps the same shapes back and marks properties modified.
 * GetReferencedContent walks content areas and references to gather nested blocks, and UrlHelper
 * resolves the site's base URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Serialization;
using EPiServer.ServiceLocation;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.Workspace.Helpers;
using Microsoft.Extensions.Logging;
using Garveno.Translate.Xml;

namespace Garveno.Translate.Extensions
{
    static class Extensions
    {
        static readonly ILogger _logger = MicrosoftLogger.GetMicrosoftLogger();

        /// <summary>
        /// Returns null for deleted content; otherwise data must also be an IContent, since every
        /// field below reads it through that cast.
        /// </summary>
        public static TreeNode TreeNode(this ContentData data, IContentRepository contentRepository, IEnumerable<IContent> alreadyAddedContent, LanguageSelector languageSelector, string[] availableLanguages, bool isCommerce = false, TranslationProject translationProject = null, bool displayCodeForCommerceNode = false)
        {
            if ((data as IContent).IsDeleted) return null;
            TreeNode node = new TreeNode
            {
                Name = ((IContent)data).Name,
                HasChildren = contentRepository.GetChildren<ContentData>(((IContent)data).ContentLink, languageSelector).Any(c => c != null || c is ContentFolder),
                ID = ((IContent)data).ContentLink.ID.ToString(),
                Selected = alreadyAddedContent.Any(x => x.ContentLink.ID == ((IContent)data).ContentLink.ID),
                Selectable = true,
                Type = GetTypeContent((IContent)data)
            };

            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();

            // Languages come from every stored version, drafts included, so versions in en, en and
            // sv give ["en", "sv"].
            node.TranslatedLanguages = contentVersionRepository.List(((IContent)data).ContentLink)
                .Select(v => v.LanguageBranch)
                .Distinct()
                .ToArray();


            // Keeps the order of availableLanguages and compares ordinally; with available [en,
            // sv, de] and translated [en, sv] this gives [de].
            node.MissingLanguages = availableLanguages.Where(l => node.TranslatedLanguages.All(tl => tl != l)).ToArray();

            // The empty list is the starting set of references already seen by the helper; block
            // IDs are kept as strings, page IDs as ints.
            node.ReferencedBlocks = TreeStoreHelper.GetReferencedContent((IContent)data, contentRepository, languageSelector, new List<ContentReference>()).Select(cr => cr.ID.ToString()).ToArray();
            node.ReferencedPages = TreeStoreHelper.GetReferencedPageContent((IContent)data, contentRepository, languageSelector).Select(cr => cr.ID).ToArray();

            return node;
        }

        /// <summary>
        /// Classifies content as "page" or "block" for the tree, and returns an empty string for
        /// null or any other type.
        /// </summary>
        private static string GetTypeContent(IContent content)
        {
            if (content == null)
            {
                return string.Empty;
            }

            if (content is PageData)
            {
                return "page";
            }

            if (content is BlockData)
            {
                return "block";
            }

            Type cattType = null;
            try
            {
                // The category base type is looked up by reflection, so the category library is
                // only needed if it is already loaded. Any failure while resolving it leaves
                // cattType null.
                var catAssemblyName = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.GetName().Name == "Geta.Optimizely.Categories")?.GetName()?.FullName;
                cattType = Type.GetType($"Geta.Optimizely.Categories.CategoryData, {catAssemblyName}");
            }
            catch { }
            // IsSubclassOf is false for the type itself, so only types derived from CategoryData
            // are reported as pages.
            if (cattType != null && content.GetType().IsSubclassOf(cattType))
            {
                return "page";
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike TreeNode, this counts only block and folder children, treats a failing child
        /// lookup as having no children, lets only blocks be selected (folders are just browsable),
        /// and sets no Type.
        /// </summary>
        public static TreeNode BlockTreeNode(this IContent data, IContentRepository cr, IEnumerable<IContent> alreadyAddedContent, LanguageSelector languageSelector, string[] availableLanguages)
        {
            if (data.IsDeleted) return null;
            TreeNode node = new TreeNode
            {
                Name = data.Name
            };
            try
            {
                node.HasChildren = cr.GetChildren<IContent>(data.ContentLink, languageSelector).Any(c => c is BlockData || c is ContentFolder);
            }
            catch (Exception)
            {
                node.HasChildren = false;
            }
            node.ID = data.ContentLink.ID.ToString();
            node.Selected = alreadyAddedContent.Any(x => x.ContentLink.ID == data.ContentLink.ID);
            node.Selectable = data is BlockData;

            var contentVersionRepository = ServiceLocator.Current.GetInstance<EPiServer.Core.IContentVersionRepository>();

            node.TranslatedLanguages = contentVersionRepository.List(data.ContentLink)
                .Select(v => v.LanguageBranch)
                .Distinct()
                .ToArray();

            node.MissingLanguages = availableLanguages.Where(l => node.TranslatedLanguages.All(tl => tl != l)).ToArray();

            node.ReferencedBlocks = TreeStoreHelper.GetReferencedContent(data, cr, languageSelector,new List<ContentReference>()).Select(c => c.ID.ToString()).ToArray();
            node.ReferencedPages = TreeStoreHelper.GetReferencedPageContent(data, cr, languageSelector).Select(c => c.ID).ToArray();
            return node;
        }

        /// <summary>
        /// Builds a node for content already picked as related: it is always marked selected, skips
        /// the deleted check and ignores any already-added list.
        /// </summary>
        public static TreeNode RelatedTreeNode(this ContentData data, IContentRepository contentRepository, LanguageSelector languageSelector, string[] availableLanguages, bool isCommerce = false, TranslationProject translationProject = null)
        {
            TreeNode node = new TreeNode
            {
                Name = ((IContent)data).Name,
                HasChildren = contentRepository.GetChildren<ContentData>(((IContent)data).ContentLink, languageSelector).Any(c => c != null || c is ContentFolder),
                ID = ((IContent)data).ContentLink.ID.ToString(),
                Selected = true,
                Selectable = true,
                Type = GetTypeContent((IContent)data)
            };

            var contentVersionRepository = ServiceLocator.Current.GetInstance<EPiServer.Core.IContentVersionRepository>();

            node.TranslatedLanguages = contentVersionRepository.List(((IContent)data).ContentLink)
                .Select(v => v.LanguageBranch)
                .Distinct()
                .ToArray();

            node.MissingLanguages = availableLanguages.Where(l => node.TranslatedLanguages.All(tl => tl != l)).ToArray();

            node.ReferencedBlocks = TreeStoreHelper.GetReferencedContent((IContent)data, contentRepository, languageSelector, new List<ContentReference>()).Select(cr => cr.ID.ToString()).ToArray();
            node.ReferencedPages = TreeStoreHelper.GetReferencedPageContent((IContent)data, contentRepository, languageSelector).Select(cr => cr.ID).ToArray();
            return node;
        }


        /// <summary>
        /// Writes a translated value into writable content and returns whether anything now counts
        /// as modified. A null current value is left as it is and gives false, except in the
        /// Block[] branch.
        /// </summary>
        public static bool SetPropertyValue(this ContentData contentData, string propertyName, object data, LanguageSelector sourceLanguage, LanguageSelector targetLanguage)
        {
            bool alreadyModified = false;
            var _ = LogHelper.GetLogger();
            //For nested properties.  e.g. Block1.Property1
            if (propertyName.IndexOf(".") > 0)
            {
                // A path such as "Block1.Heading" splits into ["Block1", "Heading"]; the first
                // segment must be a local block (ContentData), and the call recurses on the rest.
                List<string> childPropertyPath = propertyName.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).ToList();

                ContentData blockData = contentData[childPropertyPath[0]] as ContentData;
                string restPropertyPath = String.Join(".", childPropertyPath.Skip(1));

                if (blockData == null)
                {
                    throw new System.Exception($"Failed to get reference to BlockData property {childPropertyPath[0]} on content {contentData.GetType().Name}. It may the property was removed from content type definition");
                }
                var blockPropertyModified = blockData.SetPropertyValue(restPropertyPath, data, sourceLanguage, targetLanguage);
                // Flags the parent block property so the change in the nested property is saved
                // with the owning content.
                if (blockPropertyModified && contentData.Property[childPropertyPath[0]] != null && !contentData.Property[childPropertyPath[0]].IsModified)
                {
                    //block has been modified by set the modified property only when needed
                    contentData.Property[childPropertyPath[0]].IsModified = true;
                }

                if (contentData.Property[childPropertyPath[0]] != null && contentData.Property[childPropertyPath[0]].IsModified)
                {
                    //if the property is property of content(contentData[childPropertyPath[0]]) has been modified
                    // by something else(in this case when the insert link translation with block property
                    // but the link param was empty and the link translation get to the block property again to write there too
                    // and make the content to modified/workInProgress instead of just AwaitingTranslation)
                    // the property NEED to continue to modified state not go to false after out of this property loop
                    return true;
                }


                return blockPropertyModified;
            }

            // This is null when the content type has no property of this name.
            var propertyType = contentData.Property[propertyName]?.PropertyValueType;
            if (propertyType != null)
            {
                // Content areas are reported as modified even though nothing is written.
                if (typeof(ContentArea).IsAssignableFrom(propertyType) || propertyType.IsSubclassOf(typeof(ContentArea)))
                {
                    // No logic for content areas yet, must manually add / remove
                    return true;
                }
            }

            if ((data is Link[]) && contentData[propertyName] != null)
            {
                // Rebuilds the link collection from the exported Link items; Href and Target are
                // taken from their Value fields, as produced by GetPropertyValue.
                LinkItemCollection links = new LinkItemCollection();
                foreach (var l in (Link[])data)
                {
                    links.Add(new LinkItem
                    {
                        Href = l.Href.Value,
                        Title = l.Title,
                        Target = l.Target?.Value,
                        Text = l.Text
                    });
                }

                contentData[propertyName] = links;
                contentData.Property[propertyName].IsModified = true;
                alreadyModified = true;
            }
            else if (data is GenericString[] strings && contentData[propertyName] != null)
            {
                // Reverses the GenericString wrapping from GetPropertyValue by assigning the
                // sequence of Item strings.
                contentData[propertyName] = strings.Select(s => s.Item);
                contentData.Property[propertyName].IsModified = true;
                alreadyModified = true;
            }
            else if (data is Block[] blocks)
            {
                // Shared blocks are saved as their own content items, one per exported block,
                // rather than written into this property.
                foreach (var b in blocks)
                {
                    EPiServer.Core.ContentReference newRef = new EPiServer.Core.ContentReference(b.Id);
                    var cr = ServiceLocator.Current.GetInstance<IContentRepository>();
                    BlockData blockData = cr.Get<BlockData>(newRef, sourceLanguage);
                    BlockData newBlock = cr.Get<BlockData>(newRef, targetLanguage);
                    // When the target-language load yields null, a new language branch of the
                    // block is created to receive the translation.
                    if (newBlock == null)
                    {
                        newBlock = cr.CreateLanguageBranch<BlockData>(newRef, targetLanguage);
                    }

                    BlockData w = newBlock.CreateWritableClone();
                    if (b.Properties.Property != null)
                    {
                        foreach (var p in b.Properties.Property)
                        {
                            // Nested values are written through this same method, and its return
                            // value is not used here.
                            w.SetPropertyValue(p.Id, p.Data, sourceLanguage, targetLanguage);
                        }
                    }

                    // Reflection selects the block's own properties, those not declared on
                    // BlockData, whose type name is exactly ContentArea or ContentReference.
                    foreach (var p in w.GetType().GetProperties()
                        .Where(x => !typeof(BlockData).GetProperties().Select(y => y.Name).Contains(x.Name))
                        .Where(x => x.PropertyType.Name == "ContentArea" || x.PropertyType.Name == "ContentReference"))
                    {
                        if (p.CanWrite)
                        {
                            var customAttributes = Attribute.GetCustomAttributes(p);
                            // Matching uses attribute value equality against a default-constructed
                            // CultureSpecificAttribute. Matching properties get the
                            // source-language value, because the translation payload carries no
                            // content areas or references.
                            if (customAttributes.Contains(new CultureSpecificAttribute()))
                            {
                                w[p.Name] = blockData[p.Name];
                            }
                        }
                    }
                    ((IContent)w).Name = b.Name;
                    // The save skips validation and uses AccessLevel.NoAccess as the required
                    // access level.
                    cr.Save((IContent)w, EPiServer.DataAccess.SaveAction.Save | EPiServer.DataAccess.SaveAction.SkipValidation, EPiServer.Security.AccessLevel.NoAccess);

                }
                alreadyModified = true;
            }
            else if (data is XmlNode[])
            {
                // List properties arrive as JSON text in the first XmlNode, HTML-encoded. It is
                // decoded and deserialized with the JSON serializer.
                if (propertyType != null && propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
                {
                    var s = ServiceLocator.Current.GetInstance<IObjectSerializerFactory>().GetSerializer("application/json");
                    // IList<ContentReference> is deserialized to that declared interface type;
                    // other lists use the runtime type of the current value.
                    if (propertyType == typeof(System.Collections.Generic.IList<ContentReference>) && contentData[propertyName] != null)
                    {
                        //special case for reused property type
                        var cc = s.Deserialize(System.Web.HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value), typeof(System.Collections.Generic.IList<ContentReference>));
                        contentData[propertyName] = cc;
                        contentData.Property[propertyName].IsModified = true;
                        alreadyModified = true;
                    }
                    else if (contentData[propertyName] != null)
                    {
                        var jsonType = contentData[propertyName].GetType();
                        var isc = s.Deserialize(System.Web.HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value), jsonType);
                        contentData[propertyName] = isc;
                        contentData.Property[propertyName].IsModified = true;
                        alreadyModified = true;
                    }
                }
                else if (contentData[propertyName] != null)
                {
                    // Non-list values use only the first node's HTML-decoded text.
                    contentData[propertyName] = System.Web.HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value);
                    contentData.Property[propertyName].IsModified = true;
                    alreadyModified = true;
                }
            }
            else if (contentData[propertyName] != null)
            {
                // Any other payload is assigned unchanged.
                contentData[propertyName] = data;
                contentData.Property[propertyName].IsModified = true;
                alreadyModified = true;
            }

            return alreadyModified;
        }

        /// <summary>
        /// Produces the export form of a property, mirroring the shapes that SetPropertyValue
        /// accepts. The sourceLanguage argument is not read.
        /// </summary>
        public static object GetPropertyValue(this ContentData contentData, string propertyName, LanguageSelector sourceLanguage)
        {
            PropertyData property = contentData.Property[propertyName];

            if (property?.Value == null)
            {
                // When the property is missing or holds null, the value comes from the plain
                // name-based lookup instead of the conversions below.
                return contentData.GetPropertyValue(propertyName);
            }

            var xhtml = property as PropertyXhtmlString;
            if (xhtml != null)
            {
                // XHTML is exported in its raw stored form rather than as the rendered string.
                return xhtml.ToRawProperty().Value;
            }
            var value = property.Value;
            // Each link becomes a Link whose Href and Target are flagged Translate = false,
            // leaving Text and Title open to translation.
            if (value.GetType() == typeof(LinkItemCollection))
            {
                LinkItemCollection links = (LinkItemCollection)value;
                List<Link> link = new List<Link>();
                foreach (var l in links)
                {
                    Link xl = new Link()
                    {
                        Href = new Href()
                        {
                            Value = l.Href,
                            Translate = false
                        },
                        Target = new Target()
                        {
                            Value = l.Target,
                            Translate = false
                        },
                        Text = l.Text,
                        Title = l.Title
                    };
                    link.Add(xl);
                }
                return link.ToArray();
            }
            // Content areas, references and numeric or date lists are not exported as values;
            // their blocks are gathered through GetReferencedContent instead.
            if (value.GetType() == typeof(ContentArea) || value.GetType() == typeof(ContentReference) || value is IEnumerable<int> || value is IEnumerable<DateTime> || value is IEnumerable<double>)
            {
                return null;
            }

            // A property declared as String[] is exported as one newline-joined string, so
            // ["a","b"] becomes "a\nb". Other string sequences become GenericString items.
            if (value is IEnumerable<string> s)
            {
                if (property.PropertyValueType.Name == "String[]")
                {
                    return String.Join("\n", s);
                }
                return s.Select(s => new GenericString { Item = s }).ToArray();
            }
            // Any other generic value is exported as the raw long string if it is a
            // PropertyLongString, otherwise as serializer output.
            if (value.GetType().IsGenericType)
            {
                if (property is PropertyLongString)
                {
                    return property.ToRawProperty().Value;
                }
                var serializer = ServiceLocator.Current.GetInstance<IObjectSerializer>();
                return serializer.Serialize(property.Value);
            }
            return contentData.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Gathers, depth first, the blocks reachable from one property: a content area's items or
        /// a single reference. Only references that load as BlockData in the source language are
        /// kept, so pages drop out.
        /// </summary>
        public static List<ContentReference> GetReferencedContent(this ContentData contentData, string propertyName, LanguageSelector sourceLanguage, List<ContentReference> blocksToBeTranslated)
        {
            List<ContentReference> references = new List<ContentReference>();

            PropertyData property = contentData.Property[propertyName];
            if (property == null)
            {
                //property not found!!!!
                return references;
            }
            var value = property.Value;
            if (value == null)
            {
                return references;
            }
            if (value.GetType() != typeof(ContentArea) && value.GetType() != typeof(ContentReference))
            {
                return references;
            }

            if (value.GetType() == typeof(ContentArea))
            {
                ((ContentArea)value).Items.ToList().ForEach(x => references.Add(x.ContentLink));
            }
            else if (value.GetType() == typeof(ContentReference))
            {
                var temp = (ContentReference)value;
                references.Add(temp);
            }

            var blocksToCondensed = new List<ContentReference>();
            var tempBlocksReferences = new List<ContentReference>();
            // blocksToBeTranslated acts as the set already seen; the copy grows as blocks are
            // found, so recursion does not revisit them and the caller's list stays unchanged.
            tempBlocksReferences.AddRange(blocksToBeTranslated);

            foreach (var reference in references)
            {
                if (!blocksToBeTranslated.Contains(reference))
                {
                    // When TryGet fails, blockData stays null and the reference is skipped.
                    ServiceLocator.Current.GetInstance<IContentRepository>().TryGet(reference, sourceLanguage, out BlockData blockData);
                    if (blockData != null)
                    {
                        // For example, area [A] where A has area [B] gives [A, B]; if B's area
                        // points back to A, A is already in the seen set and is not followed
                        // again.
                        blocksToCondensed.Add(reference);
                        tempBlocksReferences.Add(reference);
                        foreach (var block in blockData.Property)
                        {
                            // Nested results are added to the returned list, skipping any
                            // already present.
                            foreach (var nested in GetReferencedContent(blockData, block.Name, sourceLanguage, tempBlocksReferences))
                            {
                                if (!blocksToCondensed.Contains(nested)) blocksToCondensed.Add(nested);
                            }
                        }

                    }
                }
            }



            return blocksToCondensed;
        }

        /// <summary>
        /// Sends ContentData to its name-based lookup; any other IContent returns the PropertyData
        /// object itself, not its value.
        /// </summary>
        static object GetPropertyValue(this IContent content, string propertyName)
        {
            if (content is ContentData contentData)
            {
                return contentData.GetPropertyValue(propertyName);
            }

            return content.Property[propertyName];
        }

        /// <summary>
        /// Returns an empty string for a null property; otherwise the property's value serialized
        /// as JSON.
        /// </summary>
        static string ToRawStringJson(PropertyJson property)
        {
            if (property == null) return string.Empty;
            var serializer = ServiceLocator.Current.GetInstance<IObjectSerializerFactory>().GetSerializer("application/json");
            return serializer.Serialize(property.Value);
        }

        /// <summary>
        /// Returns milliseconds since 1970-01-01 without looking at DateTime.Kind; 1970-01-02 00:00
        /// gives 86400000.
        /// </summary>
        public static long ToUnixTimestamp(this DateTime d)
        {
            var duration = d - new DateTime(1970, 1, 1, 0, 0, 0);
            return (long)duration.TotalMilliseconds;
        }
        /// <summary>
        /// The argument is read as milliseconds, the inverse of ToUnixTimestamp; 86400000 gives
        /// 1970-01-02.
        /// </summary>
        public static DateTime UnixTimestampToDateTime(this long seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(seconds);
        }

        /// <summary>
        /// Loads the most recently saved version in the given language. With no versions at all it
        /// loads the content's own link; with none in that language it returns default(T).
        /// </summary>
        public static T GetContentDataLastVersion<T>(this IContent page, string language) where T : IContentData
        {
            T item = default(T);
            var contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
            var versions = ServiceLocator.Current.GetInstance<IContentVersionRepository>().List(page.ContentLink);
            if (versions == null || !versions.Any())
            {
                item = contentLoader.Get<T>(page.ContentLink);
                return item;
            }

            var lastVersion = versions.OrderByDescending(y => y.Saved).FirstOrDefault(x => x.LanguageBranch == language);
            if (lastVersion != null && !ContentReference.IsNullOrEmpty(lastVersion.ContentLink))
            {
                item = contentLoader.Get<T>(lastVersion.ContentLink);
                return item;
            }
            else
            {
                return item;
            }
        }
    }

    public static class UrlHelper
    {
        /// <summary>
        /// The current site's URL takes precedence. Otherwise the editable preview URL is used, and
        /// a relative one falls back to the first site definition's URL.
        /// </summary>
        public static string GetSiteThroughIContent(this IContent content)
        {
            if (SiteDefinition.Current.SiteUrl != null) return SiteDefinition.Current.SiteUrl.AbsoluteUri;

            if (content == null) return string.Empty;

            var editablePreviewUrl = content.EditablePreviewUrl();

            if (string.IsNullOrEmpty(editablePreviewUrl)) return string.Empty;

            Url url = new Url(editablePreviewUrl);

            if (!url.IsAbsoluteUri)
            {
                return ServiceLocator.Current.GetInstance<ISiteDefinitionRepository>().List().ToList().FirstOrDefault()?.SiteUrl?.AbsoluteUri;
            }
            // Only scheme and host are kept, so the path and query of the preview URL are dropped.
            return url.Scheme + "://" + url.Host;

        }
        /// <summary>
        /// False for null content or an empty preview URL; otherwise whether the preview URL is
        /// absolute.
        /// </summary>
        public static bool IsHasAbsoluteIContentUrl(this IContent content)
        {
            if (content == null) return false;

            var editablePreviewUrl = content.EditablePreviewUrl();

            if (string.IsNullOrEmpty(editablePreviewUrl)) return false;

            Url url = new Url(editablePreviewUrl);

            return url.IsAbsoluteUri;
        }

        /// <summary>
        /// False for null or empty input; otherwise whether the Url parses as absolute.
        /// </summary>
        public static bool IsAbsoluteUrl(this string url)
        {
            if (string.IsNullOrEmpty(url)) return false;

            Url url1 = new Url(url);

            return url1.IsAbsoluteUri;
        }
    }
}
