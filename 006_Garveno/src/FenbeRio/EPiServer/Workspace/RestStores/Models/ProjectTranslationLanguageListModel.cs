/*
 * Per-language rows of one project, with parent holding the project-level TranslationProjectModel.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class ProjectTranslationLanguageListModel
    {
        public IList<ProjectTranslationLanguageModel> data { get; set; }
        public TranslationProjectModel parent { get; set; }

    }
}
