/*
 * Reports the site's master language as a CultureInfo by reading the Language of what
 * LanguageSelector.MasterLanguage() returns.
 */
namespace Garveno.Translate
{
    using EPiServer.Core;
    using FenbeRio.Common;
    using System.Globalization;

    /// <summary>
    /// Build Helper
    /// </summary>
    public class BuildHelper : IBuildHelpers
    {
        /// <summary>
        /// Gets the primary language.
        /// </summary>
        /// <returns></returns>
        public CultureInfo GetMasterLanguage()
        {
            return LanguageSelector.MasterLanguage().Language;
        }
    }
}
