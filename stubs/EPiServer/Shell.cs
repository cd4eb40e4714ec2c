// Stand-in for the CMS host's edit-UI surface, REST stores, logging, blobs and serialization (the
// real CMS is not served by any registry). Edit-UI types carry data only: no edit UI runs here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using EPiServer.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;

namespace EPiServer.Shell.Services.Rest
{
    /// <summary>
    /// Serves a store at "stores/{name}": its methods Get, Post, Put and Delete answer those HTTP
    /// methods, with an "id" parameter taken from the path; other methods answer at "stores/{name}/{method}".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RestStoreAttribute : Attribute, IRouteTemplateProvider, IControllerModelConvention
    {
        public RestStoreAttribute(string storeName) { StoreName = storeName; }
        public string StoreName { get; }
        public string Template => "stores/" + StoreName;
        public int? Order => null;
        public string Name => null;

        public void Apply(ControllerModel controller)
        {
            foreach (var action in controller.Actions)
            {
                var verb = new[] { "Get", "Post", "Put", "Delete" }.FirstOrDefault(v => action.ActionName == v);
                var selector = action.Selectors.First();
                var hasId = action.Parameters.Any(p => p.ParameterName == "id");
                selector.AttributeRouteModel = new AttributeRouteModel { Template = verb == null ? action.ActionName : hasId ? "{id?}" : "" };
                if (verb != null) selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { verb.ToUpperInvariant() }));
                if (verb == "Get" && !hasId && controller.Actions.Any(a => a.ActionName == "Get" && a.Parameters.Any(p => p.ParameterName == "id")))
                    selector.ActionConstraints.Add(new NoIdConstraint());
                foreach (var parameter in action.Parameters.Where(p => p.ParameterName != "id" && p.BindingInfo == null && (verb == "Post" || verb == "Put")))
                    parameter.BindingInfo = parameter.ParameterType == typeof(string) ? new BindingInfo { BindingSource = BindingSource.Body, BinderType = typeof(RawBodyBinder) } : new BindingInfo { BindingSource = BindingSource.Body };
            }
        }

        /// <summary>A store's text parameter gets the request body as it was sent.</summary>
        private class RawBodyBinder : IModelBinder
        {
            public async System.Threading.Tasks.Task BindModelAsync(ModelBindingContext bindingContext)
            {
                using var reader = new System.IO.StreamReader(bindingContext.HttpContext.Request.Body);
                bindingContext.Result = ModelBindingResult.Success(await reader.ReadToEndAsync());
            }
        }

        private class NoIdConstraint : IActionConstraint
        {
            public int Order => 0;
            public bool Accept(ActionConstraintContext context) => context.RouteContext.RouteData.Values["id"] == null;
        }
    }

    public class SortColumn
    {
        public string ColumnName { get; set; }
        public bool SortDescending { get; set; }
    }

    public static class SortColumnExtensions
    {
        /// <summary>Orders by the named property, descending when the column says so; no column keeps the order.</summary>
        public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> source, SortColumn sortColumn)
        {
            if (string.IsNullOrEmpty(sortColumn?.ColumnName)) return source.OrderBy(x => 0);
            var item = System.Linq.Expressions.Expression.Parameter(typeof(T));
            var key = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.PropertyOrField(item, sortColumn.ColumnName), typeof(object));
            var selector = System.Linq.Expressions.Expression.Lambda<Func<T, object>>(key, item);
            return sortColumn.SortDescending ? Queryable.OrderByDescending(source, selector) : Queryable.OrderBy(source, selector);
        }
    }

    public class RestResult : JsonResult
    {
        public RestResult(object data) : base(data) { }
        public object Data => Value;
    }

    public abstract class RestControllerBase : Controller
    {
        public virtual RestResult Rest(object data) => new RestResult(data);
    }
}

namespace EPiServer.Shell.ObjectEditing
{
    public class GroupSettings
    {
        public string Name { get; set; }
        public bool DisplayUI { get; set; } = true;
    }

    public class ExtendedMetadata : Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.DisplayMetadata
    {
        public string PropertyName { get; set; }
        public GroupSettings GroupSettings { get; set; }
        public object Model { get; set; }
        public object InitialValue { get; set; }
        public bool IsReadOnly { get; set; }
        public string ClientEditingClass { get; set; }
        public string ClientEditingPackage { get; set; }
        public string LayoutClass { get; set; }
        public Type SelectionFactoryType { get; set; }
        public IDictionary<string, object> EditorConfiguration { get; } = new Dictionary<string, object>();
        public IDictionary<string, object> OverlayConfiguration { get; } = new Dictionary<string, object>();
        public IList<ExtendedMetadata> Properties { get; } = new List<ExtendedMetadata>();
    }

    public interface ISelectItem
    {
        string Text { get; }
        object Value { get; }
    }

    public class SelectItem : ISelectItem
    {
        public string Text { get; set; }
        public object Value { get; set; }
    }

    public interface ISelectionFactory
    {
        IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata);
    }

    public interface ISelectionQuery
    {
        IEnumerable<ISelectItem> GetItems(string query);
        ISelectItem GetItemByValue(string value);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SelectOneAttribute : Attribute
    {
        public Type SelectionFactoryType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SelectManyAttribute : Attribute
    {
        public Type SelectionFactoryType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSuggestSelectionAttribute : Attribute
    {
        public AutoSuggestSelectionAttribute(Type selectionFactoryType) { SelectionFactoryType = selectionFactoryType; }
        public Type SelectionFactoryType { get; }
        public bool AllowCustomValues { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ClientEditorAttribute : Attribute
    {
        public Type SelectionFactoryType { get; set; }
        public string ClientEditingClass { get; set; }
        public string EditorConfiguration { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditorDescriptorAttribute : Attribute
    {
        public Type EditorDescriptorType { get; set; }
    }

    public class UIDescriptor
    {
        public Type ForType { get; protected set; }
        public virtual string DefaultView { get; set; }
        public bool IsPrimaryType { get; set; }
        public virtual ICollection<string> DisabledViews { get; } = new List<string>();
        public void AddDisabledView(string view) => DisabledViews.Add(view);
    }
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
    using EPiServer.Shell.ObjectEditing;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorDescriptorRegistrationAttribute : Attribute
    {
        public Type TargetType { get; set; }
        public string UIHint { get; set; }
        public Type EditorDescriptorBehavior { get; set; }
    }

    public class EditorDescriptor
    {
        public string ClientEditingClass { get; set; }
        public string ClientEditingPackage { get; set; }
        public object DefaultValue { get; set; }
        public IEnumerable<Type> AllowedTypes { get; set; }
        public string AllowedTypesFormatSuffix { get; set; }
        public string DndSourcePropertyName { get; set; }
        public string DndTargetPropertyName { get; set; }
        protected void SetEditorConfiguration(ExtendedMetadata metadata) { foreach (var item in EditorConfiguration) metadata.EditorConfiguration[item.Key] = item.Value; }
        /// <summary>
        /// In this stub the body is empty, so nothing reaches metadata.OverlayConfiguration, and
        /// the descriptor has no overlay settings of its own; the CMS class copies the descriptor's
        /// overlay configuration into the metadata.
        /// </summary>
        protected void SetOverlayConfiguration(ExtendedMetadata metadata) { }
        public string LayoutClass { get; set; }
        public Type SelectionFactoryType { get; set; }
        public IDictionary<string, object> EditorConfiguration { get; } = new Dictionary<string, object>();
        public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            if (ClientEditingClass != null) metadata.ClientEditingClass = ClientEditingClass;
            if (LayoutClass != null) metadata.LayoutClass = LayoutClass;
            if (SelectionFactoryType != null) metadata.SelectionFactoryType = SelectionFactoryType;
            SetEditorConfiguration(metadata);
        }
    }

    public class DateTimeEditorDescriptor : EditorDescriptor { }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors
{
    public class GridDefinition
    {
        public bool AutoGenerate { get; set; } = true;
        public IList<string> ExcludedColumns { get; set; } = new List<string>();
        public IList<string> IncludedColumns { get; set; } = new List<string>();
        public IDictionary<string, object> GridSettings { get; set; } = new Dictionary<string, object>();
        public object Commands { get; set; }
        public bool UseDeleteWithConfirmation { get; set; }
        public string DeleteConfirmationMessage { get; set; }
        public string DeleteConfirmationTitle { get; set; }
        public bool DisableDndSorting { get; set; }
    }

    public class CollectionEditorDescriptor<T> : EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptor
    {
        public GridDefinition GridDefinition { get; } = new GridDefinition();
    }
}

namespace EPiServer.Shell
{
    [AttributeUsage(AttributeTargets.Class)]
    public class UIDescriptorRegistrationAttribute : Attribute { }

    public class UIDescriptor<T> : EPiServer.Shell.ObjectEditing.UIDescriptor
    {
        public UIDescriptor() { ForType = typeof(T); }
    }
}

namespace EPiServer.Shell.ViewComposition
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentAttribute : Attribute
    {
        public string WidgetType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Categories { get; set; }
        public string PlugInAreas { get; set; }
        public int SortOrder { get; set; }
        public string LanguagePath { get; set; }
        public bool AllowMultiple { get; set; }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ModuleDetails
    {
        public string Name { get; set; }
    }

    public class ProtectedModuleOptions
    {
        public IList<ModuleDetails> Items { get; } = new List<ModuleDetails>();
        public EPiServer.Shell.Configuration.AutoDiscoveryLevel AutoDiscovery { get; set; }
    }
}

namespace EPiServer.Shell.Configuration
{
    public enum AutoDiscoveryLevel { None, Minimal, Modules }
}

namespace EPiServer.Cms.Shell
{
    public static class ContentExtensions
    {
        /// <summary>The content's address on the site, with its language.</summary>
        public static string EditablePreviewUrl(this IContent content) =>
            EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<EPiServer.Web.Routing.IUrlResolver>().GetUrl(content.ContentLink, (content as ILocalizable)?.Language?.Name);
    }
}

namespace EPiServer.Core.PropertySettings
{
    public class PropertySettingsResolver { }
}

namespace EPiServer.Shell.Search
{
    public class SearchProvidersManager { }
}

namespace EPiServer.Shell.ContentQuery
{
    public interface IContentQuery
    {
        string Name { get; }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.ContentQuery
{
    public class ContentQueryParameters
    {
        public NameValueCollection AllParameters { get; set; } = new NameValueCollection();
        public ContentReference ReferenceId { get; set; }
    }

    public interface IContentQueryHelper { }

    public abstract class ContentQueryBase : EPiServer.Shell.ContentQuery.IContentQuery
    {
        protected ContentQueryBase(IContentRepository contentRepository, IContentQueryHelper queryHelper) { }
        public abstract string Name { get; }
        protected abstract IEnumerable<IContent> GetContent(ContentQueryParameters parameters);
        public IEnumerable<IContent> ExecuteQuery(ContentQueryParameters parameters) => GetContent(parameters);
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string GUID { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public int Order { get; set; }
        public bool AvailableInEditMode { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CultureSpecificAttribute : Attribute
    {
        public CultureSpecificAttribute() { }
        public CultureSpecificAttribute(bool isCultureSpecific) { IsCultureSpecific = isCultureSpecific; }
        public bool IsCultureSpecific { get; } = true;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BackingTypeAttribute : Attribute
    {
        public BackingTypeAttribute(Type backingType) { BackingType = backingType; }
        public Type BackingType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AllowedTypesAttribute : Attribute
    {
        public AllowedTypesAttribute(params Type[] allowedTypes) { AllowedTypes = allowedTypes; }
        public Type[] AllowedTypes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GroupDefinitionsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class AdministrationSettingsAttribute : Attribute
    {
        public string GroupName { get; set; }
        public int Order { get; set; }
        public bool Visible { get; set; }
        public int PropertyDataTypeId { get; set; }
    }

}

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PropertyDefinitionTypePlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string GUID { get; set; }
    }

    /// <summary>Marks a scheduled job; the site registers it under its type and assembly and starts it by name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string GUID { get; set; }
        public int SortIndex { get; set; }
    }
}

namespace EPiServer.Logging
{
    public enum Level { Trace, Debug, Information, Warning, Error, Critical }

    public interface ILogger
    {
        void Log(Level level, string message, Exception exception = null);
    }

    public static class LoggerExtensions
    {
        public static void Information(this ILogger logger, string message) => logger.Log(Level.Information, message);
        public static void Warning(this ILogger logger, string message) => logger.Log(Level.Warning, message);
        public static void Error(this ILogger logger, string message) => logger.Log(Level.Error, message);
        public static void Error(this ILogger logger, string message, Exception exception) => logger.Log(Level.Error, message, exception);
        public static void Critical(this ILogger logger, string message, Exception exception) => logger.Log(Level.Critical, message, exception);
        public static void Debug(this ILogger logger, string message) => logger.Log(Level.Debug, message);
    }

    public class LoggerFactory
    {
        public ILogger GetLogger(string name) => LogManager.GetLogger(name);
    }

    /// <summary>Writes the add-on's log lines to the console.</summary>
    public static class LogManager
    {
        private class ConsoleLogger : ILogger
        {
            private readonly string _name;
            public ConsoleLogger(string name) { _name = name; }
            /// <summary>
            /// This stub writes every level to the console and filters none. The CMS logger passes
            /// messages to the configured logging provider, which drops those below the level it is
            /// set to.
            /// </summary>
            public void Log(Level level, string message, Exception exception = null) => Console.WriteLine($"{level} {_name}: {message}{(exception == null ? "" : " " + exception)}");
        }

        public static ILogger GetLogger(Type type) => new ConsoleLogger(type.FullName);
        public static ILogger GetLogger(string name) => new ConsoleLogger(name);
        public static LoggerFactory Instance { get; } = new LoggerFactory();
        public static ILogger GetLogger() => new ConsoleLogger("");
    }
}

namespace EPiServer.Framework.Blobs
{
    public class Blob
    {
        public Blob(Uri id) { ID = id; }
        public Uri ID { get; }
        public byte[] Bytes { get; set; } = Array.Empty<byte>();
        public byte[] ReadAllBytes() => Bytes;
        public void WriteAllBytes(byte[] bytes) => Bytes = bytes;
        public System.IO.Stream OpenRead() => new System.IO.MemoryStream(Bytes);
    }

    public interface IBlobFactory
    {
        Blob GetBlob(Uri id);
        Blob CreateBlob(Uri container, string extension);
    }

    public class InMemoryBlobFactory : IBlobFactory
    {
        private readonly Dictionary<Uri, Blob> _blobs = new Dictionary<Uri, Blob>();
        public Blob GetBlob(Uri id) { lock (_blobs) return _blobs.TryGetValue(id, out var blob) ? blob : _blobs[id] = new Blob(id); }
        public Blob CreateBlob(Uri container, string extension) => GetBlob(new Uri(container, Guid.NewGuid().ToString("N") + extension));
    }
}

namespace EPiServer.Framework.Serialization
{
    public interface IObjectSerializer
    {
        string Serialize(object value);
        object Deserialize(string value, Type type);
        T Deserialize<T>(string value);
    }

    public interface IObjectSerializerFactory
    {
        IObjectSerializer GetSerializer(string mediaType);
    }

    /// <summary>JSON through Newtonsoft.Json, for every media type asked.</summary>
    public class JsonObjectSerializer : IObjectSerializer, IObjectSerializerFactory
    {
        public string Serialize(object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);
        public object Deserialize(string value, Type type) => Newtonsoft.Json.JsonConvert.DeserializeObject(value, type);
        public T Deserialize<T>(string value) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        public IObjectSerializer GetSerializer(string mediaType) => this;
    }
}

namespace EPiServer.Framework.Serialization.Internal
{
    /// <summary>The host's serializer factory: the JSON serializer for every media type asked.</summary>
    public class ObjectSerializerFactory : IObjectSerializerFactory
    {
        private readonly JsonObjectSerializer _json;
        public ObjectSerializerFactory(JsonObjectSerializer json) { _json = json; }
        public IObjectSerializer GetSerializer(string mediaType) => _json;
    }
}
