/*
 * Loads the XML string and returns the text of the producerId element directly under the Account
 * root.
 */
using System.Xml;

namespace Garveno.Translate.Helpers
{
    public class SourceXmlParser: ISourceXmlParser
    {
        public string GetProducerId(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            return xmlDoc.SelectSingleNode("Account/producerId").InnerText;
        }
    }
}
