/*
 * Shapes one row per language of a translation project: asset and language text, status, action
 * flags and allowed actions. A list wrapper returns those rows together with the parent project's
 * model.
 */
using System.Collections.Generic;
using Garveno.Translate;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class ProjectTranslationLanguageModel
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public string Assets { get; set; }
        public string SourceLanguages { get; set; }
        public string TargetLanguages { get; set; }
        public string Status { get; set; }
        public string Actions { get; set; }
        public bool DeliveryAvailable { get; set; }
        public bool CanImport { get; set; }
        public bool CanPublish { get; set; }
        public string ServiceErrorMessage { get; set; }
        public string AssetUrl { get; set; }
        /// <summary>
        /// Actions allowed for this language row, independent of the CanImport and CanPublish
        /// flags.
        /// </summary>
        public List<TranslationActionEnum> AllowActions { get; set; }
        public bool IsError { get; set; }
    }

    public class ProjectTranslationLanguageListModel
    {
        public IList<ProjectTranslationLanguageModel> data { get; set; }
        public TranslationProjectModel parent { get; set; }
    }
}
