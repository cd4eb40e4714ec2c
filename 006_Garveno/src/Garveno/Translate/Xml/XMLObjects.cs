/*
 * Holds the XmlSerializer classes for a translation project document. A TranslationProject holds
 * language Information and arrays of page, commerce node and block assets. Each asset carries
 * PageProperties, whose Property entries hold the text to translate along with inline and local
 * blocks. Attributes decide which members become XML attributes, repeated elements or wrapped
 * arrays. PagePropertiesProperty.Data wraps strings that contain markup characters in CDATA when
 * written, and unwraps CDATA when read.
 */
namespace Garveno.Translate.Xml
{
    using System.Linq;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Xml;

    #region XML Classes

    #region TranslationProject
    public class TranslationProject
    {

        /// <summary>
        /// The project name is written as a Name attribute of the root element, not as a child
        /// element.
        /// </summary>
        [XmlAttribute("Name")]
        public string NameElement { get; set; }

        public Information Information { get; set; }

        public Page[] PageAssets { get; set; }

        public CommerceNode[] CommerceNodeAssets { get; set; }

        public Block[] BlockAssets { get; set; }

        /// <summary>
        /// Writes the environment as an Environment element. Its UrlSegmentProperty value goes in
        /// that element's Name attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Environment")]
        public UrlSegmentProperty Environment { get; set; }
    }

    public class Information
    {
        public string SourceLanguage { get; set; }

        public string TargetLanguage { get; set; }

        public string SEOTranslation { get; set; }
    }

    public class TargetLanguages
    {
        public TargetLanguages() { }

        /// <summary>
        /// Copies the sequence into an array. A null argument makes ToArray throw
        /// ArgumentNullException.
        /// </summary>
        public TargetLanguages(IEnumerable<string> targetLanguages)
        {
            TargetLanguage = targetLanguages.ToArray();
        }

        /// <summary>
        /// XmlElement on an array writes one TargetLanguage element per entry directly in the
        /// parent, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "TargetLanguage")]
        public string[] TargetLanguage { get; set; }
    }
    #endregion

    #region Block
    public class LionInlineBlock
    {
        [XmlAttribute("ContentTypeId")]
        public int ContentTypeId { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        public PagePropertiesProperty[] Properties { get; set; }
    }

    public class Block : IAssetDtoType
    {
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Written as an IncludedInPages wrapper that holds one PageNativeId element per entry.
        /// </summary>
        [XmlArrayItem(ElementName = "PageNativeId", Type = typeof(string))]
        public string[] IncludedInPages { get; set; }

        public PageProperties Properties { get; set; }

        public LionInlineBlock[] LionInlineBlocks { get; set; }

        /// <summary>
        /// This array has no XmlArrayItem, so its items use the serializer's default string element
        /// name. The matching arrays on Page and CommerceNode use BlockNativeId instead.
        /// </summary>
        public string[] IncludedBlockIds { get; set; }

        /// <summary>
        /// Lets a block nest other blocks recursively.
        /// </summary>
        public Block[] IncludedBlocks { get; set; }

        public string InternalUrl { get; set; }
    }
    #endregion

    public class Link
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public Target Target { get; set; }
        public Href Href { get; set; }
    }
    public class Target
    {
        /// <summary>
        /// The link target is written as the element's text, and Translate as an attribute on that
        /// same element.
        /// </summary>
        [XmlText]
        public string Value { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }
    }
    public class GenericString
    {
        public string Item { get; set; }
    }

    public class Href
    {
        [XmlText]
        public string Value { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }
    }


    #region CommerceNode

    /// <summary>
    /// Declares the class usable as a document root in the empty namespace. IsNullable false means
    /// a null root is not written with xsi:nil.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CommerceNode : IAssetDtoType
    {
        public PageProperties Properties { get; set; }
        public LionInlineBlock[] LionInlineBlocks { get; set; }

        [XmlAttribute]
        public int Id { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlArrayItem(ElementName = "BlockNativeId", Type = typeof(string))]
        public string[] IncludedBlockIds { get; set; }
        public Block[] IncludedBlocks { get; set; }
        public string InternalUrl { get; set; }

    }
    #endregion

    #region Page

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Page : IAssetDtoType
    {
        public PageProperties Properties { get; set; }

        [XmlAttribute]
        public int Id { get; set; }
        /// <summary>
        /// The URL segment is written under the element name NameInUrl, and its value goes in that
        /// element's Name attribute.
        /// </summary>
        [XmlElementAttribute(ElementName = "NameInUrl")]
        public UrlSegmentProperty UrlSegment { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public bool Translate { get; set; }
        [XmlAttribute]
        public string PageTypeName { get; set; }
        public LionInlineBlock[] LionInlineBlocks { get; set; }

        [XmlArrayItem(ElementName = "BlockNativeId", Type = typeof(string))]
        public string[] IncludedBlockIds { get; set; }
        public Block[] IncludedBlocks { get; set; }
        public string InternalUrl { get; set; }
        public string ExternalUrl { get; set; }
    }
    #endregion

    #region PageProperties

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class UrlSegmentProperty
    {
        /// <summary>
        /// Stored in an attribute called Name, although the property is called Data.
        /// </summary>
        [XmlAttribute("Name")]
        public string Data { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }

        /// <summary>
        /// Returns the raw segment, so string formatting of this object gives just the segment
        /// value.
        /// </summary>
        public override string ToString()
        {
            return Data;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class PageProperties
    {
        public PagePropertiesInformation Information { get; set; }

        /// <summary>
        /// Each entry becomes its own Property element directly under the parent, with no wrapping
        /// array element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Property")]
        public PagePropertiesProperty[] Property { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class PagePropertiesInformation
    {
        public string SourceLanguage { get; set; }

        public string TargetLanguage { get; set; }

        public string SEOTranslation { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class PagePropertiesProperty
    {
        /// <summary>
        /// Always holds the plain value. CDATA wrapping exists only in what the getter returns.
        /// </summary>
        private object _data;
        /// <summary>
        /// Typed as object, so the serializer can write a string or raw XmlNode content, and on
        /// reading it may pass in an XmlNode[] for mixed or CDATA content.
        /// </summary>
        public object Data
        {
            get
            {
                if (_data is string)
                {
                    var _dataStr = (string)_data;
                    //Check if contains markup - wrap as CDATA
                    System.Text.RegularExpressions.Match evaluateMatch = System.Text.RegularExpressions.Regex.Match(_dataStr, @"<|>|'|\""|&");

                    if (evaluateMatch.Success)
                    {
                        // The XmlDocument serves only as a factory for the CDATA node. Returning a
                        // one-element XmlNode[] makes the serializer write the CDATA section as
                        // is.
                        XmlDocument xmlDoc = new XmlDocument();
                        return new XmlNode[] { xmlDoc.CreateCDataSection(_dataStr) };
                    }
                }

                return _data;
            }
            set
            {
                // Reverses the getter's wrapping so _data ends up as a plain string, whether the
                // reader passes a lone CDATA node or a single-node array.
                if (value is XmlCDataSection)
                {
                    _data = ((XmlCDataSection)value).Value;
                }
                else if (value is XmlNode[] && ((XmlNode[])value).Length == 1 && ((XmlNode[])value)[0] is XmlCDataSection)
                {
                    _data = ((XmlCDataSection)((XmlNode[])value)[0]).Value;
                }
                else
                {
                    // Every other value is stored unchanged, including XmlNode arrays with more
                    // than one node or with no CDATA node.
                    _data = value;
                }
            }
        }

        public LionInlineBlock[] LionInlineBlocks { get; set; }

        public Block[] LionLocalBlocks { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }
    }
    #endregion
    #endregion
}
