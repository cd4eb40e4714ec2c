/*
 * Two fixed option sources for editor dropdowns. One lists providers by country code, and the
 * other lists regions whose values combine country and region codes.
 */
using System.Collections.Generic;
using EPiServer.Shell.ObjectEditing;

namespace Garveno.Translate
{
    public class ProviderSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            // Builds a new two-item list on each call and ignores the metadata.
            return new List<ProviderSelection>
            {
                new ProviderSelection { ProviderCode = "US", Name = "United States"},
                new ProviderSelection {ProviderCode = "SE", Name = "Sweden"}
            };
        }
    }

    public class ProviderLanguageSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            // The resulting values are US-NY, US-CA, SE-AB and SE-O. Their country prefixes match
            // the provider codes above.
            return new List<ProviderLanguagesSelection>
            {
                new ProviderLanguagesSelection { CountryCode = "US", RegionCode = "NY", Name = "New York" },
                new ProviderLanguagesSelection { CountryCode = "US", RegionCode = "CA", Name = "California" },
                new ProviderLanguagesSelection { CountryCode = "SE", RegionCode = "AB", Name = "Stockholm" },
                new ProviderLanguagesSelection { CountryCode = "SE", RegionCode = "O", Name = "Västra Götaland" }
            };
        }
    }
}
