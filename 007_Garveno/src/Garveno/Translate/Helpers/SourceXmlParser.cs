/*
 * Parses an XML string and returns the text of the producerId element under a root Account
 * element.
 */
using System.Xml;

namespace Garveno.Translate.Helpers
{
    public class SourceXmlParser : ISourceXmlParser
    {
        public string GetProducerId(string xml)
        {
            var xmlDocument = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xml);

            // When no such element exists, SelectSingleNode returns null and reading InnerText
            // throws NullReferenceException.
            return xmlDocument.SelectSingleNode("Account/producerId").InnerText;
        }
    }
}
