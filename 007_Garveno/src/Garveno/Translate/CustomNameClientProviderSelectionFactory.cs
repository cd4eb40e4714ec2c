/*
 * Builds the editor dropdown of translation providers for the first Workspace under the root page.
 * Each entry shows the provider name, shortened by GetMaskText to about 100 characters. Its value
 * is "ProviderId ProviderName", so the stored choice keeps both parts joined by a single space. An
 * exception during the provider lookup is logged and yields an empty list.
 */
using EPiServer;
using EPiServer.Shell.ObjectEditing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Garveno.Translate
{
    using SyneRex.ContentApi.Models;

    public class CustomNameClientProviderSelectionFactory : ISelectionFactory
    {
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var items = new List<SelectItem>();
            var repository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentRepository>();
            var workSpace = repository.GetChildren< Workspace>(ContentReference.RootPage).FirstOrDefault();
            try
            {
                // GetSelections is synchronous, so the async provider lookup is blocked on here.
                var providers = Helpers.ConnectorHelper.GetTranslationProviders(workSpace).GetAwaiter().GetResult();
                if (providers != null && providers.Any())
                    return
                        providers.Select(
                            x => new SelectItem { Text = GetMaskText(x.ProviderName, 100), Value = $"{x.ProviderId} {x.ProviderName}" }).ToList();
                   
                return items;
            }
            catch (Exception e)
            {
                var logger = new Log4NetLogger("garveno");
                logger.LogErrorLion("Error get providers", e);
                return items;
            }
        }

        /// <summary>
        /// Cuts at a word boundary near position. With position 100, a space at index 99 keeps 99
        /// characters. Otherwise a later space at index 110 or below is the cut point. If there is
        /// no such space, exactly 100 characters are kept. "..." is appended whenever the name is
        /// cut.
        /// </summary>
        private static string GetMaskText(string name, int position)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            if (name.Length <= position)
            {
                return name;
            }

            if (name[position - 1] == ' ')
            {
                return name.Substring(0, position - 1) + "...";
            }

            var positionSpace = name.IndexOf(' ', position - 1);
            if (positionSpace < 0 || positionSpace > position + 10)
            {
                return name.Substring(0, position) + "...";
            }

            return name.Substring(0, positionSpace) + "...";
        }
    }
}
