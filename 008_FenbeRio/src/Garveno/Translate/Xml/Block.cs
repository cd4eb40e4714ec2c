/*
 * XML-serialisable objects for a content block and the parts of a link in a translation project. A
 * Block carries its properties and the pages and blocks it is tied to. Target and Href each pair a
 * text value with a Translate flag.
 */
namespace Garveno.Translate.Xml
{
    using System.Xml.Serialization;

    public class Block : IAssetDtoType
    {
        /// <summary>
        /// Without an XmlAttribute marker, Id is written as a child element here, unlike the Id
        /// attribute on Page and CommerceNode.
        /// </summary>
        public int Id { get; set; }
        #region SOLoader hack

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Each page id becomes a PageNativeId element inside the IncludedInPages array element.
        /// </summary>
        [XmlArrayItem(ElementName = "PageNativeId", Type = typeof(string))]
        public string[] IncludedInPages { get; set; }

        #endregion
        #region required by UpLoader and SOLoader

        public PageProperties Properties { get; set; }

        #endregion

        #region required by UpLoader only
        public string[] IncludedBlockIds { get; set; }
        public Block[] IncludedBlocks { get; set; }

        public string InternalUrl { get; set; }
        #endregion
    }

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
        /// Value is the element's text and Translate its attribute, e.g. a Target element with
        /// Translate="true" around the target text.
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
}
