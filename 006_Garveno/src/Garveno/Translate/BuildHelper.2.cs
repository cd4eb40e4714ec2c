/*
 * Gives callers of the build-helper interface the master language culture, read from
 * LanguageSelector.
 */
using EPiServer.Core;
using EPiServer.ServiceLocation;
using FenbeRio.Common;
using Microsoft.Extensions.Options;
using System.Globalization;

namespace Garveno.Translate
{
    public class BuildHelper : IBuildHelpers
    {
        public CultureInfo GetMasterLanguage()
        {
            return LanguageSelector.MasterLanguage().Language;
        }
    }
}
