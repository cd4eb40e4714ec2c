/*
 * XML-serialisable page asset, together with the property types that Page, Block and CommerceNode
 * share. A page carries attributes, its URL segment and its translatable properties. Each property
 * value that holds markup characters is written as CDATA, and a CDATA value read back is stored as
 * plain text.
 */
namespace Garveno.Translate.Xml
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = false)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class Page : IAssetDtoType
    {
        #region required by UpLoader and SOLoader

        public PageProperties Properties { get; set; }

        #endregion

        #region SOLoader hack
        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// Written as a NameInUrl element whose Name attribute carries the segment and whose
        /// Translate attribute flags it.
        /// </summary>
        [XmlElement(ElementName = "NameInUrl")]
        public UrlSegmentProperty UrlSegment { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }

        [XmlAttribute]
        public string PageTypeName { get; set; }

        #endregion

        #region required by UpLoader only
        [XmlArrayItem(ElementName = "BlockNativeId", Type = typeof(string))]
        public string[] IncludedBlockIds { get; set; }
        public Block[] IncludedBlocks { get; set; }

        public string InternalUrl { get; set; }
        public string ExternalUrl { get; set; }
        #endregion
    }

    [XmlType(AnonymousType = true)]
    public class UrlSegmentProperty
    {
        [XmlAttribute("Name")]
        public string Data { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }

        /// <summary>
        /// Returns the segment text, so the object can be used directly where a string is
        /// formatted.
        /// </summary>
        public override string ToString()
        {
            return Data;
        }
    }

    [XmlType(AnonymousType = true)]
    public class PageProperties
    {
        public PagePropertiesInformation Information { get; set; }

        /// <summary>
        /// Each array item becomes a Property element directly under Properties, with no wrapping
        /// array element.
        /// </summary>
        [XmlElement("Property")]
        public PagePropertiesProperty[] Property { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class PagePropertiesInformation
    {
        public string SourceLanguage { get; set; }
        public string TargetLanguage { get; set; }
        public string SEOTranslation { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class PagePropertiesProperty
    {
        /// <summary>
        /// Always holds the plain value; the getter decides at serialisation time whether to wrap
        /// it.
        /// </summary>
        private object _data;

        public object Data
        {
            get
            {
                // Only string values are checked; any other object is returned unchanged.
                if (_data is string)
                {
                    var dataString = (string)_data;

                    // Wrap markup-bearing text in a CDATA block before outputting
                    if (System.Text.RegularExpressions.Regex.Match(dataString, @"<|>|'|""|&").Success)
                    {
                        // The document only serves as a factory for the CDATA section.
                        var xmlDoc = new System.Xml.XmlDocument();
                        return new System.Xml.XmlNode[] { xmlDoc.CreateCDataSection(dataString) };
                    }
                }

                return _data;
            }
            set
            {
                // Since _data's value is an object, the CDATA block gets wrapped in XmlCDataSection
                // automatically which is a special type that the serializer doesn't expect.
                // This unwraps that section to get the value, so the serializer puts CDATA in the output.

                var cdataSection = value as System.Xml.XmlCDataSection;
                if (cdataSection != null)
                {
                    // Storing the unwrapped string means a value read back from XML is wrapped
                    // again on the next serialisation.
                    _data = cdataSection.Value;
                    return;
                }

                _data = value;
            }
        }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public bool Translate { get; set; }
    }
}
