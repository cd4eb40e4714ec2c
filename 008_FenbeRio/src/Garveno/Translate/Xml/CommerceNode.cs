/*
 * XML-serialisable commerce node asset, carrying translatable properties, identifying attributes
 * and the blocks it includes.
 */
namespace Garveno.Translate.Xml
{
    using System.Xml.Serialization;

    /// <summary>
    /// Allows the node to be serialised as a root element with no namespace.
    /// </summary>
    [XmlType(AnonymousType = false)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class CommerceNode : IAssetDtoType
    {
        #region required by UpLoader and SOLoader
        public PageProperties Properties { get; set; }

        #endregion

        #region SOLoader hack
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
        #endregion

        #region required by UpLoader only
        /// <summary>
        /// Each block id is written as a BlockNativeId element inside the IncludedBlockIds element.
        /// </summary>
        [XmlArrayItem(ElementName = "BlockNativeId", Type = typeof(string))]
        public string[] IncludedBlockIds { get; set; }
        public Block[] IncludedBlocks { get; set; }
        public string InternalUrl { get; set; }
        #endregion
    }
}
