/*
 * Supplies the options for an editor dropdown of translation providers. GetSelections takes the
 * first Workspace child of the root page, asks ConnectorHelper for that workspace's providers and
 * blocks until they arrive. Each provider becomes an item whose value is its id, whose title is
 * the full name and whose text is the name shortened by GetMaskText. If the provider call or the
 * mapping throws, the error is logged with a UTC timestamp and the list goes back empty. The
 * workspace lookup sits outside the try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using ExtendedMetadata = EPiServer.Shell.ObjectEditing.ExtendedMetadata;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
    public class ClientProviderSelectionFactory : ISelectionFactory
    {
        private const string FormatDate = "dd/MM/yyyy HH:mm";

        private static readonly Injected<ILogger<ClientProviderSelectionFactory>> _logger;

        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            // Starts empty so that both the no-providers path and the catch path return a list
            // rather than null.
            var lstItem = new List<SelectItemExtend>();

            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>()
                .GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            try
            {
                var listData = ConnectorHelper.GetTranslationProviders(workspace).GetAwaiter().GetResult();

                // A null or empty result from the helper leaves the list empty.
                if (listData != null && listData.Any())
                {
                    lstItem = listData.Select(x => new SelectItemExtend
                    {
                        Text = GetMaskText(x.ProviderName, 100),
                        Value = x.ProviderId,
                        Title = x.ProviderName
                    }).ToList();
                }

                return lstItem;
            }
            catch (Exception ex)
            {
                // The message is prefixed with the current UTC time in day/month/year hour:minute
                // form.
                _logger.Service.LogError(ex, (DateTime.UtcNow).ToString(FormatDate) + ":Error get providers");
                return lstItem;
            }
        }

        /// <summary>
        /// Shortens name to about position characters and adds "..." after a cut, preferring a word
        /// boundary up to 10 characters past the limit. With position 100 and a 120-character name
        /// whose next space is at index 104, the result is 104 characters plus "...". If the next
        /// space is at index 115, or there is none, the cut falls at exactly 100.
        /// </summary>
        private string GetMaskText(string name, int position)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;

            // Names that already fit are returned unchanged, with no ellipsis.
            if (name.Length <= position) return name;

            // If the character at the cut point is already a space, the name is cut there.
            if (name[position - 1] == ' ') return name.Substring(0, position - 1) + "...";

            // The search starts at the cut point. That character is known not to be a space here,
            // so this finds the first space after it.
            var indexSpace = name.IndexOf(' ', position - 1);

            if (indexSpace < 0 || indexSpace > position + 10) return name.Substring(0, position) + "...";

            return name.Substring(0, indexSpace) + "...";
        }
    }
}
