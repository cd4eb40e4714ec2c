/*
 * Data shapes for a language mapping list, each entry pairing an Optimizely code with a CAPIV2
 * code.
 */
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class LanguageXml
    {

        public List<LanguageMapper> Languages { get; set; }
    }

    public class LanguageMapper
    {
        public string Optimizely { get; set; }
        public string CAPIV2 { get; set; }

        public LanguageMapper()
        {

        }
    }
}
