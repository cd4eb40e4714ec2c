// Stand-in for the CMS host's content, content type, language and version repositories: all kept
// in memory for the life of the site. Content is stored per id, language and version.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;
        T Get<T>(Guid contentGuid) where T : IContentData;
        T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;
        T Get<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData;
        bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContentData;
        bool TryGet<T>(ContentReference contentLink, LanguageSelector selector, out T content) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData;
        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language);
        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector);
        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
        IEnumerable<IContent> GetAncestors(ContentReference contentLink);
    }

    public interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink) where T : IContentData;
        T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContentData;
        T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;
        T CreateLanguageBranch<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData;
        ContentReference Save(IContent content, SaveAction action, AccessLevel access);
        ContentReference Save(IContent content, SaveAction action);
        ContentReference Save(IContent content, AccessLevel access);
        void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access);
        void DeleteChildren(ContentReference contentLink, bool forceDelete, AccessLevel access);
        void DeleteLanguageBranch(ContentReference contentLink, string languageBranch, AccessLevel access);
        ContentReference Copy(ContentReference source, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess, bool publishOnDestination);
        ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess);
        IEnumerable<ReferenceInformation> GetReferencesToContent(ContentReference contentLink, bool includeDecendents);
    }

    public class ReferenceInformation
    {
        public ContentReference OwnerID { get; set; }
        public ContentReference ReferencedID { get; set; }
        public string OwnerName { get; set; }
        public CultureInfo OwnerLanguage { get; set; }
    }

    /// <summary>The stand-in's one in-memory content store, serving every content repository interface.</summary>
    public class InMemoryContentRepository : IContentRepository, IContentVersionRepository
    {
        private class Version
        {
            public ContentData Content;
            public int WorkId;
            public string Language;
        }

        private class Node
        {
            public int Id;
            public int ParentId;
            public Guid Guid;
            public string MasterLanguage;
            public readonly List<Version> Versions = new List<Version>();
        }

        private readonly object _lock = new object();
        private readonly Dictionary<int, Node> _nodes = new Dictionary<int, Node>();
        private readonly IContentTypeRepository _contentTypes;
        private readonly ILanguageBranchRepository _languages;
        private int _nextId = 100;
        private int _nextWorkId = 1;

        public InMemoryContentRepository(IContentTypeRepository contentTypes, ILanguageBranchRepository languages)
        {
            _contentTypes = contentTypes;
            _languages = languages;
            foreach (var (id, name) in new[] { (1, "Root"), (2, "Recycle Bin"), (3, "For All Sites") })
            {
                var folder = new ContentFolder { Name = name, ContentLink = new ContentReference(id), ContentGuid = Guid.NewGuid(), Status = VersionStatus.Published };
                var master = MasterLanguageName;
                folder.Language = folder.MasterLanguage = CultureInfo.GetCultureInfo(master);
                var node = new Node { Id = id, ParentId = id == 1 ? 0 : 1, Guid = folder.ContentGuid, MasterLanguage = master };
                node.Versions.Add(new Version { Content = folder, WorkId = _nextWorkId++, Language = master });
                _nodes[id] = node;
            }
        }

        private string MasterLanguageName => _languages.ListEnabled().FirstOrDefault()?.LanguageID ?? "en";

        private Version Pick(Node node, string language, int workId)
        {
            var versions = node.Versions.Where(v => workId != 0 ? v.WorkId == workId : v.Language == (language ?? node.MasterLanguage)).ToList();
            if (versions.Count == 0 && workId == 0 && language == null) versions = node.Versions.Where(v => v.Language == node.MasterLanguage).ToList();
            return versions.LastOrDefault(v => ((IVersionable)v.Content).Status == VersionStatus.Published) ?? versions.LastOrDefault();
        }

        private ContentData Load(ContentReference link, string language)
        {
            lock (_lock)
            {
                if (ContentReference.IsNullOrEmpty(link) || !_nodes.TryGetValue(link.ID, out var node)) return null;
                var version = Pick(node, language, link.WorkID);
                return version == null ? null : Prepare(node, version);
            }
        }

        private ContentData Prepare(Node node, Version version)
        {
            var content = (ContentData)version.Content.CreateWritableClone();
            if (content is BasicContent basic)
            {
                basic.ContentLink = new ContentReference(node.Id, version.WorkId);
                basic.ExistingLanguages = node.Versions.Select(v => v.Language).Distinct().Select(CultureInfo.GetCultureInfo).ToList();
            }
            content.MakeReadOnly();
            return content;
        }

        private static string LanguageOf(LanguageSelector selector) => selector?.LanguageBranch;

        public T Get<T>(ContentReference contentLink) where T : IContentData => Get<T>(contentLink, (string)null);

        public T Get<T>(Guid contentGuid) where T : IContentData
        {
            int id;
            lock (_lock) id = _nodes.Values.FirstOrDefault(n => n.Guid == contentGuid)?.Id ?? 0;
            return Get<T>(new ContentReference(id), (string)null);
        }
        public T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData => Get<T>(contentLink, language?.Name);
        /// <summary>The content in the selected language; none when the content has no version in it (a missing content throws).</summary>
        public T Get<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData => Get<T>(contentLink, LanguageOf(selector), noneInOtherLanguages: true);

        private T Get<T>(ContentReference contentLink, string language, bool noneInOtherLanguages = false) where T : IContentData
        {
            var content = Load(contentLink, string.IsNullOrEmpty(language) ? null : language);
            if (content == null && noneInOtherLanguages && Load(contentLink, null) != null) return default;
            if (content == null) throw new ContentNotFoundException(contentLink);
            if (content is T typed) return typed;
            throw new TypeMismatchException(contentLink, typeof(T));
        }

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData => TryGet(contentLink, (string)null, out content);
        public bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContentData => TryGet(contentLink, language?.Name, out content);
        public bool TryGet<T>(ContentReference contentLink, LanguageSelector selector, out T content) where T : IContentData => TryGet(contentLink, LanguageOf(selector), out content);

        private bool TryGet<T>(ContentReference contentLink, string language, out T content) where T : IContentData
        {
            var loaded = Load(contentLink, language);
            content = loaded is T typed ? typed : default;
            return loaded is T;
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData => GetChildren<T>(contentLink, (string)null);
        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContentData => GetChildren<T>(contentLink, language?.Name);
        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData => GetChildren<T>(contentLink, LanguageOf(selector));

        private IEnumerable<T> GetChildren<T>(ContentReference contentLink, string language) where T : IContentData
        {
            List<int> ids;
            lock (_lock) ids = _nodes.Values.Where(n => contentLink != null && n.ParentId == contentLink.ID && n.Id != contentLink.ID).Select(n => n.Id).OrderBy(i => i).ToList();
            return ids.Select(id => Load(new ContentReference(id), language) ?? Load(new ContentReference(id), null)).OfType<T>().ToList();
        }

        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language) => GetItems(contentLinks, language?.Name);
        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector) => GetItems(contentLinks, LanguageOf(selector));
        private IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, string language) => contentLinks.Select(l => Load(l, language)).OfType<IContent>().ToList();

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            var result = new List<ContentReference>();
            lock (_lock)
            {
                var queue = new Queue<int>(new[] { contentLink.ID });
                while (queue.Count > 0)
                {
                    var parent = queue.Dequeue();
                    foreach (var child in _nodes.Values.Where(n => n.ParentId == parent && n.Id != parent))
                    {
                        result.Add(new ContentReference(child.Id));
                        queue.Enqueue(child.Id);
                    }
                }
            }
            return result;
        }

        public IEnumerable<IContent> GetAncestors(ContentReference contentLink)
        {
            var result = new List<IContent>();
            var current = Load(contentLink, null) as IContent;
            while (current != null && !ContentReference.IsNullOrEmpty(current.ParentLink))
            {
                current = Load(current.ParentLink, null) as IContent;
                if (current != null) result.Add(current);
            }
            return result;
        }

        public T GetDefault<T>(ContentReference parentLink) where T : IContentData => GetDefault<T>(parentLink, CultureInfo.GetCultureInfo(MasterLanguageName));

        public T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContentData
        {
            var type = typeof(T);
            var contentType = _contentTypes.Load(type);
            var content = (ContentData)Activator.CreateInstance(contentType?.ModelType ?? type);
            if (content is BasicContent basic)
            {
                basic.ParentLink = parentLink;
                basic.ContentTypeID = contentType?.ID ?? 0;
                basic.ContentGuid = Guid.NewGuid();
                basic.Language = language ?? CultureInfo.GetCultureInfo(MasterLanguageName);
                basic.MasterLanguage = basic.Language;
                basic.Created = basic.Changed = DateTime.Now;
            }
            content.SetDefaultValues(contentType);
            return (T)(object)content;
        }

        public T CreateLanguageBranch<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData => CreateLanguageBranch<T>(contentLink, selector.Language);

        public T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo language) where T : IContentData
        {
            var master = Load(contentLink.ToReferenceWithoutVersion(), null) ?? throw new ContentNotFoundException(contentLink);
            var branch = (ContentData)master.CreateWritableClone();
            if (branch is BasicContent basic)
            {
                basic.ContentLink = contentLink.ToReferenceWithoutVersion();
                basic.Language = language;
                basic.Status = VersionStatus.NotCreated;
            }
            return (T)(object)branch;
        }

        public ContentReference Save(IContent content, SaveAction action) => Save(content, action, AccessLevel.Edit);
        public ContentReference Save(IContent content, AccessLevel access) => Save(content, SaveAction.Default, access);

        public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
        {
            // This stub never checks the access argument, whereas the CMS checks the current
            // user's rights on the content against the required level and throws
            // AccessDeniedException when they fall short.
            if (content is IReadOnly readOnly && readOnly.IsReadOnly) throw new NotSupportedException("The content is read-only; save a writable clone.");
            lock (_lock)
            {
                var basic = (BasicContent)content;
                if (!_nodes.TryGetValue(content.ContentLink?.ID ?? 0, out var node))
                {
                    node = new Node { Id = _nextId++, ParentId = content.ParentLink?.ID ?? 1, Guid = content.ContentGuid == Guid.Empty ? Guid.NewGuid() : content.ContentGuid };
                    node.MasterLanguage = basic.Language?.Name ?? MasterLanguageName;
                    _nodes[node.Id] = node;
                }
                var language = basic.Language?.Name ?? node.MasterLanguage;
                basic.ContentGuid = node.Guid;
                basic.MasterLanguage = CultureInfo.GetCultureInfo(node.MasterLanguage);
                basic.Language = CultureInfo.GetCultureInfo(language);
                basic.ParentLink = new ContentReference(node.ParentId);
                basic.Changed = DateTime.Now;
                if (basic.Created == default) basic.Created = basic.Changed;

                var stored = (ContentData)basic.CreateWritableClone();
                var publish = (action & SaveAction.Publish) == SaveAction.Publish;
                var current = content.ContentLink?.WorkID > 0 ? node.Versions.FirstOrDefault(v => v.WorkId == content.ContentLink.WorkID) : node.Versions.LastOrDefault(v => v.Language == language);
                // ForceCurrentVersion updates the version in place, keeping its state, and wins over ForceNewVersion.
                var inPlace = current != null && (action & SaveAction.ForceCurrentVersion) == SaveAction.ForceCurrentVersion;
                var newVersion = !inPlace && (current == null || (action & SaveAction.ForceNewVersion) == SaveAction.ForceNewVersion
                    || ((IVersionable)current.Content).Status == VersionStatus.Published && !publish);
                if (newVersion)
                {
                    current = new Version { WorkId = _nextWorkId++, Language = language };
                    node.Versions.Add(current);
                }
                if (publish)
                {
                    foreach (var v in node.Versions.Where(v => v.Language == language && v != current && ((IVersionable)v.Content).Status == VersionStatus.Published))
                        ((IVersionable)v.Content).Status = VersionStatus.PreviouslyPublished;
                    ((IVersionable)stored).Status = VersionStatus.Published;
                    ((IVersionable)stored).StartPublish ??= DateTime.Now;
                }
                else if (inPlace)
                {
                    ((IVersionable)stored).Status = ((IVersionable)current.Content).Status;
                }
                else if (((IVersionable)stored).Status == VersionStatus.NotCreated || ((IVersionable)stored).Status == VersionStatus.Published)
                {
                    ((IVersionable)stored).Status = VersionStatus.CheckedOut;
                }
                current.Content = stored;
                basic.ContentLink = new ContentReference(node.Id, current.WorkId);
                basic.Status = ((IVersionable)stored).Status;
                return basic.ContentLink;
            }
        }

        /// <summary>
        /// This stub ignores both forceDelete and access. The CMS checks the user's access and,
        /// unless forceDelete is true, refuses to delete content that other content still links to.
        /// </summary>
        public void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access)
        {
            lock (_lock)
            {
                DeleteChildren(contentLink, forceDelete, access);
                _nodes.Remove(contentLink.ID);
            }
        }

        public void DeleteChildren(ContentReference contentLink, bool forceDelete, AccessLevel access)
        {
            lock (_lock)
            {
                foreach (var child in GetDescendents(contentLink)) _nodes.Remove(child.ID);
            }
        }

        public void DeleteLanguageBranch(ContentReference contentLink, string languageBranch, AccessLevel access)
        {
            lock (_lock)
            {
                if (_nodes.TryGetValue(contentLink.ID, out var node)) node.Versions.RemoveAll(v => v.Language == languageBranch);
            }
        }

        public ContentReference Copy(ContentReference source, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess, bool publishOnDestination)
        {
            var original = Get<IContent>(source);
            var copy = (BasicContent)((ContentData)original).CreateWritableClone();
            copy.ContentLink = ContentReference.EmptyReference;
            copy.ContentGuid = Guid.Empty;
            copy.ParentLink = destination;
            var link = Save(copy, publishOnDestination ? SaveAction.Publish : SaveAction.Save, requiredDestinationAccess);
            foreach (var child in GetChildren<IContent>(source)) Copy(child.ContentLink, link, requiredSourceAccess, requiredDestinationAccess, publishOnDestination);
            return link;
        }

        /// <summary>
        /// This stub ignores both access levels, whereas the CMS checks the user's rights on the
        /// source and on the destination before it moves anything.
        /// </summary>
        public ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess)
        {
            lock (_lock)
            {
                if (!_nodes.TryGetValue(contentLink.ID, out var node)) throw new ContentNotFoundException(contentLink);
                node.ParentId = destination.ID;
                foreach (var version in node.Versions) ((IContent)version.Content).ParentLink = destination.ToReferenceWithoutVersion();
                return contentLink.ToReferenceWithoutVersion();
            }
        }

        public IEnumerable<ReferenceInformation> GetReferencesToContent(ContentReference contentLink, bool includeDecendents)
        {
            var targets = new HashSet<int> { contentLink.ID };
            if (includeDecendents) targets.UnionWith(GetDescendents(contentLink).Select(r => r.ID));
            List<Node> nodes;
            lock (_lock) nodes = _nodes.Values.ToList();
            var result = new List<ReferenceInformation>();
            foreach (var node in nodes)
            {
                var version = Pick(node, null, 0);
                if (version == null) continue;
                // This stub finds links only in ContentArea items and ContentReference properties
                // of the picked version. The CMS reads its soft-link index, which also holds links
                // inside rich text and link collections.
                foreach (var property in version.Content.Property.Where(p => p.IsPropertyData))
                {
                    var links = property.Value is ContentArea area ? area.Items.Select(i => i.ContentLink) : property.Value is ContentReference r ? new[] { r } : Enumerable.Empty<ContentReference>();
                    foreach (var link in links.Where(l => l != null && targets.Contains(l.ID)))
                        result.Add(new ReferenceInformation { OwnerID = new ContentReference(node.Id), ReferencedID = link, OwnerName = ((IContent)version.Content).Name, OwnerLanguage = CultureInfo.GetCultureInfo(version.Language) });
                }
            }
            return result;
        }

        // IContentVersionRepository
        public IEnumerable<ContentVersion> List(ContentReference contentLink)
        {
            lock (_lock)
            {
                if (!_nodes.TryGetValue(contentLink.ID, out var node)) return new List<ContentVersion>();
                return node.Versions.Select(v => ToVersion(node, v)).ToList();
            }
        }

        public IEnumerable<ContentVersion> List(ContentReference contentLink, string languageBranch) => List(contentLink).Where(v => v.LanguageBranch == languageBranch).ToList();

        public ContentVersion LoadCommonDraft(ContentReference contentLink, string languageBranchName)
        {
            lock (_lock)
            {
                if (!_nodes.TryGetValue(contentLink.ID, out var node)) return null;
                var version = node.Versions.LastOrDefault(v => v.Language == (languageBranchName ?? node.MasterLanguage));
                if (version == null) return null;
                var commonDraft = ToVersion(node, version);
                commonDraft.IsCommonDraft = true;
                return commonDraft;
            }
        }

        public ContentVersion LoadPublished(ContentReference contentLink, string languageBranchName) => List(contentLink, languageBranchName ?? MasterLanguageName).LastOrDefault(v => v.Status == VersionStatus.Published);

        public void SetCommonDraft(ContentReference contentLink)
        {
            lock (_lock)
            {
                if (!_nodes.TryGetValue(contentLink.ID, out var node)) return;
                var version = node.Versions.FirstOrDefault(v => v.WorkId == contentLink.WorkID);
                if (version == null) return;
                node.Versions.Remove(version);
                node.Versions.Add(version);
            }
        }

        private static ContentVersion ToVersion(Node node, Version version) => new ContentVersion
        {
            ContentLink = new ContentReference(node.Id, version.WorkId),
            LanguageBranch = version.Language,
            Name = ((IContent)version.Content).Name,
            Status = ((IVersionable)version.Content).Status,
            Saved = ((IChangeTrackable)version.Content).Changed,
            IsMasterLanguageBranch = version.Language == node.MasterLanguage,
        };
    }

    public class TypeMismatchException : Exception
    {
        public TypeMismatchException(ContentReference link, Type type) : base("Content " + link + " is not of type " + type.Name) { }
    }

}

namespace EPiServer.Core
{
    public interface IContentVersionRepository
    {
        System.Collections.Generic.IEnumerable<EPiServer.DataAbstraction.ContentVersion> List(ContentReference contentLink);
        System.Collections.Generic.IEnumerable<EPiServer.DataAbstraction.ContentVersion> List(ContentReference contentLink, string languageBranch);
        EPiServer.DataAbstraction.ContentVersion LoadCommonDraft(ContentReference contentLink, string languageBranchName);
        EPiServer.DataAbstraction.ContentVersion LoadPublished(ContentReference contentLink, string languageBranchName);
        void SetCommonDraft(ContentReference contentLink);
    }
}

namespace EPiServer.DataAccess
{
    [Flags]
    public enum SaveAction
    {
        Default = 0, None = 0, Save = 1, CheckIn = 2, Publish = 3, Reject = 4, CheckOut = 5, Schedule = 6, RequestApproval = 7,
        ForceNewVersion = 0x100, ForceCurrentVersion = 0x200, SkipValidation = 0x400, SkipSetCommonDraft = 0x800,
    }
}

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel { NoAccess = 0, Read = 1, Create = 2, Edit = 4, Delete = 8, Publish = 16, Administer = 32, FullAccess = 63 }
}
