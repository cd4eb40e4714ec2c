/*
 * Translates language codes between Optimizely codes and CAPI codes, using an optional XML mapping
 * of code pairs and built-in fallbacks where the mapping gives no answer. Each public lookup
 * deserializes the XML string again through DeserializeLanguageXml and then takes the first
 * matching Language entry. Get and GetEpiCode fall back to a fixed table when the XML is null, the
 * code is unmapped, or the mapped value is null. GetTargetLanguageToSend instead returns null in
 * all those cases.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using com.garnonex.model;

namespace Garveno.Translate
{
    public static class LanguageMapping
    {
        /// <summary>
        /// Maps an Optimizely code to a CAPI code. The match is case-sensitive, so 'EN' does not
        /// match an entry 'en'; it reaches GetFallBack, which returns it unchanged.
        /// </summary>
        public static string Get(string langString, string languageMappingXml)
        {

            if (languageMappingXml != null)
            {
                var deserializeXmlLanguages = DeserializeLanguageXml(languageMappingXml);
                var lang = deserializeXmlLanguages.Language.FirstOrDefault(x => x.Optimizely.Equals(langString));
                if (lang == null)
                {
                    return GetFallBack(langString);
                }
                return lang.CAPI ?? GetFallBack(langString);
            }
            return GetFallBack(langString);
        }

        /// <summary>
        /// Reverse of Get: finds the entry whose CAPI value equals the given code and returns its
        /// Optimizely value, otherwise GetGarnoNexFallBack, which may throw.
        /// </summary>
        public static string GetEpiCode(string garnoNexlangString, string languageMappingXml)
        {
            if (languageMappingXml != null)
            {
                var deserializeXmlLanguages = DeserializeLanguageXml(languageMappingXml);
                var lang = deserializeXmlLanguages.Language.FirstOrDefault(x => x.CAPI == garnoNexlangString);
                if (lang == null)
                {
                    return GetGarnoNexFallBack(garnoNexlangString);
                }
                return lang.Optimizely ?? GetGarnoNexFallBack(garnoNexlangString);
            }
            return GetGarnoNexFallBack(garnoNexlangString);
        }



        /// <summary>
        /// Unlike Get, this compares case-insensitively via ToLower and never falls back, so an
        /// unmapped code gives null.
        /// </summary>
        public static string GetTargetLanguageToSend(string langString, string languageMappingXml)
        {
            if (languageMappingXml != null)
            {
                var deserializeXmlLanguages = DeserializeLanguageXml(languageMappingXml);
                var lang = deserializeXmlLanguages.Language.FirstOrDefault(x => x.Optimizely.ToLower().Equals(langString.ToLower()));
                if (lang == null)
                {
                    return null;
                }
                return lang.CAPI ?? null;
            }
            return null;
        }


        /// <summary>
        /// if we find the language in the file we return it early but we do not have a file to map to exception if not found or configured
        /// The logic is :
        /// if Swedish then "sv" if nothing is configured
        /// if English...
        /// </summary>
        private static string GetGarnoNexFallBack(string langString)
        {
            // Each known Language constant maps to its two-letter code; anything else must be a
            // hyphenated code or an exception is raised. For example, a code with a hyphen that
            // matches none of the constants is returned unchanged, while an unmatched code with no
            // hyphen throws.
            if (langString == Language.Swedish)
            {
                return "sv";
            }
            if (langString == Language.English_US)
            {
                return "en";
            }
            if (langString == Language.German)
            {
                return "de";
            }
            if (langString == Language.French)
            {
                return "fr";
            }
            if (langString == Language.Spanish)
            {
                return "es";
            }
            if (langString == Language.Norwegian)
            {
                return "no";
            }
            if (langString == Language.Danish)
            {
                return "da";
            }
            if (langString == Language.Finnish)
            {
                return "fi";
            }
            if (langString == Language.Dutch)
            {
                return "nl";
            }
            if (langString == Language.Polish)
            {
                return "pl";
            }
            if (langString == Language.Italian)
            {
                return "it";
            }

            // Checked after the constant comparisons, this rewrites zh-CN to zh-CHS, which the
            // hyphen test below then returns; GetFallBack performs the opposite rewrite.
            if (langString == "zh-CN")
            {
                langString = "zh-CHS";
            }

            if (langString.Contains('-'))
            {
                return langString;
            }

            throw new Exception($"Language code not found, language code specifying both language" +
                $" and country must be used (Or use EPiServer standard languages en/de/fr/es/sv/no/da/fi/nl");
        }

        private static string GetFallBack(string langString)
        {
            // Inverse of the table in GetGarnoNexFallBack for the same eleven codes plus zh-CHS;
            // any other input, including null, comes back unchanged through the default case.
            switch (langString)
            {
                case "sv":
                    return Language.Swedish;
                case "en":
                    return Language.English_US;
                case "de":
                    return Language.German;
                case "fr":
                    return Language.French;
                case "es":
                    return Language.Spanish;
                case "no":
                    return Language.Norwegian;
                case "da":
                    return Language.Danish;
                case "fi":
                    return Language.Finnish;
                case "nl":
                    return Language.Dutch;
                case "pl":
                    return Language.Polish;
                case "it":
                    return Language.Italian;
                case "zh-CHS":
                    return "zh-CN";
                default:
                    return langString;
            }
        }

        public static Languages DeserializeLanguageXml(string languageXml)
        {
            // XmlSerializer reports malformed XML or a mismatched root element as an
            // InvalidOperationException, which propagates to every public lookup here; the initial
            // empty Languages instance is replaced on success.
            XmlSerializer serializer = new XmlSerializer(typeof(Languages));
            string xmlString = languageXml;
            Languages languages = new Languages();
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlString)))
            {
                languages = (Languages)serializer.Deserialize(reader);
            }
            return languages;
        }
    }
}
