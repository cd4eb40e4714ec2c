/*
 * Holds one language pairing as two strings, an Optimizely value and a CAPIV2 value.
 */
namespace Garveno.Translate
{
    public class LanguageMapper
    {
        public string Optimizely { get; set; }

        public string CAPIV2 { get; set; }
    }
}
