/*
 * Runs a commerce content search through the commerce helper and logs any exception, so a failed
 * search reaches callers as an empty list instead of an exception.
 */
using EPiServer.Core;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class SearchHelper
    {
        private static readonly ILogger _logger = MicrosoftLogger.GetMicrosoftLogger();

        public static IList<ContentData> DoCommerceSearch(string searchString, LanguageSelector languageSelector)
        {
            try
            {
                var commerceHelper = new CommerceHelper();
                return commerceHelper.DoSearch(searchString, languageSelector);
            } catch (Exception ex)
            {
                MicrosoftLogger.LogErrorLion(_logger, ex, "Failed to perform search.");
            }
            // Reached only when the search threw; a new empty list is returned each time.
            return new List<ContentData>();
        }
    }
}
