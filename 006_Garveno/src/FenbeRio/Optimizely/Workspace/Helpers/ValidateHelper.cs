/*
 * Checks a translation project before an action and reports failure through a shared ResultModel.
 * Each check returns true when the project fails and sets Error plus an HTML ErrorMessage that
 * opens with a line break, so callers can chain checks and stop at the first true. The commerce
 * check resolves each listed commerce item to its catalog and reports, per catalog, which target
 * languages that catalog does not have.
 */
using EPiServer;
using EPiServer.Core;
using Garveno.Translate;
using FenbeRio.Workspace.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class ValidateHelper
    {
        /// <summary>
        /// This check accepts a null project, while the others read the project's fields directly,
        /// so run it first.
        /// </summary>
        public static bool ProjectNotExists(TranslationProject translationProject, ResultModel resultmodel)
        {
            if (translationProject != null)
                return false;

            resultmodel.Error = true;
            resultmodel.ErrorMessage = $"<br/>This project does not exist.";
            return true;
        }

        public static bool ProjectHasSent(TranslationProject translationProject, ResultModel resultmodel)
        {
            // Cancelled is tested first so that it gets its own message instead of the generic
            // sent one.
            if (translationProject.Status == LionJobStatus.Cancelled)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = $"<br/>This project has already been cancelled for translation.";
                return true;
            }
            // Only Draft or Created counts as not yet sent, and any other status fails with the
            // sent message.
            if (translationProject.Status != LionJobStatus.Draft && translationProject.Status != LionJobStatus.Created)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = $"<br/>This project has already been sent for translation.";
                return true;
            }
            return false;
        }

        public static bool CommerceNotSupportedLanguages(TranslationProject translationProject, IContentRepository repository, ResultModel resultmodel)
        {
            if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
            {
                // Commerce ids are separated by semicolons and must parse as integers, or
                // Convert.ToInt32 throws. Target languages are comma-separated culture names.
                var commerceIds = translationProject.CommerceContentIds.Split(';');
                var allTargetLanguages = translationProject.TargetLanguages.Split(',');
                string messageError = "";
                var commerceReferences = commerceIds.Select(commerceId => { return (new CommerceHelper()).GetContentReference(Convert.ToInt32(commerceId)); }).ToList();
                if (commerceReferences.Count > 0)
                {
                    Dictionary<string, List<string>> languagesDictionary = new Dictionary<string, List<string>>();
                    // This query is lazy: each catalog lookup runs during the loop below, and only
                    // the first catalog-to-languages entry per reference is used.
                    var catalogCollects = commerceReferences.Select(commerceReference => {
                        var commerceHelper = new CommerceHelper();
                        return commerceHelper
                            .GetCatalogAvailableLanguages(repository, commerceReference)
                            .FirstOrDefault();
                        }
                    );
                    // Products from the same catalog collapse into one entry, so each catalog is
                    // reported once. Because the query is lazy, ContainsKey sees entries added in
                    // earlier iterations.
                    foreach (var catalogLanguages in catalogCollects.Where(catalogLanguages => !languagesDictionary.ContainsKey(catalogLanguages.Key)))
                    {
                        languagesDictionary.Add(catalogLanguages.Key, catalogLanguages.Value);
                    }

                    foreach (var catalogLanguages in languagesDictionary)
                    {
                        var messageLang = "";
                        var count = 0;

                        foreach (var targetLanguage in allTargetLanguages)
                        {
                            // Codes match by exact, case-sensitive string equality, so "en-us"
                            // does not match "en-US".
                            if (!catalogLanguages.Value.Any(lang => lang == targetLanguage))
                            {
                                // Gives the native language name for the message. The constructor
                                // throws CultureNotFoundException for an unknown culture name.
                                var cultureInfo = new System.Globalization.CultureInfo(targetLanguage);
                                if (!string.IsNullOrEmpty(messageLang))
                                {
                                    messageLang += ", ";
                                }
                                messageLang += $"<b>{cultureInfo.NativeName}</b> ({targetLanguage})";
                                count++;
                            }
                        }

                        // Example: targets "de,fr" against a catalog with only "de" give count 1
                        // and the singular sentence, and missing both gives the plural sentence
                        // naming both.
                        if (count == 1)
                        {
                            // The leading break is added only before the first catalog message,
                            // matching the format of the other checks.
                            if (string.IsNullOrEmpty(messageError))
                            {
                                messageError += "<br/>";
                            }
                            messageError += $"The language {messageLang} is currently disabled for the commerce catalog: <u>{catalogLanguages.Key} </u>.<br/>";
                        }

                        if (count >= 2)
                        {
                            if (string.IsNullOrEmpty(messageError))
                            {
                                messageError += "<br/>";
                            }
                            messageError += $"The languages {messageLang} are currently disabled for the commerce catalog: <u>{catalogLanguages.Key}</u>.<br/>";
                        }

                    }
                    // An empty message means every catalog has every target language, so the
                    // project passes.
                    if (!string.IsNullOrEmpty(messageError))
                    {
                        resultmodel.Error = true;
                        resultmodel.ErrorMessage = messageError;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same Cancelled test as ProjectHasSent with its own message, for callers that
        /// only need to reject cancelled projects.
        /// </summary>
        public static bool ProjectHasCancelled(TranslationProject translationProject, ResultModel resultmodel)
        {
            if (translationProject.Status == LionJobStatus.Cancelled)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = $"<br/>This project has cancelled.";
                return true;
            }
            return false;
        }
    }
}
