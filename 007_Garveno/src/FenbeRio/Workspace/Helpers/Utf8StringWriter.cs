using System.IO;
using System.Text;

namespace FenbeRio.Workspace.Helpers
{
    /// <inheritdoc />
    /// <summary>
    /// Override to enable, otherwise XML exports was containing specific strings and was invalid XML
    /// Other possible soolution is to set DataContractSerializerSettings.DataContractSurrogate as stated on 
    /// https://support.microsoft.com/en-my/kb/820541
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
