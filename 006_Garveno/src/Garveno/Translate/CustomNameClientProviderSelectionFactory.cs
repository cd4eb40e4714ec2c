/*
 * Builds the translation-provider dropdown for the first workspace under the root page. Providers
 * are fetched synchronously through ConnectorHelper. Each one becomes an item whose text is its
 * name shortened by GetMaskText to about 100 characters and whose value joins ID and name. An
 * empty list comes back when no providers are returned or the fetch throws.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Garveno.Translate
{
    public class CustomNameClientProviderSelectionFactory : ISelectionFactory
    {
        private static readonly Injected<ILogger<CustomNameClientProviderSelectionFactory>> _logger;

        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var items = new List<SelectItem>();
            // The workspace lookup sits outside the try block, so a failure reading the content
            // repository propagates instead of being logged.
            var workspace =
                ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage)
                    .FirstOrDefault();
            try

            {
                // Blocks on the asynchronous call so the synchronous selection interface can
                // return a finished list.
                var providers = ConnectorHelper.GetTranslationProviders(workspace).GetAwaiter().GetResult();

                if (providers != null && providers.Any())
                {
                    // Value example: provider 7 named Alpha gives "7 Alpha", the ID and name
                    // separated by one space.
                    items = providers.Select(x => new SelectItem
                    {
                        Text = GetMaskText(x.ProviderName,100),
                        Value = $"{x.ProviderId} {x.ProviderName}"
                    }).ToList();
                }

                return items;
            }
            catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "Error get providers");
                return items;
            }
        }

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

            // When the character right at the limit is a space, the name is cut at that space.
            if (name[position - 1] == ' ')
            {
                return $"{name.Substring(0, position - 1)}...";
            }

            // Searches from the limit for the next space so the cut falls after a whole word;
            // index position - 1 is known not to be a space here, so any match is at position or
            // later.
            var index = name.IndexOf(' ', position - 1);

            // A space more than ten characters past the limit is ignored: with position 100, a
            // space at index 104 gives the first 104 characters plus "...", while a space at 115,
            // or none, gives the first 100 plus "...".
            if (index < 0 || index > position + 10)
            {
                return $"{name.Substring(0, position)}...";
            }

            return $"{name.Substring(0, index)}...";
        }
    }
}
