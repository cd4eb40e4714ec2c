/*
 * Extension methods that support a translation workflow on EPiServer content. The TreeNode
 * builders turn pages, blocks and commerce items into TreeNode records for a selection tree, and
 * each record lists which languages already have versions and which referenced blocks and pages go
 * with it. GetPropertyValue turns property values into the forms sent out for translation, and
 * SetPropertyValue writes translated data back, recursing into nested blocks and saving standalone
 * blocks as language branches. GetReferencedContent walks content areas and references recursively
 * to collect the blocks to translate. The rest are small date and version lookup helpers.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using EPiServer;
using Garveno.Translate.Helpers;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using FenbeRio.Common.Helpers;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using EPiServer.Editor;
using EPiServer.Core.Html.StringParsing;
using EPiServer.DataAccess;
using EPiServer.Framework.Serialization;
using EPiServer.Framework.Serialization.Internal;
using EPiServer.SpecializedProperties;
using FenbeRio.Common;
using FenbeRio.Workspace.Helpers;
using GarnoNex;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Security;
using EPiServer.Web;
using Garveno.Translate.Xml;
using EPiServer.Globalization;
using IContent = EPiServer.Core.IContent;
using LoaderOptions = EPiServer.Core.LoaderOptions;
using LanguageSelector = EPiServer.Core.LanguageSelector;
using PageType = EPiServer.DataAbstraction.PageType;
using SaveAction = EPiServer.DataAccess.SaveAction;
using Version = System.Version;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Garveno.Translate.Extensions
{
    internal static class Extensions
    {
        #region Constants

        /// <summary>
        /// Day/month/year date pattern with 24-hour hours and minutes.
        /// </summary>
        private const string FormatDate = @"dd/MM/yyyy HH:mm";

        #endregion

        #region TreeNode
        
        /// <summary>
        /// Builds the tree node for a page, block or commerce item, or returns null when the
        /// content is deleted. The data argument must implement IContent, because every step casts
        /// it that way. The commerce branch changes the ID and may force HasChildren and Name,
        /// while the language and reference lists are filled the same way for every node.
        /// </summary>
        public static TreeNode TreeNode(
            this ContentData data,
            IContentRepository contentRepository,
            IEnumerable<IContent> alreadyAddedContent,
            LanguageSelector languageSelector,
            string[] availableLanguages,
            bool isCommerce = false,
            TranslationProject translationProject = null,
            bool displayCodeForCommerceNode = false)
        {
            // Deleted content gets no node, so callers must handle a null result.
            if ((data as IContent).IsDeleted)
            {
                return null;
            }

            // HasChildren is true as soon as any child loaded in this language is non-null.
            // Selected is true when a content link with the same numeric ID is already in the
            // project.
            var node = new TreeNode
            {
                Name = (data as IContent).Name,
                HasChildren = contentRepository.GetChildren<ContentData>(((IContent) data).ContentLink, languageSelector)
                    .Any(c => c != null || c is ContentFolder),
                ID = ((IContent) data).ContentLink.ID.ToString(),
                Selected = alreadyAddedContent.Any(x => Equals(x.ContentLink.ID, ((IContent) data).ContentLink.ID)),
                Selectable = true,
                Type = GetTypeContent(data as IContent)
            };

            if (isCommerce)
            {
                // Commerce node IDs get a "c" prefix, so content ID 42 becomes "c42". Every later
                // lookup in this branch passes the prefixed ID to GetContentReference.
                node.ID = "c" + node.ID;


                // Variations, bundle entries and package entries only set HasChildren to true,
                // never back to false, so any one non-empty list is enough.
                if (translationProject != null)
                {
                    //variations
                    var variationTrees = new CommerceHelper().ListVariations(contentRepository, translationProject,
                        node.ID.GetContentReference());

                    if (variationTrees != null && variationTrees.Any())
                    {
                        node.HasChildren = true;
                    }

                    //bundle entries
                    var bundleEntries = new CommerceHelper().BundleEntries(contentRepository, translationProject,
                        node.ID.GetContentReference());
                    if (bundleEntries != null && bundleEntries.Any())
                    {
                        node.HasChildren = true;
                    }

                    //package entries
                    var packageEntries = new CommerceHelper().PackageEntries(contentRepository, translationProject,
                        node.ID.GetContentReference());
                    if (packageEntries != null && packageEntries.Any())
                    {
                        node.HasChildren = true;
                    }
                }


                // Selection is matched on the unprefixed numeric ID of the content, so the "c"
                // prefix does not affect it.
                node.Selected =
                    alreadyAddedContent.Any(x => Equals(x.ContentLink.ID, ((IContent) data).ContentLink.ID));
                // An empty display name keeps the content's own Name.
                var convertedClassName = CommerceHelper.GetCommerceItemDisplayName(contentRepository,
                    data, languageSelector.LanguageBranch, displayCodeForCommerceNode);
                if (!String.IsNullOrEmpty(convertedClassName))
                {
                    node.Name = convertedClassName;
                }
            }

            // TranslatedLanguages holds each distinct language branch that has at least one
            // version of this content, in any status.
            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            node.TranslatedLanguages = contentVersionRepository.List(((IContent) data).ContentLink)
                .Select(v => v.LanguageBranch).Distinct().ToArray();
            // For example, with available languages en, sv and de and versions only in en,
            // MissingLanguages is sv and de.
            node.MissingLanguages = availableLanguages
                .Where(l => node.TranslatedLanguages.All(tl => tl != l)).ToArray();

            // A fresh empty list is passed as the already-collected set, so the referenced-block
            // walk starts from scratch for every node.
            node.ReferencedBlocks = TreeStoreHelper.GetReferencedContent(data as IContent, contentRepository, languageSelector, new List<ContentReference>())
                .Select(cr => cr.ID.ToString())
                .ToArray();

            node.ReferencedPages = TreeStoreHelper.GetReferencedPageContent(data as IContent, contentRepository, languageSelector)
                .Select(cr => cr.ID)
                .ToArray();


            return node;
        }

        /// <summary>
        /// Maps content to the type string the tree uses: "page", "block", or empty for null or any
        /// other type.
        /// </summary>
        private static string GetTypeContent(IContent content)
        {
            switch (content)
            {
                case null:
                    return string.Empty;
                case PageData _:
                    return "page";
                case BlockData _:
                    return "block";
            }

            // Content that is neither a page nor a block is checked against a CategoryData type,
            // which is resolved from an already loaded assembly found by its simple name.
            Type categoryType = null;

            try
            {
                // When no assembly of that name is loaded, the full name is null and the type
                // lookup fails. Any exception is swallowed and leaves categoryType null.
                var categoryAssemblyName = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(s => s.GetName().Name == "Geta.EpiCategories")?.GetName()?.FullName;

                categoryType = Type.GetType($"Geta.EpiCategories.CategoryData, {categoryAssemblyName}");
            }
            catch
            {
            }

            // Only strict subclasses match, because IsSubclassOf is false for the CategoryData
            // type itself.
            if (categoryType != null && content.GetType().IsSubclassOf(categoryType))
            {
                return "page";
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a node for the block tree. It returns null for deleted content, and unlike
        /// TreeNode it counts only blocks and folders as children.
        /// </summary>
        public static TreeNode BlockTreeNode(this IContent data, IContentRepository cr, IEnumerable<IContent> alreadyAddedContent, LanguageSelector languageSelector, string[] availableLanguages)
        {
            if (data.IsDeleted)
            {
                return null;
            }

            var node = new TreeNode
            {
                Name = data.Name
            };

            try
            {
                // An exception while loading children is treated as having no children, so a bad
                // child does not stop the tree from building.
                node.HasChildren =
                    cr.GetChildren<IContent>(data.ContentLink, languageSelector)
                        .Any(c => c is BlockData || c is ContentFolder);
            }
            catch (Exception)
            {
                node.HasChildren = false;
            }

            node.ID = data.ContentLink.ID.ToString();
            node.Selected = alreadyAddedContent.Any(x => x.ContentLink.ID == data.ContentLink.ID);
            // Folders appear in the tree so they can be expanded, but only blocks can be chosen.
            node.Selectable = data is BlockData;

            // The language and reference fields are filled in the same way as in TreeNode.
            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            node.TranslatedLanguages = contentVersionRepository.List(data.ContentLink)
                .Select(v => v.LanguageBranch).Distinct().ToArray();
            node.MissingLanguages = availableLanguages
                .Where(l => node.TranslatedLanguages.All(tl => tl != l)).ToArray();
            node.ReferencedBlocks = TreeStoreHelper.GetReferencedContent(data, cr, languageSelector, new List<ContentReference>())
                .Select(c => c.ID.ToString())
                .ToArray();
            node.ReferencedPages = TreeStoreHelper.GetReferencedPageContent(data, cr, languageSelector)
                .Select(c => c.ID)
                .ToArray();


            return node;
        }

        /// <summary>
        /// Builds a node for content related to the project. It is always marked selected, has no
        /// deleted check and no commerce handling, and ignores the isCommerce and
        /// translationProject arguments.
        /// </summary>
        public static TreeNode RelatedTreeNode(this ContentData data, IContentRepository contentRepository, LanguageSelector languageSelector, string[] availableLanguages, bool isCommerce = false, TranslationProject translationProject = null)
        {
            var node = new TreeNode
            {
                Name = ((IContent)data).Name,
                HasChildren = contentRepository.GetChildren<ContentData>(((IContent)data).ContentLink, languageSelector)
                    .Any(c => c != null || c is ContentFolder),
                ID = ((IContent)data).ContentLink.ID.ToString(),
                Selected = true,
                Selectable = true,
                Type = GetTypeContent(data as IContent),
            };

            var contentVersionRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
            node.TranslatedLanguages = contentVersionRepository.List(((IContent)data).ContentLink)
                .Select(v => v.LanguageBranch).Distinct().ToArray();
            node.MissingLanguages = availableLanguages
                .Where(l => node.TranslatedLanguages.All(tl => tl != l)).ToArray();

            node.ReferencedBlocks = TreeStoreHelper.GetReferencedContent((data as IContent), contentRepository, languageSelector, new List<ContentReference>())
                .Select(cr => cr.ID.ToString())
                .ToArray();

            node.ReferencedPages = TreeStoreHelper.GetReferencedPageContent((data as IContent), contentRepository, languageSelector)
                .Select(cr => cr.ID)
                .ToArray();


            return node;
        }

        #endregion

        #region ContentData

        /// <summary>
        /// Sets the property data.
        /// </summary>
        /// <param name="contentData">The ContentData (BlockData | PageData)</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="data">The property value.</param>
        /// <param name="sourceLanguage">The source language</param>
        /// <param name="targetLanguage">The target language</param>
        /// <returns></returns>
        public static bool SetPropertyValue(this ContentData contentData, string propertyName, object data, LanguageSelector sourceLanguage, LanguageSelector targetLanguage)
        {
            // Returns true when a property was assigned or marked modified. It returns false when
            // the target property is missing or its current value is null, because most branches
            // only assign over an existing non-null value.
            var result = false;
            var logger = LogHelper.GetLogger();

            // A dotted name addresses a property inside a block property. For "Teaser.Heading",
            // names is Teaser and Heading, the inner block is read from Teaser, and the call
            // recurses with "Heading". A name that starts with a dot has IndexOf 0 and is treated
            // as a plain name.
            if (propertyName.IndexOf(".") > 0)
            {
                var names = propertyName.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var innerContentData = contentData[names[0]] as ContentData;
                var newpropName = string.Join(".", names.Skip(1));
                if (innerContentData == null)
                {
                    logger.LogError($"Failed to get reference to BlockData property {names[0]} on content {contentData.GetType().Name}. It may the property was removed from content type definition");
                    return false;
                }

                logger.LogInfo($"{innerContentData}| {newpropName}");

                var innerResult = SetPropertyValue(innerContentData, newpropName, data, sourceLanguage, targetLanguage);
                // The outer block property is flagged as modified after a successful inner write,
                // so the parent content records the change when it is saved.
                if (innerResult && contentData.Property[names[0]] != null && !contentData.Property[names[0]].IsModified)
                {
                    contentData.Property[names[0]].IsModified = true;
                }

                // This returns true whenever the outer property is already modified, even if the
                // inner write returned false.
                if (contentData.Property[names[0]] != null && contentData.Property[names[0]].IsModified)
                {
                    return true;
                }

                return innerResult;
            }

            // A property missing from the content gives a null propertyType, so the ContentArea
            // check below is skipped.
            var propertyType = contentData.Property[propertyName]?.PropertyValueType;
            if (propertyType != null)
            {
                // Content areas are not written here and are reported as handled. Their blocks are
                // translated through the Block[] branch as separate content items.
                if (typeof(ContentArea).IsAssignableFrom(propertyType) || propertyType.IsSubclassOf(typeof(ContentArea)))
                {
                    return true;
                }
            }

            // Translated Link entries are rebuilt into a LinkItemCollection from their href,
            // title, target and text.
            if (data is Link[] && contentData[propertyName] != null)
            {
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

                contentData[propertyName] = links;
                contentData.Property[propertyName].IsModified = true;

                result = true;
            }
            else if (data is GenericString[] && contentData[propertyName] != null)
            {
                // A GenericString array is stored as the sequence of its Item strings.
                contentData[propertyName] = ((GenericString[])data).Select(s => s.Item);
                contentData.Property[propertyName].IsModified = true;

                result = true;
            }
#region "Block"
            else if (data is Block[])
            {
                foreach (var b in (Block[])data)
                {
                    // Each block is loaded in the source language, and in the target language or
                    // as a new target-language branch when Get yields null. It is then edited
                    // through a writable clone.
                    var tid = new ContentReference(b.Id);
                    var cr = ServiceLocator.Current.GetInstance<IContentRepository>();
                    var originBlockData = cr.Get<BlockData>(tid, sourceLanguage);
                    var newBlockData = cr.Get<BlockData>(tid, targetLanguage) ?? cr.CreateLanguageBranch<BlockData>(tid,targetLanguage);
                    var writebleBlock = (newBlockData.CreateWritableClone() as BlockData);

                    // Nested translated properties are written through this same method, so dotted
                    // names and nested blocks inside the block work the same way as on pages.
                    if (b.Properties.Property != null)
                    {
                        foreach (var item in b.Properties.Property)
                        {
                            SetPropertyValue(writebleBlock, item.Id, item.Data, sourceLanguage, targetLanguage);
                        }
                    }

                    // Content area and content reference properties that the block type declares
                    // beyond BlockData's own are copied from the source language, for writable
                    // properties that carry an attribute equal to a default
                    // CultureSpecificAttribute.
                    foreach(var prop in writebleBlock.GetType().GetProperties().Where(x=> !typeof(BlockData).GetProperties().Select(y=>y.Name).Contains(x.Name) && (x.PropertyType.Name == "ContentArea" || x.PropertyType.Name == "ContentReference")))
                    {
                        if (!prop.CanWrite)
                            continue;

                        if (!prop.GetCustomAttributes().Contains(new CultureSpecificAttribute()))
                            continue;

                        writebleBlock[prop.Name] = originBlockData[prop.Name];
                    }

                    ((IContent)writebleBlock).Name = b.Name;
                    // Saved with ForceCurrentVersion and with AccessLevel.NoAccess as the required
                    // access level.
                    cr.Save((IContent)writebleBlock, SaveAction.Save | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }

                result = true;
            }
            #endregion


            else if (data is XmlNode[])
            {
                // For an IList<> property, the first XML node's value is HTML-decoded and read as
                // JSON into the property's type. List-of-ContentReference properties are
                // deserialized as IList<ContentReference>, and other lists as the runtime type of
                // the current value.
                if (propertyType != null && propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    var serializer = ServiceLocator.Current.GetInstance<ObjectSerializerFactory>()
                        .GetSerializer("application/json");

                    if (propertyType == typeof(IList<ContentReference>) && contentData[propertyName] != null)
                    {
                        var contentReferenceProperty = serializer.Deserialize(System.Web.HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value), typeof(IList<ContentReference>));
                        contentData[propertyName] = contentReferenceProperty;
                        contentData.Property[propertyName].IsModified = true;
                        result = true;
                    }
                    else if (contentData[propertyName] != null)
                    {
                        var jsonProperty = serializer.Deserialize(System.Web.HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value), contentData[propertyName].GetType());
                        contentData[propertyName] = jsonProperty;
                        contentData.Property[propertyName].IsModified = true;
                        result = true;
                    }
                }
                else if (contentData[propertyName] != null)
                {
                    // Any other XML payload is stored as the HTML-decoded text of the first node.
                    // An empty node array throws here.
                    contentData[propertyName] = System.Web.HttpUtility.HtmlDecode(((XmlNode[])data)[0].Value);
                    contentData.Property[propertyName].IsModified = true;
                    result = true;
                }
            }

            else if (contentData[propertyName] != null)
            {
                // Anything else is assigned unchanged over an existing non-null value.
                contentData[propertyName] = data;
                contentData.Property[propertyName].IsModified = true;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Gets the value of a given property to be sent to the Translation Store.
        /// </summary>
        /// <param name="contentData">The content data.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="sourceLanguage">The source language</param>
        /// <returns></returns>
        public static object GetPropertyValue(this ContentData contentData, string propertyName, LanguageSelector sourceLanguage)
        {
            // Converts a property value into the form sent for translation, or null for property
            // types that are not translated.
            var property = contentData.Property[propertyName];

            // Missing or empty properties fall back to the GetPropertyValue call that takes only
            // the name.
            if (property == null || property.Value == null)
            {
                return contentData.GetPropertyValue(propertyName);
            }

            // XHTML strings are sent in their raw stored form, which includes embedded content
            // markup.
            if (property is PropertyXhtmlString)
            {
                return ((PropertyXhtmlString)property).ToRawProperty().Value;
            }

            var value = property.Value;
            Type type = value.GetType();

            // Each LinkItem becomes a Link whose Href and Target are marked Translate=false, so
            // only text and title are meant to change.
            if (type == typeof(LinkItemCollection))
            {
                var linkItemCollection = (LinkItemCollection)value;
                var list = new List<Link>();
                foreach (var item in linkItemCollection)
                {
                    var l = new Link
                    {
                        Href = new Href { Value = item.Href, Translate = false },
                        Target = new Target { Value = item.Target, Translate = false },
                        Text = item.Text,
                        Title = item.Title
                    };
                    list.Add(l);
                }

                return list.ToArray();
            }

            if (type == typeof(LinkItem))
            {
                var link = (LinkItem)value;
                return new Link
                {
                    Href = new Href { Value = link.Href, Translate = false },
                    Target = new Target { Value = link.Target, Translate = false },
                    Text = link.Text,
                    Title = link.Title
                };
            }

            // Content areas, content references and numeric or date sequences return null and are
            // not sent as text. Their blocks are gathered separately by GetReferencedContent.
            if (type == typeof(ContentArea) || 
                type == typeof(ContentReference) ||
                value is IEnumerable<int> || value is IEnumerable<DateTime> || value is IEnumerable<double>)
            {
                return null;
            }
            var values = value as IEnumerable<string>;
            if (values != null)
            {
                // A string[] property is sent as one newline-joined string, for example ["a","b"]
                // becomes "a\nb". Other string sequences become GenericString items.
                if (property.PropertyValueType.Name == "String[]")
                {
                    return string.Join("\n", values);
                }

                return values.Select(s => new GenericString { Item = s }).ToArray();
            }

            // For generic values, long-string properties are sent raw and list values are sent as
            // JSON. ToRawStringJson returns an empty string when the property is not a
            // PropertyJson.
            if (type.IsGenericType)
            {
                if (property is PropertyLongString)
                {
                    return ((PropertyLongString)property).ToRawProperty().Value;
                }

                if (value is IList)
                {
                    return ToRawStringJson(property as PropertyJson);
                }

                return property.ToRawProperty().Value;
            }

            return contentData.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Gets the referenced content.
        /// </summary>
        /// <param name="contentData">The content data.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public static List<ContentReference> GetReferencedContent(this ContentData contentData, string propertyName, LanguageSelector sourceLanguage, List<ContentReference> blocksToBeTranslated)
        {
            // Collects the blocks reachable from one property, going depth-first through every
            // property of each block found. It returns only references that are not already in
            // blocksToBeTranslated.
            List<ContentReference> results = new List<ContentReference>();
            PropertyData prop = contentData.Property[propertyName];
            if (prop == null)
            {
                return results;
            }

            var type = prop.Value;

            if (type == null)
            {
                return results;
            }

            // Exclude  other types apart from the AVAILABLE CONTENT TYPES
            if (type.GetType() != typeof(ContentArea) && type.GetType() != typeof(ContentReference))
            {
                return results;
            }

            if (type.GetType() == typeof(ContentArea))
            {
                ((ContentArea)type).Items.ToList().ForEach(x => results.Add(x.ContentLink));
            }
            else if (type.GetType() == typeof(ContentReference))
            {
                results.Add((ContentReference)type);
            }

            // blocksToBeTranslatedFinal grows as blocks are found and is passed down, so a block
            // already seen is not walked again deeper in the tree. For example, if block A
            // contains block B and B refers back to A, the walk from B finds A already in the list
            // and stops.
            List<ContentReference> contentReferences = new List<ContentReference>();
            List<ContentReference> blocksToBeTranslatedFinal = new List<ContentReference>();
            blocksToBeTranslatedFinal.AddRange(blocksToBeTranslated);
            foreach (ContentReference childBlock in results)
            {
                if (!blocksToBeTranslated.Contains(childBlock))
                {
                    BlockData loadedBlock;
                    // References that do not load as a BlockData in the source language, such as
                    // pages, are skipped without being recorded.
                    ServiceLocator.Current.GetInstance<IContentRepository>().TryGet<BlockData>(childBlock, sourceLanguage, out loadedBlock);
                    if (loadedBlock != null)
                    {
                        contentReferences.Add(childBlock);
                        blocksToBeTranslatedFinal.Add(childBlock);
                        foreach (PropertyData prop2 in loadedBlock.Property)
                        {
                            var nestedReferences = loadedBlock.GetReferencedContent(prop2.Name, sourceLanguage, blocksToBeTranslatedFinal);
                            contentReferences.AddRange(nestedReferences);
                            blocksToBeTranslatedFinal.AddRange(nestedReferences);
                        }
                    }
                }
            }

            return contentReferences;
        }

        /// <summary>
        /// Converts an IContent to IContentData
        /// </summary>
        /// <param name="content">The IContent type</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        private static object GetPropertyValue(this IContent content, string propertyName)
        {
            // Reads a value from content: when it is ContentData the value comes from the
            // name-only GetPropertyValue call, otherwise from the PropertyData entry in its
            // Property collection.
            if (content is ContentData data)
            {
                return ((ContentData) content).GetPropertyValue(propertyName);
            }

            return ((IContentData) content).Property[propertyName];
        }
        
        private static string ToRawStringJson(PropertyJson property)
        {
            if (property == null)
            {
                return string.Empty;
            }

            // Serializes the property's value with the registered JSON serializer, the same one
            // SetPropertyValue uses to read lists back.
            var serializer = ServiceLocator.Current.GetInstance<ObjectSerializerFactory>().GetSerializer("application/json");
            return serializer.Serialize(property.Value);
        }
        #endregion

        #region DateTime
        
        /// <summary>
        /// Converts a DateTime into UnixTimestamp
        /// </summary>
        /// <param name="d">The DateTime</param>
        /// <returns>UnixTimestamp</returns>
        public static long ToUnixTimestamp(this DateTime d)
        {
            // Counts milliseconds, not seconds, from midnight 1970-01-01 with no time-zone
            // conversion, so d's Kind is ignored. One second after the epoch gives 1000.
            return (long)(d - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
        }

        /// <summary>
        /// Converts from UnixTimestamp to DateTime
        /// </summary>
        /// <param name="seconds">The UnixTimestamp</param>
        /// <returns>DateTime.</returns>
        public static DateTime UnixTimestampToDateTime(this long seconds)
        {
            // The inverse of ToUnixTimestamp, so the argument is read as milliseconds: 1000 gives
            // 00:00:01 on 1970-01-01.
            return new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(seconds);
        }

        #endregion

        #region XhtmlString
        /// <summary>
        /// Converts an XhtmlString to remove block references that were saved with markers like {2F70BD8F-28C0-4777-BA33-A04F30DCD28A:25} in the DB.
        /// </summary>
        /// <param name="xhtmlString">The xhtml string.</param>
        /// <returns></returns>
        private static string ToCustomXhtmlString(this object xhtmlString)
        {
            // Rebuilds the XHTML text fragment by fragment, putting the referenced content's Name
            // into each content fragment's "{}" placeholder. The work runs only when a logger is
            // available; otherwise, and on any error, the result is an empty string.
            var logger = LogHelper.GetLogger();
            try
            {
                if (logger != null)
                {
                    logger.LogInfo($"ToCustomXhtmlString - the xhtmlString is a XhtmlString type:{xhtmlString is XhtmlString}");
                    logger.LogInfo($"ToCustomXhtmlString - the xhtmlString is a Fragments type:{(xhtmlString as XhtmlString)?.Fragments?.ToString()}");
                    // A value that is not an XhtmlString, or that has no fragments, gives an empty
                    // string.
                    if ((xhtmlString as XhtmlString)?.Fragments==null)
                        return string.Empty;
                    StringBuilder result = new StringBuilder();
                    foreach (IStringFragment fragment in ((XhtmlString)xhtmlString).Fragments)
                    {
                        logger.LogInfo($"ToCustomXhtmlString - url is content of Fragment:{(fragment is ContentFragment)}");
                        logger.LogInfo($"ToCustomXhtmlString - Content of Fragment: {(fragment is ContentFragment ? (fragment as ContentFragment).GetContent()?.Name : fragment.InternalFormat)}");
                        result.Append((fragment is ContentFragment) ? (fragment as ContentFragment).InternalFormat.Replace("{}", (fragment as ContentFragment).GetContent()?.Name) : fragment.InternalFormat);
                    }
                    logger.LogInfo($"ToCustomXhtmlString - result: {result.ToString()}");
                    return result.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"ToCustomXhtmlString: caused of error ", ex);
                return string.Empty;
            }

            return string.Empty;
        }

        #endregion

        #region Content
        /// <summary>
        /// Gets the ContentData by language.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="page">The page.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        public static T GetContentDataLastVersion<T>(this IContent page, string language) where T : IContentData
        {
            // Loads the most recently saved version in the given language as T. It returns
            // default(T) when that language has no version, and also when an error occurs, after
            // logging it.
            T contentData = default(T);
            try
            {
                var contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
                // Versions are ordered by Saved time, newest first, so the first one that matches
                // the language is the latest, whatever its status.
                var lastVersion = ServiceLocator.Current.GetInstance<IContentVersionRepository>().List(page.ContentLink)
                    .OrderByDescending(y => y.Saved)
                    .FirstOrDefault(x => x.LanguageBranch == language);

                if (lastVersion != null)
                {
                    contentData = contentLoader.Get<T>(lastVersion.ContentLink);
                }
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError($"GetContentDataLastVersion: {language} -- id: {page.ContentLink.ID}", ex);
            }

            return contentData;
        }

        #endregion
    }
}
