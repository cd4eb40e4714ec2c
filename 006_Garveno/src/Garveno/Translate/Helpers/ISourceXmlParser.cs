/*
 * Declares a parser that reads a producer id from an XML string.
 */
namespace Garveno.Translate.Helpers;

public interface ISourceXmlParser
{
    string GetProducerId(string xml);
}
