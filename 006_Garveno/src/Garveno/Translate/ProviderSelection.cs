/*
 * A dropdown option that shows Name and stores ProviderCode as the selected value.
 */
using EPiServer.Shell.ObjectEditing;

namespace Garveno.Translate
{
    class ProviderSelection : ISelectItem
    {
        public string ProviderCode { get; set; }
        public string Name { get; set; }
        public string Text => Name;
        public object Value => ProviderCode;
    }
}
