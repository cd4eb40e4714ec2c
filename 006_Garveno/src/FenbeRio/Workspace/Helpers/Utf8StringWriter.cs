/*
 * StringWriter whose Encoding property reports UTF-8 instead of the default UTF-16, so an
 * XmlWriter writing to it declares utf-8.
 */
using System.IO;
using System.Text;

namespace FenbeRio.Workspace.Helpers
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
