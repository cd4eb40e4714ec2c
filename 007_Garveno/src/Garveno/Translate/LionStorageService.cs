/*
 * Builds the data behind a translation-management screen on an EPiServer site. It walks content
 * and the items it references to produce flat lists of selectable tree nodes, lists page and block
 * types with their properties for the restriction settings, saves those restrictions, and
 * summarises translation projects with their assets. Settings come from the first Workspace child
 * of the root page, which each public method reads again. Reference walking reads four kinds of
 * property (content-reference lists, content areas, rich-text content fragments and nested blocks)
 * and recurses with a visited list keyed by content ID, so each item appears once even when
 * references form a cycle.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.DataAccess.Query;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Validation;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using FenbeRio.Common.Services;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using System;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.Workspace.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using EPiServer.SpecializedProperties;
using EPiServer.Core.Transfer;
using FenbeRio.Common;

namespace Garveno.Translate
{
    /// <summary>
    /// Keeps no per-call state in fields. Because every public method reloads the workspace,
    /// restrictions written by SaveRestrictProperties are seen by the next call to
    /// GetTreePropertyTypeNodes.
    /// </summary>
    public class LionStorageService : ILionStorageService
    {
        /// <summary>
        /// Injected&lt;T&gt; resolves the service from the service locator when .Service is read,
        /// so every repository call in this class goes through these three fields.
        /// </summary>
        private readonly Injected<IContentRepository> _contentRepository;
        private readonly Injected<IContentTypeRepository> _contentTypeRepository;
        private readonly Injected<IPropertyDefinitionRepository> _propertyDefinitionRepository;

        /// <summary>
        /// Custom date format for project dates; in .NET the "/" in a custom format is replaced by
        /// the current culture's date separator, so the displayed separator can differ per culture.
        /// </summary>
        private const string _formatDate = "dd/MM/yyyy";

        /// <summary>
        /// Collects a piece of content plus everything it references, directly or transitively,
        /// into one list. The caller normally passes only contentData; the same results list is
        /// then threaded through each recursive call and serves as both output and visited set.
        /// </summary>
        public List<IContent> GetNestedContents(IContentData contentData, LanguageSelector languageSelector, List<IContent> results = null)
        {
            var contents = new List<IContent>();
            // A null list starts a fresh walk; recursive calls always pass the existing list so
            // that all levels share one visited set.
            results = results ?? new List<IContent>();

            // Check whether the content already in the results list
            var content = contentData as IContent;
            // Already visited by ID, so the walk stops here. This also ends reference cycles, for
            // example page A referencing block B that references A again.
            if (content != null && !ContentReference.IsNullOrEmpty(content.ContentLink) &&
                results.Any(c => c.ContentLink.ID == content.ContentLink.ID))
            {
                return results;
            }

            // Only properties that carry data are scanned; the four branches below pick out the
            // property kinds that can hold references to other content.
            foreach (var item in contentData.Property.Where(x => x.IsPropertyData))
            {
                var contentItems = item as PropertyContentReferenceList;
                if (contentItems != null)
                {
                    var itemValue = contentItems.Value as IList<ContentReference>;
                    if (itemValue != null && itemValue.Any())
                    {
                        // Empty references are dropped before the batch load so GetItems only
                        // receives real links, loaded in the requested language.
                        var references = itemValue.Where(c => !ContentReference.IsNullOrEmpty(c)).ToList();
                        contents.AddRange(_contentRepository.Service.GetItems(references, languageSelector)); ;
                    }
                }
                else if (item is PropertyContentArea)
                {
                    var itemValue = item.Value as ContentArea;
                    if (itemValue?.Items != null)
                    {
                        var references = itemValue.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => x.ContentLink).ToList();
                        contents.AddRange(_contentRepository.Service.GetItems(references, languageSelector));
                    }
                }
                else if (item is PropertyXhtmlString)
                {
                    var htmlString = ((XhtmlString)item.Value)?.Fragments;
                    if (htmlString != null)
                    {
                        foreach (IStringFragment fragment in htmlString)
                        {
                            var contentFrag = fragment as ContentFragment;
                            // A fragment is skipped when its content ID is already in this level's
                            // list, so a block embedded twice in the same rich text is loaded
                            // once.
                            if (contentFrag != null && !contents.Any(c => c.ContentLink.ID == contentFrag.ContentLink.ID)
                                && !ContentReference.IsNullOrEmpty(contentFrag.ContentLink))
                            {
                                // Unlike the other branches, this load is not given the language
                                // selector.
                                contents.Add(_contentRepository.Service.Get<IContent>(contentFrag.ContentLink));
                            }
                        }
                    }
                }
                else if (item as PropertyBlock != null)
                {
                    // A nested block's own value is walked with this level's contents list as its
                    // results, so the block's references and everything reachable from them are
                    // appended to contents and then recursed on below. The block itself is added
                    // only if it is an IContent.
                    GetNestedContents((IContentData)item.Value, languageSelector, contents);
                }
            }

            var data = contentData as IContent;
            if (data != null)
            {
                // The current item is recorded before its references are visited, which is what
                // lets the early return above cut cycles back to it.
                results.Add(data);
            }

            // Recursion is depth first and pre-order. Example: page A has a content area holding
            // shared block B, which references page C; results ends as [A, B, C].
            foreach (var c in contents)
            {
                GetNestedContents(c, languageSelector, results);
            }

            return results;
        }

        /// <summary>
        /// Returns one flat node list for a content item, all its descendants and everything they
        /// reference. jobId names the TranslationProject whose source language is used to load
        /// content; option is passed through to AddRelatedContentNodes unchanged.
        /// </summary>
        public IList<TreeNode> GetDescendentAndRelatedContentNodes(int id, int jobId, string option = null)
        {
            // Get Workspace
            var workspace = _contentRepository.Service.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            var translationProject = _contentRepository.Service.Get<TranslationProject>(new ContentReference(jobId));
            // Uses the project's source language when the project and its language exist,
            // otherwise "en".
            var languageInProject = translationProject != null && translationProject.SourceLanguage != null ? new LanguageSelector(translationProject.SourceLanguage ?? "en") : new LanguageSelector("en");

            var contentNodes = new List<TreeNode>();
            var oldContents = new List<IContent>();

            var descendentLinks = _contentRepository.Service.GetDescendents(new ContentReference(id));

            // Descendant links are loaded in one batch in the project language.
            var descendentItems = _contentRepository.Service.GetItems(descendentLinks, languageInProject).ToList();

            var rootContent = _contentRepository.Service.Get<IContent>(new ContentReference(id).ToReferenceWithoutVersion(), languageInProject);
            // The root item is loaded without a version and appended after the descendants, so its
            // node comes after theirs unless a descendant already referenced it.
            descendentItems.Add(rootContent);

            if (!workspace.IsIncludeGetaContent)
            {
                // When the workspace excludes Geta category content, such items are dropped from
                // the starting set here; referenced ones are dropped inside
                // AddRelatedContentNodes.
                descendentItems.RemoveAll(c => IsGetaContent(c));
            }

            foreach (var c in descendentItems)
            {
                // One oldContents list is shared across all starting items, so a block referenced
                // from several pages produces a single node.
                AddRelatedContentNodes(c, languageInProject, oldContents, contentNodes, option, workspace.IsIncludeGetaContent);
            }

            return contentNodes;
        }

        /// <summary>
        /// Same as GetDescendentAndRelatedContentNodes but starts from the given item alone,
        /// without its descendants.
        /// </summary>
        public IList<TreeNode> GetRelatedContentNodes(int id, int jobId, string option = null)
        {
            // Get Workspace
            var workspace = _contentRepository.Service.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            var contentNodes = new List<TreeNode>();

            var translationProject = _contentRepository.Service.Get<TranslationProject>(new ContentReference(jobId));
            var languageInProject = translationProject != null && translationProject.SourceLanguage != null ? new LanguageSelector(translationProject.SourceLanguage ?? "en") : new LanguageSelector("en");

            var rootContent = _contentRepository.Service.Get<IContent>(new ContentReference(id).ToReferenceWithoutVersion(), languageInProject);

            var oldContents = new List<IContent>();
            AddRelatedContentNodes(rootContent, languageInProject, oldContents, contentNodes, option, workspace.IsIncludeGetaContent);
            return contentNodes;
        }

        /// <summary>
        /// With a positive id, returns the property definitions of that content type sorted by
        /// name. Otherwise it returns one node per page or block type, each flagged and filled
        /// using the workspace's restricted translate and copy property IDs.
        /// </summary>
        public IList<LionTypeNodeModel> GetTreePropertyTypeNodes(int id)
        {
            if (id > 0)
            {
                return _contentTypeRepository.Service.Load(id).PropertyDefinitions.Select(pd => new LionTypeNodeModel
                {
                    ID = pd.ID,
                    Name = pd.Name,
                    Type = "propertytype"
                }).ToList().OrderBy(ct => ct.Name).ToList();
            }

            // Get Workspace
            var workspace = _contentRepository.Service.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // Get list restrict properties by id
            var translationPropertyIds = workspace.RestrictTranslatePropertyIds ?? new List<int>();
            var copyPropertyIds = workspace.RestrictCopyPropertyIds ?? new List<int>();

            // Get Properties from translatePropertyId
            var selectedContentTypeIds = translationPropertyIds.Select(idd =>
            {
                // Each restricted translate property is loaded to find the content type that owns
                // it; a type owning several restricted properties appears several times, which the
                // Any check below tolerates.
                var propertyDefinition = _propertyDefinitionRepository.Service.Load(idd);
                return propertyDefinition.ContentTypeID;
            }).ToList();

            var contentTypeNodes = new List<LionTypeNodeModel>();
            foreach (var contentType in _contentTypeRepository.Service.List())
            {
                // Matches the exact runtime type name, so only content types whose class is
                // PageType or BlockType are listed.
                if (contentType.GetType().Name != "PageType" && contentType.GetType().Name != "BlockType")
                {
                    continue;
                }

                // IsContainSelected is true when at least one of the type's properties is in the
                // translate restriction list; the copy restriction list plays no part in this
                // flag.
                var contentTypeNode = new LionTypeNodeModel
                {
                    ID = contentType.ID,
                    Name = contentType.Name,
                    Type = "contenttype",
                    ContentType = contentType.GetType().Name,
                    IsContainSelected = selectedContentTypeIds.Any(ct => ct == contentType.ID)
                };

                contentTypeNode.InitPropertiesModel(contentType, translationPropertyIds, copyPropertyIds);
                contentTypeNodes.Add(contentTypeNode);
            }

            // Descending by ContentType puts "PageType" before "BlockType", then names sort
            // ascending within each group, e.g. PageType Article, PageType Home, BlockType Teaser.
            return contentTypeNodes.OrderByDescending(ct => ct.ContentType).ThenBy(ct => ct.Name).ToList();
        }

        /// <summary>
        /// Replaces both restriction lists on the workspace with the ones in the request.
        /// </summary>
        public void SaveRestrictProperties(LionJobRequestDto dto)
        {
            // A null list in the request becomes empty, so omitting a list clears that restriction
            // rather than keeping the old one.
            var notTranslateIds = dto.NotTranslateIds ?? new List<int>();
            var notCopyIds = dto.NotCopyIds ?? new List<int>();

            // Get Workspace
            var workspace = (_contentRepository.Service.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault()).CreateWritableClone() as Workspace;
            workspace.RestrictTranslatePropertyIds = notTranslateIds;
            workspace.RestrictCopyPropertyIds = notCopyIds;
            // ForceNewVersion together with ForceCurrentVersion stores the change as a new version
            // that is also current, and AccessLevel.NoAccess means the save does not depend on the
            // current user's rights.
            _contentRepository.Service.Save(workspace, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Adds a node for content and then, recursively, for the content it references, appending
        /// to result. oldContents is the visited list shared by every call in one request; option
        /// "excluderefs" stops at the item itself, and "excludepagerefs" skips referenced pages
        /// while still following referenced blocks.
        /// </summary>
        private void AddRelatedContentNodes(IContent content, LanguageSelector languageSelector, IList<IContent> oldContents, IList<TreeNode> result, string option, bool isIncludeGeta)
        {
            // Only pages, blocks and Geta category items get nodes; anything else, such as media
            // or null, is ignored together with all it references.
            if (string.IsNullOrEmpty(GetTypeContent(content)))
            {
                return;
            }

            // Check whether the content already in the results list
            if (oldContents.Any(c => c.ContentLink.ID == content.ContentLink.ID))
            {
                // Already has a node, so neither it nor its references are processed again.
                return;
            }

            // Build a tree node
            var treeNodes = result;
            // Nodes start selected. HasChildren is true when the item has at least one non-null
            // child loaded in the given language.
            var contentNode = new TreeNode
            {
                Name = content.Name,
                HasChildren = _contentRepository.Service.GetChildren<ContentData>(content.ContentLink, languageSelector).Any(c => c != null || c is ContentFolder),
                ID = content.ContentLink.ID.ToString(),
                Type = GetTypeContent(content),
                Selected = true,
                Selectable = true
            };

            // The node is recorded and the item marked visited before references are followed, so
            // a reference back to it stops at the check above.
            treeNodes.Add(contentNode);

            // add content to equalize old content
            oldContents.Add(content);

            // With "excluderefs" only the item itself is listed.
            if (option == "excluderefs")
            {
                return;
            }

            // References are gathered from the same four property kinds as in GetNestedContents,
            // in the given language.
            var properties = content.Property.Where(x => x.IsPropertyData);
            var contents = new List<IContent>();
            foreach (var item in properties)
            {
                var contentItems = item as PropertyContentReferenceList;
                if (contentItems != null)
                {
                    var itemValue = contentItems.Value as IList<ContentReference>;
                    if (itemValue != null && itemValue.Any())
                    {
                        var references = itemValue.Where(c => !ContentReference.IsNullOrEmpty(c)).ToList();
                        contents.AddRange(_contentRepository.Service.GetItems(references, languageSelector)); ;
                    }
                }
                else if (item is PropertyContentArea)
                {
                    var itemValue = item.Value as ContentArea;
                    if (itemValue?.Items != null)
                    {
                        var references = itemValue.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => x.ContentLink).ToList();
                        contents.AddRange(_contentRepository.Service.GetItems(references, languageSelector));
                    }
                }
                else if (item is PropertyXhtmlString)
                {
                    var htmlString = ((XhtmlString)item.Value)?.Fragments;
                    if (htmlString != null)
                    {
                        foreach (IStringFragment fragment in htmlString)
                        {
                            var contentFrag = fragment as ContentFragment;
                            // A fragment is skipped if its content ID is already in the list
                            // gathered so far for this item.
                            if (contentFrag != null && !contents.Any(c => c.ContentLink.ID == contentFrag.ContentLink.ID)
                                && !ContentReference.IsNullOrEmpty(contentFrag.ContentLink))
                            {
                                contents.Add(_contentRepository.Service.Get<IContent>(contentFrag.ContentLink));
                            }
                        }
                    }
                }
                else if (item as PropertyBlock != null)
                {
                    // Nested block properties are scanned by GetRelatedContent, which appends the
                    // block's references to this same contents list.
                    contents.AddRange(GetRelatedContent((IContentData)item.Value, languageSelector, contents));
                }
            }

            // Nothing referenced, so the walk ends here.
            if (!contents.Any())
            {
                return;
            }

            // Referenced pages are dropped, but the item's own node and any referenced blocks
            // remain; blocks then recurse with the same option, so their page references are
            // dropped as well.
            if (option == "excludepagerefs")
            {
                contents.RemoveAll(c => GetTypeContent(c) == "page");
            }

            // Geta category items are removed before recursing, so they and anything reached only
            // through them get no node.
            if (!isIncludeGeta)
            {
                contents.RemoveAll(c => IsGetaContent(c));
            }

            foreach (var c in contents)
            {
                // Duplicates in contents are harmless: the first call adds the node and later
                // calls hit the visited check.
                AddRelatedContentNodes(c, languageSelector, oldContents, result, option, isIncludeGeta);
            }
        }

        /// <summary>
        /// Gathers the content referenced by a block's properties into the given list and returns
        /// that same list; a null list is replaced by a new one. Unlike GetNestedContents it does
        /// not follow references beyond the block itself.
        /// </summary>
        private List<IContent> GetRelatedContent(IContentData content, LanguageSelector languageSelector, List<IContent> contents)
        {
            var properties = content.Property.Where(x => x.IsPropertyData);

            if (contents == null)
            {
                contents = new List<IContent>();
            }

            foreach (var item in properties)
            {
                var contentItems = item as PropertyContentReferenceList;
                if (contentItems != null)
                {
                    var itemValue = contentItems.Value as IList<ContentReference>;
                    if (itemValue != null && itemValue.Any())
                    {
                        var references = itemValue.Where(c => !ContentReference.IsNullOrEmpty(c)).ToList();
                        contents.AddRange(_contentRepository.Service.GetItems(references, languageSelector));
                    }
                }
                else if (item is PropertyContentArea)
                {
                    var itemValue = item.Value as ContentArea;
                    if (itemValue?.Items != null)
                    {
                        var references = itemValue.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => x.ContentLink).ToList();
                        contents.AddRange(_contentRepository.Service.GetItems(references, languageSelector));
                    }
                }
                else if (item is PropertyXhtmlString)
                {
                    var htmlString = ((XhtmlString)item.Value)?.Fragments;
                    if (htmlString != null)
                    {
                        foreach (IStringFragment fragment in htmlString)
                        {
                            var contentFrag = fragment as ContentFragment;
                            if (contentFrag != null && !contents.Any(c => c.ContentLink.ID == contentFrag.ContentLink.ID)
                                && !ContentReference.IsNullOrEmpty(contentFrag.ContentLink))
                            {
                                contents.Add(_contentRepository.Service.Get<IContent>(contentFrag.ContentLink));
                            }
                        }
                    }
                }
                else if (item as PropertyBlock != null)
                {
                    // Blocks nested inside blocks are scanned with the same list, so references at
                    // any nesting depth are collected.
                    contents.AddRange(GetRelatedContent((IContentData)item.Value, languageSelector, contents));
                }
            }

            return contents;
        }

        /// <summary>
        /// Classifies content as "page", "block" or an empty string. PageData and BlockData are
        /// checked first; a Geta category item counts as "page"; everything else, including null,
        /// returns empty, which callers treat as "no node".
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

            // Check object is CategoryData
            Type tyExcludeInGeta = null;
            try
            {
                // The category type is found by looking for an already loaded Geta.EpiCategories
                // assembly; any exception while resolving is swallowed and leaves the type null.
                string assemblyName = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.GetName().Name == "Geta.EpiCategories")?.GetName()?.FullName;
                tyExcludeInGeta = System.Type.GetType("Geta.EpiCategories.CategoryData, " + assemblyName);
            }
            catch
            { }

            // IsSubclassOf is strict, so only classes derived from CategoryData match, not
            // CategoryData itself.
            if (tyExcludeInGeta != null && content.GetType().IsSubclassOf(tyExcludeInGeta))
            {
                return "page";
            }

            return string.Empty;
        }

        /// <summary>
        /// True only when the Geta.EpiCategories assembly is loaded and content's runtime type
        /// derives from its CategoryData; it resolves the type the same way as GetTypeContent.
        /// </summary>
        private static bool IsGetaContent(IContent content)
        {
            Type tyExcludeInGeta = null;
            try
            {
                string assemblyName = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.GetName().Name == "Geta.EpiCategories")?.GetName()?.FullName;
                tyExcludeInGeta = System.Type.GetType("Geta.EpiCategories.CategoryData, " + assemblyName);
            }
            catch
            { }

            return tyExcludeInGeta != null && content.GetType().IsSubclassOf(tyExcludeInGeta);
        }

        /// <summary>
        /// Lists the workspace's translation projects as UI models. query "true" selects archived
        /// projects; any other value, including null, selects the non-archived ones. Without a
        /// workspace the list is empty.
        /// </summary>
        public IList<TranslationProjectModel> GetListTranslationProjectModel(string query)
        {
            var status = query == "true";

            // Get top node workspace
            var topNode = new TranslationProjectListModel();
            topNode.data = new List<TranslationProjectModel>();
            // Date part only, so a deadline earlier than today counts as overdue, while one
            // falling today does not.
            var today = DateTime.Now.Date;

            var workspace = _contentRepository.Service.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace != null)
            {
                // An empty workspace link falls back to the default URL constant.
                string freewayLink = string.IsNullOrEmpty(workspace.FreewayLink) ? FenbeRio.Optimizely.Constants.Workspace.FreewayURL : workspace.FreewayLink;
                foreach (var project in _contentRepository.Service.GetChildren<TranslationProject>(workspace.ContentLink))
                {
                    if (project.Archive == status)
                    {
                        var assets = _contentRepository.Service.GetChildren<TranslationProjectAsset>(project.ContentLink).ToList();
                        AssetEnum minStatus;
                        var hasImport = false;
                        var hasPublish = false;
                        var sameStatusAtLanguage = true;
                        if (assets != null && assets.Any())
                        {
                            // The project's effective status is the lowest AssetStatus among its
                            // assets, so one lagging asset holds the whole project back.
                            minStatus = assets.Min(x => x.AssetStatus);

                            // Check exist language mapping ready for import & imported
                            var assetsPerLanguage = assets.GroupBy(c => c.TargetLanguage).ToDictionary(c => c.Key, c => c.AsEnumerable());
                            List<int> minStatusPerLanguageList = new List<int>();
                            foreach (var languageList in assetsPerLanguage)
                            {
                                // hasImport becomes true when any target language has an asset
                                // ready for import whose language is not yet in the project's
                                // import languages from the mapping XML.
                                if (languageList.Value.Any(x => x.AssetStatus == AssetEnum.ReadyForImport && !project.GetImportLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)) && !hasImport)
                                {
                                    hasImport = true;
                                }

                                // hasPublish needs every asset of a language to be Imported and
                                // that language not yet in the project's publish languages.
                                if (languageList.Value.All(x => x.AssetStatus == AssetEnum.Imported && !project.GetPublishLanguages(workspace.LanguageMappingXML).Contains(x.TargetLanguage)) && !hasPublish)
                                {
                                    hasPublish = true;
                                }

                                minStatusPerLanguageList.Add((int)languageList.Value.Min(x => x.AssetStatus));
                            }

                            // True when every language has the same minimum status, e.g. minimums
                            // {de: 3, fr: 3} give true, {de: 3, fr: 5} give false.
                            sameStatusAtLanguage = minStatusPerLanguageList.Distinct().Count() == 1;
                        }
                        else
                        {
                            // With no assets the status comes from the project alone: Published if
                            // the project is published, otherwise Created; sameStatusAtLanguage
                            // stays true.
                            minStatus = project.Status == (int)LionStatus.Published ? AssetEnum.Published : AssetEnum.Created;
                        }

                        // Check isSending and handling if isSending can not
                        if (project.IsSending)
                        {
                            // While sending, the project's own status overrides the asset-derived
                            // one.
                            minStatus = (AssetEnum)project.Status;
                        }

                        // Project status is outdated
                        if (project.Status < (int)minStatus)
                        {
                            // When the assets are further along than the stored project status,
                            // the helper is asked to bring the project up to the asset minimum.
                            ConnectorHelper.UpdateTranslationProjectStatusByAssetMinStatus(_contentRepository.Service, project, minStatus);
                        }

                        var translationStatus = ConnectorHelper.GetTranslationProjectStatus(project.Status, minStatus);
                        var allowParentActions = ConnectorHelper.GetAllowParentActions(minStatus, hasImport, hasPublish);
                        // A project displayed as Cancelled gets the actions allowed for Cancelled,
                        // whatever its asset minimum was.
                        if (translationStatus == EnumExtension.GetEnumDescription(AssetEnum.Cancelled))
                        {
                            allowParentActions = ConnectorHelper.GetAllowParentActions(AssetEnum.Cancelled, hasImport, hasPublish);
                        }

                        // PercentageCompleted reads as 100 once import or publish is possible or
                        // requested. Deadline display is empty when no end date is set
                        // (DateTime.MinValue). OverDue needs a set end date before today, no
                        // delivery available and a status other than Published. CanArchive is true
                        // for every status except Created.
                        var projectModel = new TranslationProjectModel
                        {
                            ProjectName = project.Name,
                            ProjectStatus = project.Status,
                            Id = project.Pages.ToString(),
                            FreewayID = project.FreewayID ?? string.Empty,
                            Creator = project.CreatedBy,
                            Created = new TypeDateTime
                            {
                                Timestamp = project.Created.ToUnixTimestamp(),
                                Display = project.Created.ToString(_formatDate)
                            },
                            Deadline = new TypeDateTime
                            {
                                Timestamp = project.EndDate.ToUnixTimestamp(),
                                Display = project.EndDate == DateTime.MinValue ? string.Empty : project.EndDate.ToString(_formatDate)
                            },
                            PercentageCompleted = project.CanImport || project.CanPublish || project.DoImport != null || project.DoPublish != null ? 100 : project.PercentageCompleted,
                            Error = project.Error,
                            ErrorMessage = project.ErrorMessage,
                            Archive = project.Archive,
                            FreewayLink = freewayLink,
                            ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository.Service, workspace, project.ContentGuid, LanguageSelector.MasterLanguage().LanguageBranch),
                            Status = translationStatus,
                            AllowActions = allowParentActions,
                            HasSameStatusAtLanguageLevel = sameStatusAtLanguage,
                            IsSending = project.IsSending,
                            TranslationServiceStatus = project.TranslationServiceStatus,
                            Assets = project.AssetCount,
                            Languages = project.Languages,
                            DeliveryAvailable = project.DeliveryAvailable,
                            CanImport = hasImport,
                            CanPublish = hasPublish,
                            OverDue = project.EndDate != DateTime.MinValue && project.EndDate < today && !project.DeliveryAvailable
                            && translationStatus != EnumExtension.GetEnumDescription(AssetEnum.Published),
                            CanArchive = project.Status != (int)LionStatus.Created,
                            AssetLogs = LionStorageService.GetAssetErrorLog(project, _contentRepository.Service),
                            GlobalTrackingId = project.GlobalTrackingId
                        };

                        // topNode serves only as a container for the returned list.
                        topNode.data.Add(projectModel);
                    }
                }
            }

            return topNode.data;
        }

        /// <summary>
        /// Joins the latest log message of each asset of the project into one string, leaving out
        /// empty messages and those reporting successful import or publish. Returns an empty string
        /// when no message qualifies.
        /// </summary>
        public static string GetAssetErrorLog(TranslationProject project, IContentLoader contentRepository)
        {
            var assets = contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink);

            string assetErrot = string.Empty;
            foreach (var asset in assets)
            {
                // Messages over 250 characters are cut to 250, have single quotes removed and get
                // "..." appended; shorter messages are kept unchanged, quotes included.
                var logMessage = CommonHelper.GetLatestAssetLog(asset.Log)?.Length > 250 ? CommonHelper.GetLatestAssetLog(asset.Log).Substring(0, 250).Replace("'", "") + "..." : CommonHelper.GetLatestAssetLog(asset.Log) ?? "";
                if (!string.IsNullOrEmpty(logMessage) && !logMessage.Contains(Common.ImportedSuccess) && !logMessage.Contains(Common.PublishedSuccess))
                {
                    if (!string.IsNullOrEmpty(assetErrot))
                    {
                        // Every message is preceded by a newline, and each one after the first by
                        // a newline and the separator, e.g. messages A and B give "\nA\n" +
                        // separator + "\nB".
                        assetErrot += "\n" + Common.SeparateChars;
                    }

                    assetErrot += "\n" + logMessage;
                }
            }

            return assetErrot;
        }
    }
}
