/*
 * A StringWriter that reports UTF-8 instead of the default UTF-16 as its Encoding.
 */
using System.IO;
using System.Text;

// ReSharper disable once CheckNamespace
namespace FenbeRio.EPiServer75.Workspace.Helpers
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
