/*
 * Contract for reading a producer id out of an XML string.
 */
namespace Garveno.Translate.Helpers
{
    public interface ISourceXmlParser
    {
        string GetProducerId(string xml);
    }
}
