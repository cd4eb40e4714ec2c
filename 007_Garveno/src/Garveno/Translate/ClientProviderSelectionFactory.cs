/*
 * Builds the editor list of translation providers. It takes the first Workspace under the root
 * page, fetches that workspace's providers through the connector helper while blocking on the
 * async call, and maps each provider to a select item. The item's text is shortened by
 * GetMaskText, while its title keeps the full name. Fetch or mapping failures are logged and give
 * an empty list.
 */
namespace Garveno.Translate
{
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.ServiceLocation;
    using EPiServer.Shell.ObjectEditing;
    using SyneRex.ContentApi.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GarnoNex;
    using Garveno.Translate.Helpers;

    public class ClientProviderSelectionFactory : ISelectionFactory
    {
        private const string FormatDate = "dd/MM/yyyy HH:mm";

        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var logger = LogHelper.GetLogger();
            List<SelectItemExtend> selectItems = new List<SelectItemExtend>();

            // FirstOrDefault gives null when the root has no Workspace child, and this lookup sits
            // outside the try.
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>()
                .GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            try
            {
                var items = ConnectorHelper.GetTranslationProviders(workspace).GetAwaiter().GetResult();
                if(items != null && items.Any())
                {
                    selectItems = items.Select(x => new SelectItemExtend
                    {
                        Text = GetMaskText(x.ProviderName, 100),
                        Value = x.ProviderId,
                        Title = x.ProviderName
                    }).ToList();
                }
                return selectItems;
            }
            catch (Exception ex)
            {
                logger.LogError($"{DateTime.UtcNow.ToString(FormatDate)}:Error get providers", ex);
                return selectItems;
            }
        }

        /// <summary>
        /// Get mask text for provider name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private string GetMaskText(string name, int position)
        {
            // With position 100, names up to 100 characters stay whole, and a space at index 99
            // keeps 99 characters. Otherwise the cut goes at the first space from index 99 through
            // 110, or else at exactly 100 characters, and "..." is appended.
            if(string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            if (name.Length <= position)
            {
                return name;
            }

            if(name[position-1] == ' ')
            {
                return name.Substring(0, position - 1) + "...";
            }

            var indexWhiteSpace = name.IndexOf(' ', position-1);

            if(indexWhiteSpace < 0 || indexWhiteSpace > position + 10)
            {
                return name.Substring(0, position) + "...";
            }

            return name.Substring(0, indexWhiteSpace) + "...";
        }
    }
}
