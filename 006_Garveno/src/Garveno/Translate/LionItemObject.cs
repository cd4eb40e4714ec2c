using System.Collections.Generic;

namespace Garveno.Translate
{
    /// <summary>
    /// One JSON object of a list property, written to the project file: its properties, and the
    /// plain strings of a JSON array.
    /// </summary>
    public class LionItemObject
    {
        public List<LionItemProperty> LionItemProperties { get; set; }

        public Garveno.Translate.Xml.GenericString[] LionStrings { get; set; }
    }

    /// <summary>
    /// One JSON property: a translatable value (LionPropertyData), a kept value (Info), or nested
    /// objects.
    /// </summary>
    public class LionItemProperty
    {
        public string Id { get; set; }

        public bool Translate { get; set; }

        public string LionPropertyData { get; set; }

        public string Info { get; set; }

        public LionItemObject LionItemObject { get; set; }

        public List<LionItemObject> LionItemObjects { get; set; }
    }
}
