/*
 * A dropdown option for a region. It shows Name, and its value joins the country and region codes
 * with a hyphen, for example "US-NY".
 */
using EPiServer.Shell.ObjectEditing;

namespace Garveno.Translate
{
    class ProviderLanguagesSelection : ISelectItem
    {
        public string CountryCode { get; set; }
        public string RegionCode { get; set; }
        public string Name { get; set; }
        public string Text => Name;
        public object Value => $"{CountryCode}-{RegionCode}";
    }
}
