/*
 * Root XML object for a translation project. It carries the project name as an attribute, language
 * information, arrays of page, commerce node and block assets, and an environment element.
 * TargetLanguages serialises a list of language codes.
 */
namespace Garveno.Translate.Xml
{
    using System.Linq;
    using System.Xml.Serialization;

    public class TranslationProject
    {
        [XmlAttribute("Name")]
        public string NameElement { get; set; }

        public Information Information { get; set; }

        public Page[] PageAssets { get; set; }
        public CommerceNode[] CommerceNodeAssets { get; set; }
        
        public Block[] BlockAssets { get; set; }

        /// <summary>
        /// Reuses UrlSegmentProperty, so Environment has Name and Translate attributes.
        /// </summary>
        [XmlElement(ElementName = "Environment")]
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
        /// <summary>
        /// XmlSerializer requires a parameterless constructor.
        /// </summary>
        public TargetLanguages(){}

        public TargetLanguages(System.Collections.Generic.IEnumerable<string> targetLanguages)
        {
            // Copies the sequence into an array, and ToArray throws ArgumentNullException if
            // targetLanguages is null.
            this.TargetLanguage = targetLanguages.ToArray();
        }

        /// <summary>
        /// Each code becomes its own TargetLanguage element.
        /// </summary>
        [XmlElement(ElementName = "TargetLanguage")]
        public string[] TargetLanguage { get; set; }
    }
}
