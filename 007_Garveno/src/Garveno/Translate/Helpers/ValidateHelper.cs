/*
 * Checks a translation project before it is acted on. Each check returns true when the project
 * fails it, and then sets the result model's error flag and an HTML-fragment message. A passing
 * check returns false and leaves the model unchanged. The status and language checks read the
 * project without testing it for null, so a null project has to be rejected first, as
 * ProjectNotExists does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using FenbeRio.EPiServer;
using FenbeRio.EPiServer.Workspace.Models;
using FenbeRio.Workspace.Helpers;

namespace Garveno.Translate.Helpers
{
    public static class ValidateHelper
    {
        public static bool ProjectNotExists(TranslationProject translationProject, ResultModel resultmodel)
        {
            if (translationProject != null)
                return false;

            resultmodel.Error = true;
            resultmodel.ErrorMessage = "<br/>This project does not exist.";
            return true;
        }

        /// <summary>
        /// Only Inactive and Failed projects pass this check. Cancelled gets its own message, and
        /// any other status is reported as already sent.
        /// </summary>
        public static bool ProjectHasSent(TranslationProject translationProject, ResultModel resultmodel)
        {
            if (translationProject.Status == Enums.WorkflowProgressStatus.Cancelled)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "<br/>This project has already been cancelled for translation.";
                return true;
            }

            if (translationProject.Status != Enums.WorkflowProgressStatus.Inactive && translationProject.Status != Enums.WorkflowProgressStatus.Failed)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "<br/>This project has already been sent for translation.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports target languages that are not enabled in the catalogs of the project's commerce
        /// content. Content ids are split on semicolons and target languages on commas. With no
        /// commerce ids, the check passes.
        /// </summary>
        public static bool CommerceNotSupportedLanguages(TranslationProject translationProject, IContentRepository repository, ResultModel resultmodel)
        {
            if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
            {
                var commerceIds = translationProject.CommerceContentIds.Split(';');
                var targetLanguages = translationProject.TargetLanguages.Split(new[] {","}, System.StringSplitOptions.None);
                var errorString = "";
                // Each id is parsed with Convert.ToInt32, so an empty or non-numeric piece, for
                // example from a trailing semicolon, throws instead of failing the check.
                var commerceReferences = commerceIds.Select(commerceId => new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId))).ToList();
                if (commerceReferences.Count > 0)
                {
                    var languagesDictionary = new Dictionary<string, List<string>>();
                    // Only the first catalog entry returned for each reference is used. A catalog
                    // key already collected is skipped, so each catalog is reported at most once.
                    foreach (var catalogLanguages in commerceReferences
                        .Select(commerceReference => new CommerceHelper().GetCatalogAvailableLanguages(repository, commerceReference))
                        .Select(language => language.FirstOrDefault())
                        .Where(catalogLanguages => !languagesDictionary.ContainsKey(catalogLanguages.Key)))
                    {
                        languagesDictionary.Add(catalogLanguages.Key, catalogLanguages.Value);
                    }

                    foreach (var catalogLanguagesItem in languagesDictionary)
                    {
                        var notSupportedLaguageString = "";
                        var notSupportedLaguageCount = 0;
                        foreach (var targetLanguage in targetLanguages)
                        {
                            // Languages are matched by exact string equality, so a language is
                            // treated as unsupported unless the catalog lists the identical code.
                            if (!catalogLanguagesItem.Value.Any(lang => lang == targetLanguage))
                            {
                                // The target code must be a culture name that CultureInfo
                                // recognizes, or the constructor throws.
                                var ci = new CultureInfo(targetLanguage);

                                if (!string.IsNullOrEmpty(notSupportedLaguageString))
                                    notSupportedLaguageString += ", ";

                                notSupportedLaguageString += "<b>" + ci.NativeName + "</b> (" + targetLanguage + ")";
                                notSupportedLaguageCount += 1;
                            }
                        }

                        // The message is chosen by count. Example: if de and fr are both missing
                        // from catalog X, the count is 2 and the plural sentence names both. A
                        // single missing language uses the singular sentence, and zero adds
                        // nothing.
                        if (notSupportedLaguageCount == 1)
                        {
                            // The leading break is added only before the first catalog's message.
                            if (string.IsNullOrEmpty(errorString))
                                errorString += "<br/>";

                            errorString += "The language " + notSupportedLaguageString + " is currently disabled for the commerce catalog: <u>" + catalogLanguagesItem.Key + " </u>.<br/>";
                        }


                        if (notSupportedLaguageCount >= 2)
                        {
                            if (string.IsNullOrEmpty(errorString))
                                errorString += "<br/>";

                            errorString += "The languages " + notSupportedLaguageString + " are currently disabled for the commerce catalog: <u>" + catalogLanguagesItem.Key + "</u>.<br/>";
                        }
                    }

                    if (!string.IsNullOrEmpty(errorString))
                    {
                        resultmodel.Error = true;
                        resultmodel.ErrorMessage = errorString;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A narrower check than ProjectHasSent, which fails only when the status is Cancelled.
        /// </summary>
        public static bool ProjectHasCancelled(TranslationProject translationProject, ResultModel resultmodel)
        {
            if (translationProject.Status == Enums.WorkflowProgressStatus.Cancelled)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "<br/>This project has cancelled.";
                return true;
            }

            return false;
        }
    }
}
