/*
 * Wraps the list of Optimizely-to-CAPIV2 language pairings in one object.
 */
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class LanguageXml
    {
        public List<LanguageMapper> Languages { get; set; }
    }
}
