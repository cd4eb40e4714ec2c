// Stand-in for the CMS host's content model (the real CMS is not served by any registry): content
// objects whose properties are their own CLR properties, seen through a property collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace EPiServer.Core
{
    [TypeConverter(typeof(ContentReferenceConverter))]
    public class ContentReference : IComparable
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);
        public static ContentReference RootPage = new ContentReference(1);
        public static ContentReference WasteBasket = new ContentReference(2);
        public static ContentReference GlobalBlockFolder = new ContentReference(3);
        /// <summary>
        /// Here the start page is just the root page object. In EPiServer the start page comes from
        /// the current site's definition.
        /// </summary>
        public static ContentReference StartPage = RootPage;

        public ContentReference() { }
        public ContentReference(int id) { ID = id; }
        public ContentReference(int id, int workId) { ID = id; WorkID = workId; }
        public ContentReference(int id, string providerName) { ID = id; ProviderName = providerName; }
        public ContentReference(string complexReference) { var parsed = Parse(complexReference); ID = parsed.ID; WorkID = parsed.WorkID; }

        public int ID { get; set; }
        public int WorkID { get; set; }
        public string ProviderName { get; set; }

        public static bool IsNullOrEmpty(ContentReference reference) => reference == null || reference.ID == 0;
        public ContentReference ToReferenceWithoutVersion() => new ContentReference(ID) { ProviderName = ProviderName };
        public bool CompareToIgnoreWorkID(ContentReference other) => other != null && other.ID == ID;
        public int CompareTo(object obj) => ID.CompareTo((obj as ContentReference)?.ID ?? 0);

        public static ContentReference Parse(string text)
        {
            if (!TryParse(text, out var reference)) throw new FormatException("Not a content reference: " + text);
            return reference;
        }

        /// <summary>
        /// Only the id and the version part before and after the first underscore are read. A
        /// further part, which EPiServer reads as the provider name, is ignored here, so
        /// ProviderName is lost.
        /// </summary>
        public static bool TryParse(string text, out ContentReference reference)
        {
            reference = null;
            if (string.IsNullOrEmpty(text)) return false;
            var parts = text.Split('_');
            if (!int.TryParse(parts[0], out var id)) return false;
            var workId = 0;
            if (parts.Length > 1 && !int.TryParse(parts[1], out workId)) return false;
            reference = new ContentReference(id, workId);
            return true;
        }

        public override bool Equals(object obj) => obj is ContentReference other && other.ID == ID && other.WorkID == WorkID;
        public override int GetHashCode() => ID * 397 ^ WorkID;
        public override string ToString() => WorkID == 0 ? ID.ToString(CultureInfo.InvariantCulture) : ID + "_" + WorkID;
        public static bool operator ==(ContentReference a, ContentReference b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ContentReference a, ContentReference b) => !(a == b);
    }

    public class PageReference : ContentReference
    {
        public PageReference() { }
        public PageReference(int id) : base(id) { }
    }

    public class ContentReferenceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => value is string s ? ContentReference.Parse(s) : base.ConvertFrom(context, culture, value);
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) => destinationType == typeof(string) ? value?.ToString() : base.ConvertTo(context, culture, value, destinationType);
    }

    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IReadOnly
    {
        bool IsReadOnly { get; }
        void MakeReadOnly();
        object CreateWritableClone();
    }

    public interface IContent : IContentData
    {
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        string Name { get; set; }
        int ContentTypeID { get; set; }
        bool IsDeleted { get; set; }
    }

    public interface ILocalizable
    {
        CultureInfo Language { get; set; }
        CultureInfo MasterLanguage { get; set; }
        IEnumerable<CultureInfo> ExistingLanguages { get; set; }
    }

    public enum VersionStatus { NotCreated, Rejected, CheckedOut, CheckedIn, Published, PreviouslyPublished, DelayedPublish, AwaitingApproval }

    public interface IVersionable
    {
        VersionStatus Status { get; set; }
        DateTime? StartPublish { get; set; }
        DateTime? StopPublish { get; set; }
        bool IsPendingPublish { get; set; }
    }

    public interface IChangeTrackable
    {
        DateTime Changed { get; set; }
        DateTime Created { get; set; }
        bool IsModified { get; set; }
    }

    public abstract class ContentData : IContentData, IReadOnly
    {
        private PropertyDataCollection _property;

        public PropertyDataCollection Property => _property ??= new PropertyDataCollection(this);
        public bool IsReadOnly { get; private set; }
        /// <summary>
        /// Only sets the flag here. In EPiServer, writing to read-only content throws, while here
        /// setters and the indexer still change values.
        /// </summary>
        public void MakeReadOnly() => IsReadOnly = true;

        public object this[string name]
        {
            get => Property[name]?.Value;
            set { var property = Property[name]; if (property != null) property.Value = value; }
        }

        public object GetPropertyValue(string name) => this[name];
        public T GetPropertyValue<T>(string name) => this[name] is T value ? value : default;

        public virtual object CreateWritableClone()
        {
            var clone = (ContentData)MemberwiseClone();
            clone._property = null;
            clone.IsReadOnly = false;
            foreach (var p in clone.Property.Where(p => p.IsPropertyData))
            {
                if (p.Value is IReadOnly readOnly) p.Value = readOnly.CreateWritableClone();
                else if (p.Value is IList list && p.Value.GetType().IsGenericType) p.Value = Activator.CreateInstance(p.Value.GetType(), list);
            }
            return clone;
        }

        /// <summary>
        /// Empty here. In EPiServer it fills properties with the defaults defined on the content
        /// type.
        /// </summary>
        public virtual void SetDefaultValues(EPiServer.DataAbstraction.ContentType contentType) { }
    }

    public abstract class BasicContent : ContentData, IContent, ILocalizable, IVersionable, IChangeTrackable
    {
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
        public Guid ContentGuid { get; set; }
        public virtual string Name { get; set; }
        public int ContentTypeID { get; set; }
        public bool IsDeleted { get; set; }
        public CultureInfo Language { get; set; }
        public CultureInfo MasterLanguage { get; set; }
        public IEnumerable<CultureInfo> ExistingLanguages { get; set; } = new List<CultureInfo>();
        public VersionStatus Status { get; set; }
        public DateTime? StartPublish { get; set; }
        public DateTime? StopPublish { get; set; }
        public bool IsPendingPublish { get; set; }
        public DateTime Changed { get; set; }
        public DateTime Created { get; set; }
        public bool IsModified { get; set; }
        public string LanguageBranch => Language?.Name;
    }

    public class PageData : BasicContent
    {
        public PageReference PageLink => new PageReference(ContentLink?.ID ?? 0);
        public string PageName { get => Name; set => Name = value; }
        public string URLSegment { get; set; }
        public new virtual PageData CreateWritableClone() => (PageData)base.CreateWritableClone();
        public string LinkURL => "/link/" + ContentGuid.ToString("N") + ".aspx";
    }

    public class BlockData : BasicContent
    {
        public new virtual BlockData CreateWritableClone() => (BlockData)base.CreateWritableClone();
    }

    public class MediaData : BasicContent
    {
        public EPiServer.Framework.Blobs.Blob BinaryData { get; set; }
        public string MimeType { get; set; }
        public string RouteSegment { get; set; }
    }

    public class ImageData : MediaData { }
    public class ContentFolder : BasicContent { }

    public class ContentAreaItem
    {
        public IDictionary<string, object> RenderSettings { get; set; } = new Dictionary<string, object>();
        public ContentReference ContentLink { get; set; }
        public Guid ContentGuid { get; set; }
        public ContentAreaItem CreateWritableClone() => (ContentAreaItem)MemberwiseClone();
    }

    public class ContentArea : IReadOnly
    {
        public IList<ContentAreaItem> Items { get; set; } = new List<ContentAreaItem>();
        /// <summary>
        /// Returns every item unfiltered. In EPiServer, FilteredItems leaves out items the user may
        /// not see or that are not published.
        /// </summary>
        public IEnumerable<ContentAreaItem> FilteredItems => Items;
        public int Count => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public bool IsReadOnly { get; private set; }
        public void MakeReadOnly() => IsReadOnly = true;
        public object CreateWritableClone() => new ContentArea { Items = Items.Select(i => i.CreateWritableClone()).ToList() };
        public ContentArea Copy() => (ContentArea)CreateWritableClone();
    }

    /// <summary>A content property: one CLR property of its owner, read and written through reflection.</summary>
    public class PropertyData
    {
        internal object Owner;
        internal PropertyInfo Info;
        private object _value;

        public string Name { get; set; }
        public virtual object Value
        {
            get => Info != null ? Info.GetValue(Owner) : _value;
            set { if (Info != null) { if (Info.CanWrite) Info.SetValue(Owner, ConvertValue(value, Info.PropertyType)); } else _value = value; IsModified = true; }
        }
        public virtual Type PropertyValueType => Info?.PropertyType ?? _value?.GetType() ?? typeof(object);
        public bool IsModified { get; set; }
        public bool IsPropertyData { get; set; } = true;
        public bool IsLanguageSpecific { get; set; }
        public bool IsNull => Value == null || Value is string s && s.Length == 0;
        public int PropertyDefinitionID { get; set; }
        public string TypeName => GetType().Name;
        public bool IsDynamicProperty { get; set; }
        public bool IsRequired { get; set; }
        public string OwnerTab { get; set; }
        public PropertyDataType Type => Value is int ? PropertyDataType.Number : Value is bool ? PropertyDataType.Boolean : Value is DateTime ? PropertyDataType.Date : Value is ContentReference ? PropertyDataType.ContentReference : PropertyDataType.LongString;
        public PropertyDataCollection Parent { get; internal set; }
        public EPiServer.ServiceLocation.IServiceLocator Locate => EPiServer.ServiceLocation.ServiceLocator.Current;

        public virtual object SaveData(PropertyDataCollection properties) => Value is string || Value == null ? Value : Newtonsoft.Json.JsonConvert.SerializeObject(Value);
        public virtual PropertyData CreateWritableClone() { var p = (PropertyData)MemberwiseClone(); p.Owner = null; p.Info = null; p._value = Value; return p; }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s)
            {
                if (target == typeof(ContentReference)) return ContentReference.Parse(s);
                if (target.IsEnum) return Enum.Parse(target, s);
                if (target != typeof(string) && !target.IsPrimitive && target != typeof(DateTime) && target != typeof(decimal)) return Newtonsoft.Json.JsonConvert.DeserializeObject(s, type);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    public class PropertyNumber : PropertyData { }
    public class PropertyFloatNumber : PropertyData { }
    public class PropertyBoolean : PropertyData { }
    public class PropertyDate : PropertyData { }
    public class PropertyXhtmlString : PropertyLongString { }

    /// <summary>Rich text: its markup, as one fragment.</summary>
    public class XhtmlString
    {
        public XhtmlString() : this(string.Empty) { }
        public XhtmlString(string html) { Html = html ?? string.Empty; }
        public string Html { get; }
        /// <summary>
        /// Always one static fragment holding the whole markup, as a new list on each read, so
        /// changing it does not change the string. In EPiServer the markup is parsed into separate
        /// fragments, content links among them.
        /// </summary>
        public IList<EPiServer.Core.Html.StringParsing.IStringFragment> Fragments => new List<EPiServer.Core.Html.StringParsing.IStringFragment> { new EPiServer.Core.Html.StringParsing.StaticFragment(Html) };
        public bool IsEmpty => Html.Length == 0;
        public override string ToString() => Html;
        public string ToHtmlString() => Html;
    }

    public class EPiServerException : Exception
    {
        public EPiServerException(string message) : base(message) { }
    }

    public interface IPublishedStateAssessor
    {
        bool IsPublished(IContent content, PagePublishedStatus status);
    }

    [Flags]
    public enum PagePublishedStatus { Ignore = 0, Published = 1 }

    public class PublishedStateAssessor : IPublishedStateAssessor
    {
        /// <summary>
        /// Looks only at Status here. EPiServer's assessor also takes publish dates into account.
        /// </summary>
        public bool IsPublished(IContent content, PagePublishedStatus status) => status == PagePublishedStatus.Ignore || content is IVersionable v && v.Status == VersionStatus.Published;
    }

    public static class ContentExtensions
    {
        public static string LanguageBranch(this IContent content) => (content as ILocalizable)?.Language?.Name;
        public static string GetIdentity(this IContentData content) => content is IContent c ? c.Name + " [" + c.ContentLink + "]" : content?.ToString();
    }

    public class PropertyLongString : PropertyData
    {
        public string LongString { get => Value as string; set => Value = value; }
    }

    public class PropertyIntegerList : PropertyData { }
    public class PropertyDoubleList : PropertyData { }
    public class PropertyDateList : PropertyData { }

    public class PropertyString : PropertyLongString { }

    public class PropertyContentArea : PropertyData
    {
        public ContentArea ContentArea => Value as ContentArea;
    }

    public class PropertyContentReference : PropertyData
    {
        public ContentReference ContentLink { get => Value as ContentReference; set => Value = value; }
    }

    public class PropertyLanguage : PropertyLongString { }

    public class PropertyJson : PropertyLongString { }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _properties = new List<PropertyData>();

        public PropertyDataCollection() { }

        internal PropertyDataCollection(object owner)
        {
            foreach (var info in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (info.GetIndexParameters().Length > 0 || !info.CanRead) continue;
                // The stand-in's own members are no content properties, but for the name.
                var builtIn = info.DeclaringType.Assembly == typeof(ContentData).Assembly;
                if (builtIn && info.Name != "Name") continue;
                var property = Create(info.PropertyType);
                property.Owner = owner;
                property.Parent = this;
                property.Info = info;
                property.Name = info.Name == "Name" ? "PageName" : info.Name;
                property.IsPropertyData = !builtIn;
                property.IsLanguageSpecific = info.GetCustomAttributes().Any(a => a.GetType().Name == "CultureSpecificAttribute");
                // Made from a hash of type and property names here. In EPiServer the id belongs to
                // a property definition stored by the CMS.
                property.PropertyDefinitionID = Math.Abs((owner.GetType().Name + "." + info.Name).GetHashCode()) % 100000;
                if (_properties.All(p => p.Name != property.Name)) _properties.Add(property);
            }
        }

        private static PropertyData Create(Type type)
        {
            if (type == typeof(ContentArea)) return new PropertyContentArea();
            if (type == typeof(string)) return new PropertyLongString();
            if (typeof(ContentReference).IsAssignableFrom(type)) return new PropertyContentReference();
            return new PropertyData();
        }

        public PropertyData this[string name]
        {
            get => _properties.FirstOrDefault(p => p.Name == name);
            set
            {
                var existing = this[name];
                if (existing?.Info != null) { existing.Value = value?.Value; existing.IsModified = true; return; }
                if (existing != null) _properties.Remove(existing);
                if (value != null) { value.Name = name; _properties.Add(value); }
            }
        }

        public PropertyData this[int index] => _properties[index];
        public int Count => _properties.Count;
        public void Add(PropertyData property) => _properties.Add(property);
        public void Add(string name, PropertyData property) => this[name] = property;
        public object Get(string name) => this[name]?.Value;
        public IEnumerator<PropertyData> GetEnumerator() => _properties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum PropertyDataType { Boolean, Number, FloatNumber, PageType, PageReference, Date, String, LongString, Category, LinkCollection, ContentReference, Block, Json }

    /// <summary>A property that holds a block; the stand-in keeps blocks as CLR properties, so none is made.</summary>
    public interface IPropertyBlock
    {
        int BlockPropertyDefinitionTypeID { get; }
    }

    public class PropertyList<T> : PropertyData
    {
        public IList<T> List => Value as IList<T>;
    }

    public class LanguageSelector
    {
        public LanguageSelector(string languageBranch) { LanguageBranch = languageBranch; }
        public string LanguageBranch { get; }
        public CultureInfo Language => string.IsNullOrEmpty(LanguageBranch) ? null : CultureInfo.GetCultureInfo(LanguageBranch);
        public static LanguageSelector MasterLanguage() => new LanguageSelector(null);
        public static LanguageSelector AutoDetect() => new LanguageSelector(EPiServer.Globalization.ContentLanguage.PreferredCulture.Name);
        /// <summary>
        /// The argument is ignored here. In EPiServer, true lets a missing language fall back to
        /// the master language.
        /// </summary>
        public static LanguageSelector AutoDetect(bool enableMasterLanguageFallback) => AutoDetect();
        public static implicit operator CultureInfo(LanguageSelector selector) => selector?.Language;
    }

    public class LanguageSelectorFactory
    {
        public LanguageSelector MasterLanguage() => LanguageSelector.MasterLanguage();
        /// <summary>
        /// master is ignored here, so a request for master-language fallback still gives just the
        /// named language.
        /// </summary>
        public LanguageSelector Fallback(string language, bool master) => new LanguageSelector(language);
        public LanguageSelector AutoDetect(bool enableMasterLanguageFallback = false) => LanguageSelector.AutoDetect();
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(ContentReference reference) : base("Content with id " + reference + " was not found") { }
    }
}

namespace EPiServer.Core
{
    public class RawNameAndXml
    {
        public string Name { get; set; }
        public string Xml { get; set; }
    }

    public class RawProperty
    {
        public bool IsDynamicProperty { get; set; }
        public bool IsModified { get; set; }
        public bool IsNull { get; set; }
        public bool IsLanguageSpecific { get; set; }
        public bool IsPropertyData { get; set; }
        public bool IsRequired { get; set; }
        public string Name { get; set; }
        public string OwnerTab { get; set; }
        public int PropertyDefinitionID { get; set; }
        public PropertyDataType Type { get; set; }
        public string Value { get; set; }
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
        public RawNameAndXml[] CustomData { get; set; }
        public RawProperty[] BlockProperties { get; set; }
        public string BlockTypeReference { get; set; }
    }
}

namespace EPiServer.Core.Html.StringParsing
{
    public interface IStringFragment
    {
        string InternalFormat { get; }
        string GetViewFormat();
    }

    public class StaticFragment : IStringFragment
    {
        public StaticFragment(string html) { InternalFormat = html; }
        public string InternalFormat { get; }
        public string GetViewFormat() => InternalFormat;
    }

    public class ContentFragment : IStringFragment
    {
        public ContentReference ContentLink { get; set; }
        public string InternalFormat => ContentLink?.ToString();
        public string GetViewFormat() => InternalFormat;
    }
}

namespace EPiServer.SpecializedProperties
{
    using EPiServer.Core;

    public class LinkItem
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public string Target { get; set; }
        public string Href { get; set; }
    }

    public class LinkItemCollection : List<LinkItem>
    {
        public LinkItemCollection() { }
        public LinkItemCollection(IEnumerable<LinkItem> items) : base(items) { }
    }

    public class PropertyDropDownList : PropertyLongString { }
    public class PropertyBlock : PropertyData { }
    public class PropertyBlock<T> : PropertyBlock where T : BlockData { }
    public class PropertyColor : PropertyLongString { }
}

namespace EPiServer
{
    /// <summary>A url that may be relative.</summary>
    public class Url
    {
        private readonly Uri _uri;
        public Url(string url) { _uri = new Uri(url, UriKind.RelativeOrAbsolute); }
        public bool IsAbsoluteUri => _uri.IsAbsoluteUri;
        public string Scheme => _uri.IsAbsoluteUri ? _uri.Scheme : null;
        public string Host => _uri.IsAbsoluteUri ? _uri.Host : null;
        public override string ToString() => _uri.ToString();
    }
}
