// Stand-in for the CMS host's content types, languages, sites, scheduled jobs, service location and
// initialization modules (the real CMS is not served by any registry).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EPiServer.Core;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.DataAbstraction
{
    public class PropertyDefinitionType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Type DefinitionType { get; set; }
    }

    public class BlockPropertyDefinitionType : PropertyDefinitionType
    {
        public string BlockType { get; set; }
    }

    public class PropertyDefinition
    {
        public int ID { get; set; }
        public int ContentTypeID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Always the property's Name in this stub, whereas the CMS keeps EditCaption as a
        /// separate, settable caption.
        /// </summary>
        public string EditCaption => Name;
        public PropertyDefinitionType Type { get; set; }
        public bool LanguageSpecific { get; set; }
    }

    public interface IPropertyDefinitionRepository
    {
        PropertyDefinition Load(int id);
    }

    public interface IPropertyDefinitionTypeRepository
    {
        PropertyDefinitionType Load(int id);
    }

    /// <summary>Property definitions of the content types made so far.</summary>
    public class PropertyDefinitionRepository : IPropertyDefinitionRepository, IPropertyDefinitionTypeRepository
    {
        private readonly IContentTypeRepository _contentTypes;
        public PropertyDefinitionRepository(IContentTypeRepository contentTypes) { _contentTypes = contentTypes; }
        public PropertyDefinition Load(int id) => _contentTypes.List().SelectMany(t => t.PropertyDefinitions).FirstOrDefault(d => d.ID == id);
        PropertyDefinitionType IPropertyDefinitionTypeRepository.Load(int id) => _contentTypes.List().SelectMany(t => t.PropertyDefinitions).Select(d => d.Type).FirstOrDefault(t => t.ID == id);
    }

    public class Project
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class ProjectItem
    {
        public ProjectItem(int projectId, IContent content) { ProjectID = projectId; ContentLink = content.ContentLink.ToReferenceWithoutVersion(); }
        public int ID { get; set; }
        public int ProjectID { get; }
        public ContentReference ContentLink { get; }
    }

    /// <summary>The host's content projects and the content placed in them, in memory.</summary>
    public class ProjectRepository
    {
        private readonly List<Project> _projects = new List<Project>();
        private readonly List<ProjectItem> _items = new List<ProjectItem>();

        public virtual IEnumerable<Project> List() { lock (_projects) return _projects.ToList(); }
        public virtual void Save(Project project) { lock (_projects) { if (project.ID == 0) project.ID = _projects.Count + 1; if (!_projects.Contains(project)) _projects.Add(project); } }
        public virtual IEnumerable<ProjectItem> GetItems(IEnumerable<ContentReference> contentReferences)
        {
            var ids = contentReferences.Select(r => r.ID).ToList();
            lock (_projects) return _items.Where(i => ids.Contains(i.ContentLink.ID)).ToList();
        }
        public virtual void SaveItems(IEnumerable<ProjectItem> items)
        {
            lock (_projects) foreach (var item in items) { _items.RemoveAll(i => i.ContentLink.ID == item.ContentLink.ID); item.ID = _items.Count + 1; _items.Add(item); }
        }
    }

    public class ContentType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public Guid GUID { get; set; }
        public Type ModelType { get; set; }
        public string ModelTypeString { get; set; }
        public bool IsAvailable { get; set; } = true;
        public IList<PropertyDefinition> PropertyDefinitions { get; } = new List<PropertyDefinition>();
        public ContentType CreateWritableClone() => (ContentType)MemberwiseClone();
    }

    public class PageType : ContentType { }
    public class BlockType : ContentType { }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
        ContentType Load(int id);
        ContentType Load(string name);
        ContentType Load(Guid guid);
        IEnumerable<ContentType> List();
        void Save(ContentType contentType);
        void Delete(ContentType contentType);
        void Delete(Type modelType);
    }

    /// <summary>Content types made from the model classes, registered on first use.</summary>
    public class InMemoryContentTypeRepository : IContentTypeRepository
    {
        private readonly List<ContentType> _types = new List<ContentType>();
        private readonly object _lock = new object();

        public ContentType Load(Type modelType)
        {
            lock (_lock)
            {
                var found = _types.FirstOrDefault(t => t.ModelType == modelType);
                if (found != null || modelType.IsAbstract || modelType.IsInterface || !typeof(ContentData).IsAssignableFrom(modelType)) return found;
                var attribute = modelType.GetCustomAttributes().FirstOrDefault(a => a.GetType().Name == "ContentTypeAttribute");
                var guid = attribute?.GetType().GetProperty("GUID")?.GetValue(attribute) as string;
                var contentType = typeof(PageData).IsAssignableFrom(modelType) ? new PageType() : typeof(BlockData).IsAssignableFrom(modelType) ? new BlockType() : new ContentType();
                contentType.ID = _types.Count + 1;
                contentType.Name = contentType.DisplayName = modelType.Name;
                contentType.ModelType = modelType;
                contentType.ModelTypeString = modelType.AssemblyQualifiedName;
                contentType.GUID = Guid.TryParse(guid, out var g) ? g : Guid.NewGuid();
                foreach (var property in ((ContentData)Activator.CreateInstance(modelType)).Property.Where(p => p.IsPropertyData))
                    contentType.PropertyDefinitions.Add(new PropertyDefinition { ID = property.PropertyDefinitionID, ContentTypeID = contentType.ID, Name = property.Name, Type = new PropertyDefinitionType { ID = property.PropertyDefinitionID, Name = property.PropertyValueType.Name, DefinitionType = property.PropertyValueType }, LanguageSpecific = property.IsLanguageSpecific });
                _types.Add(contentType);
                return contentType;
            }
        }

        public ContentType Load(int id) { lock (_lock) return _types.FirstOrDefault(t => t.ID == id); }
        public ContentType Load(string name) { lock (_lock) return _types.FirstOrDefault(t => t.Name == name); }
        public ContentType Load(Guid guid) { lock (_lock) return _types.FirstOrDefault(t => t.GUID == guid); }
        public IEnumerable<ContentType> List() { lock (_lock) return _types.ToList(); }
        /// <summary>Saves the type, in place of the one with its ID (a writable clone replaces its original).</summary>
        public void Save(ContentType contentType) { lock (_lock) { _types.RemoveAll(t => t.ID == contentType.ID && t != contentType); if (!_types.Contains(contentType)) _types.Add(contentType); } }
        public void Delete(ContentType contentType) { lock (_lock) _types.Remove(contentType); }
        public void Delete(Type modelType) { lock (_lock) _types.RemoveAll(t => t.ModelType == modelType); }
    }

    public class ContentTypeModelRepository
    {
        private readonly IContentTypeRepository _contentTypes;
        public ContentTypeModelRepository(IContentTypeRepository contentTypes) { _contentTypes = contentTypes; }
        public ContentType GetContentTypeModel(Type modelType) => _contentTypes.Load(modelType);
        public ContentType GetContentTypeModel(Guid guid) => _contentTypes.Load(guid);
    }

    public class ContentUsage
    {
        public ContentReference ContentLink { get; set; }
        public string LanguageBranch { get; set; }
    }

    public interface IContentModelUsage
    {
        IList<ContentUsage> ListContentOfContentType(ContentType contentType);
    }

    public class ContentModelUsage : IContentModelUsage
    {
        private readonly IContentLoader _loader;
        public ContentModelUsage(IContentLoader loader) { _loader = loader; }

        public IList<ContentUsage> ListContentOfContentType(ContentType contentType) =>
            _loader.GetDescendents(ContentReference.RootPage).Select(l => _loader.TryGet<IContent>(l, out var c) ? c : null)
                .Where(c => c != null && c.ContentTypeID == contentType.ID)
                .Select(c => new ContentUsage { ContentLink = c.ContentLink, LanguageBranch = (c as ILocalizable)?.Language?.Name }).ToList();
    }

    public class LanguageBranch
    {
        public LanguageBranch(string languageId) { LanguageID = languageId; }
        public int ID { get; set; }
        public string LanguageID { get; }
        public CultureInfo Culture => CultureInfo.GetCultureInfo(LanguageID);
        public string Name => Culture.NativeName;
        public string URLSegment => LanguageID;
        public bool Enabled { get; set; } = true;
    }

    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
        IList<LanguageBranch> ListAll();
        LanguageBranch Load(string languageId);
        LanguageBranch Load(CultureInfo culture);
    }

    /// <summary>The site's languages: the setting "Languages" (comma separated), the first one the master.</summary>
    public class LanguageBranchRepository : ILanguageBranchRepository
    {
        private readonly List<LanguageBranch> _branches;

        public LanguageBranchRepository(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            // The languages come from configuration rather than from a stored list of branches.
            // Without a "Languages" setting the branches are en, sv and de, with IDs 1, 2 and 3 in
            // that order.
            var languages = configuration?["Languages"] ?? "en,sv,de";
            _branches = languages.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select((l, i) => new LanguageBranch(l) { ID = i + 1 }).ToList();
        }

        public IList<LanguageBranch> ListEnabled() => _branches.Where(b => b.Enabled).ToList();
        public IList<LanguageBranch> ListAll() => _branches.ToList();
        public LanguageBranch Load(string languageId) => _branches.FirstOrDefault(b => string.Equals(b.LanguageID, languageId, StringComparison.OrdinalIgnoreCase));
        public LanguageBranch Load(CultureInfo culture) => Load(culture?.Name);
    }

    public class ContentVersion
    {
        public ContentReference ContentLink { get; set; }
        public string LanguageBranch { get; set; }
        public string Name { get; set; }
        public VersionStatus Status { get; set; }
        public DateTime Saved { get; set; }
        public bool IsMasterLanguageBranch { get; set; }
        public bool IsCommonDraft { get; set; }
    }

    public enum ScheduledIntervalType { None, Minutes, Hours, Days, Weeks, Months, Years }

    public class ScheduledJob
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string MethodName { get; set; }
        public string TypeName { get; set; }
        public string AssemblyName { get; set; }
        public bool IsStaticMethod { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsStoppable { get; set; }
        public DateTime NextExecution { get; set; }
        public ScheduledIntervalType IntervalType { get; set; }
        public int IntervalLength { get; set; }
        public string LastExecutionMessage { get; set; }
        public bool HasLastExecutionFailed { get; set; }
    }

    public interface IScheduledJobRepository
    {
        IEnumerable<ScheduledJob> List();
        ScheduledJob Get(Guid id);
        ScheduledJob Get(string method, string typeName, string assemblyName);
        void Save(ScheduledJob job);
        void Delete(Guid id);
    }

    public class ScheduledJobRepository : IScheduledJobRepository
    {
        private readonly List<ScheduledJob> _jobs = new List<ScheduledJob>();
        public IEnumerable<ScheduledJob> List() { lock (_jobs) return _jobs.ToList(); }
        public ScheduledJob Get(Guid id) { lock (_jobs) return _jobs.FirstOrDefault(j => j.ID == id); }
        public ScheduledJob Get(string method, string typeName, string assemblyName) { lock (_jobs) return _jobs.FirstOrDefault(j => j.MethodName == method && j.TypeName == typeName && j.AssemblyName == assemblyName); }
        public void Save(ScheduledJob job) { lock (_jobs) { if (job.ID == Guid.Empty) job.ID = Guid.NewGuid(); if (!_jobs.Contains(job)) _jobs.Add(job); } }
        public void Delete(Guid id) { lock (_jobs) _jobs.RemoveAll(j => j.ID == id); }
    }
}

namespace EPiServer.Web
{
    public class SiteDefinition
    {
        /// <summary>
        /// One fixed site at a local address for every caller, whereas the CMS picks the current
        /// site from the request's host.
        /// </summary>
        public static SiteDefinition Current { get; set; } = new SiteDefinition { Name = "Site", SiteUrl = new Uri("http://127.0.0.1:5080/") };
        public string Name { get; set; }
        public Uri SiteUrl { get; set; }
        public ContentReference StartPage { get; set; } = ContentReference.RootPage;
        public ContentReference RootPage { get; set; } = ContentReference.RootPage;
    }

    public interface ISiteDefinitionRepository
    {
        IEnumerable<SiteDefinition> List();
    }

    public class SiteDefinitionRepository : ISiteDefinitionRepository
    {
        public IEnumerable<SiteDefinition> List() => new[] { SiteDefinition.Current };
    }

    public class SystemDefinition
    {
        public static SystemDefinition Current { get; } = new SystemDefinition();
        public ContentReference RootPage => ContentReference.RootPage;
        public ContentReference ContentAssetsRoot => ContentReference.GlobalBlockFolder;
    }

    /// <summary>The host's web initialization, on which modules declare a dependency.</summary>
    public class InitializationModule : EPiServer.Framework.IInitializableModule
    {
        /// <summary>
        /// Does nothing in this stub, unlike the CMS's own web initialization. It is here only so
        /// that modules can name it in a dependency.
        /// </summary>
        public void Initialize(EPiServer.Framework.Initialization.InitializationEngine context) { }
        public void Uninitialize(EPiServer.Framework.Initialization.InitializationEngine context) { }
    }
}

namespace EPiServer.Web.Routing
{
    public interface IUrlResolver
    {
        string GetUrl(ContentReference contentLink);
        string GetUrl(ContentReference contentLink, string language);
    }

    /// <summary>Content is addressed as "/link/{guid}.aspx" on the site's url, with the language as a query.</summary>
    public class UrlResolver : IUrlResolver
    {
        private readonly IContentLoader _loader;
        public UrlResolver(IContentLoader loader) { _loader = loader; }
        public string GetUrl(ContentReference contentLink) => GetUrl(contentLink, null);
        /// <summary>
        /// Gives the permanent "/link/{guid}.aspx" form with the language as an "epslanguage"
        /// query, where the CMS routes to a friendly url. Content the loader cannot find gives
        /// null.
        /// </summary>
        public string GetUrl(ContentReference contentLink, string language) =>
            _loader.TryGet<IContent>(contentLink, out var content) ? new Uri(EPiServer.Web.SiteDefinition.Current.SiteUrl, "/link/" + content.ContentGuid.ToString("N") + ".aspx" + (language == null ? "" : "?epslanguage=" + language)).ToString() : null;
    }
}

namespace EPiServer.Editor
{
    public static class PageEditing
    {
        public static string GetEditUrl(ContentReference contentLink) => "/episerver/cms/#context=epi.cms.contentdata:///" + contentLink;
        public static string GetEditUrlForLanguage(ContentReference contentLink, string language) => GetEditUrl(contentLink) + "&language=" + language;
    }
}

namespace EPiServer.Security
{
    /// <summary>No sign-in here: the site's one user, who has every access.</summary>
    public static class PrincipalInfo
    {
        /// <summary>
        /// A fixed signed-in "admin" for every request, instead of the request's user. The identity
        /// counts as authenticated because it is given an authentication type ("site").
        /// </summary>
        public static System.Security.Principal.IPrincipal CurrentPrincipal { get; set; } = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity(new[] { new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Name, "admin") }, "site"));
    }

    public class AccessControlList
    {
        /// <summary>
        /// Ignores the access level and the list's entries, unlike the CMS, which checks the
        /// entries against the principal. Any authenticated principal passes, and a null principal
        /// fails.
        /// </summary>
        public bool HasAccess(System.Security.Principal.IPrincipal principal, AccessLevel access) => principal?.Identity?.IsAuthenticated == true;
    }

    public interface IContentSecurityRepository
    {
        AccessControlList Get(ContentReference contentLink);
    }

    public class ContentSecurityRepository : IContentSecurityRepository
    {
        /// <summary>
        /// A new, empty list for any content, with the reference ignored, so every check falls to
        /// the authenticated-only rule of HasAccess.
        /// </summary>
        public AccessControlList Get(ContentReference contentLink) => new AccessControlList();
    }
}

namespace EPiServer.Globalization
{
    public static class ContentLanguage
    {
        /// <summary>
        /// The first enabled branch in configured order, instead of the request's language. With no
        /// enabled branch, First throws.
        /// </summary>
        public static CultureInfo PreferredCulture => CultureInfo.GetCultureInfo(EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<EPiServer.DataAbstraction.ILanguageBranchRepository>().ListEnabled().First().LanguageID);
    }
}

namespace EPiServer.ServiceLocation
{
    public enum ServiceInstanceScope { Transient, Singleton, Scoped }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute() { }
        public ServiceConfigurationAttribute(Type serviceType) { ServiceType = serviceType; }
        public Type ServiceType { get; set; }
        public ServiceInstanceScope Lifecycle { get; set; }
    }

    public interface IServiceLocator : IServiceProvider
    {
        IServiceLocator Advanced { get; }
        T GetInstance<T>(IServiceLocator locator);
        T GetInstance<T>();
        object GetInstance(Type serviceType);
        IEnumerable<T> GetAllInstances<T>();
        bool TryGetExistingInstance<T>(out T instance);
    }

    public class ServiceLocator : IServiceLocator
    {
        private readonly IServiceProvider _provider;
        public ServiceLocator(IServiceProvider provider) { _provider = provider; }

        public static IServiceLocator Current { get; private set; }
        public static void SetServiceProvider(IServiceProvider provider) => Current = new ServiceLocator(provider);

        public object GetService(Type serviceType) => _provider.GetService(serviceType);
        public IServiceLocator Advanced => this;
        public T GetInstance<T>(IServiceLocator locator) => locator.GetInstance<T>();
        public T GetInstance<T>() => (T)GetInstance(typeof(T));
        public object GetInstance(Type serviceType) => _provider.GetService(serviceType) ?? (serviceType.IsAbstract || serviceType.IsInterface ? throw new ActivationException("No service registered for " + serviceType.FullName) : ActivatorUtilities.CreateInstance(_provider, serviceType));
        public IEnumerable<T> GetAllInstances<T>() => _provider.GetServices<T>();
        public bool TryGetExistingInstance<T>(out T instance) { instance = (T)_provider.GetService(typeof(T)); return instance != null; }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public struct Injected<T>
    {
        public T Service => ServiceLocator.Current.GetInstance<T>();
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(IServiceCollection services) { Services = services; }
        public IServiceCollection Services { get; }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>One instance per request, or per thread outside a request: a scoped service here.</summary>
        public static IServiceCollection AddHttpContextOrThreadScoped<TService, TImplementation>(this IServiceCollection services) where TService : class where TImplementation : class, TService => services.AddScoped<TService, TImplementation>();

        /// <summary>Registers every [ServiceConfiguration] class of the assemblies.</summary>
        public static IServiceCollection AddServiceConfigurations(this IServiceCollection services, IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var attribute in type.GetCustomAttributes<ServiceConfigurationAttribute>())
                {
                    var serviceType = attribute.ServiceType ?? type;
                    var lifetime = attribute.Lifecycle == ServiceInstanceScope.Singleton ? ServiceLifetime.Singleton : attribute.Lifecycle == ServiceInstanceScope.Scoped ? ServiceLifetime.Scoped : ServiceLifetime.Transient;
                    services.Add(new ServiceDescriptor(serviceType, type, lifetime));
                }
            }
            return services;
        }
    }
}

namespace EPiServer.Framework
{
    using EPiServer.Framework.Initialization;
    using EPiServer.ServiceLocation;

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies) { Dependencies = dependencies; }
        public Type[] Dependencies { get; }
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }

    public interface IConfigurableModule : IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    /// <summary>The host's framework initialization, on which modules declare a dependency.</summary>
    public class FrameworkInitialization : IInitializableModule
    {
        /// <summary>
        /// Empty, like the other host initialization classes here. The CMS's own initialization
        /// does its setup in these methods.
        /// </summary>
        public void Initialize(InitializationEngine context) { }
        public void Uninitialize(InitializationEngine context) { }
    }
}

namespace EPiServer.Framework.Initialization
{
    using EPiServer.ServiceLocation;

    /// <summary>Finds the [InitializableModule] classes and runs each once, after the modules it depends on.</summary>
    public class InitializationEngine
    {
        private readonly List<IInitializableModule> _modules = new List<IInitializableModule>();

        public InitializationEngine(IEnumerable<Assembly> assemblies)
        {
            Assemblies = assemblies.ToList();
            var types = Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.GetCustomAttribute<InitializableModuleAttribute>() != null && typeof(IInitializableModule).IsAssignableFrom(t)).ToList();
            var done = new HashSet<Type>();
            void Add(Type type)
            {
                if (!done.Add(type)) return;
                foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies)) Add(dependency);
                _modules.Add((IInitializableModule)Activator.CreateInstance(type));
            }
            foreach (var type in types) Add(type);
        }

        public IEnumerable<IInitializableModule> Modules => _modules;
        public IList<Assembly> Assemblies { get; }
        public IServiceProvider Locate { get; private set; }

        public void ConfigureContainer(IServiceCollection services)
        {
            var context = new ServiceConfigurationContext(services);
            foreach (var module in _modules.OfType<IConfigurableModule>()) module.ConfigureContainer(context);
        }

        /// <summary>
        /// Runs each module's Initialize in dependency order, after setting the global service
        /// locator. This engine has no pass that calls Uninitialize, which the CMS calls on
        /// shutdown.
        /// </summary>
        public void Initialize(IServiceProvider provider)
        {
            Locate = provider;
            ServiceLocator.SetServiceProvider(provider);
            foreach (var module in _modules) module.Initialize(this);
        }
    }
}

namespace EPiServer.Shell
{
    /// <summary>The host's shell initialization, on which modules declare a dependency.</summary>
    public class ShellInitialization : EPiServer.Framework.IInitializableModule
    {
        public void Initialize(EPiServer.Framework.Initialization.InitializationEngine context) { }
        public void Uninitialize(EPiServer.Framework.Initialization.InitializationEngine context) { }
    }
}
