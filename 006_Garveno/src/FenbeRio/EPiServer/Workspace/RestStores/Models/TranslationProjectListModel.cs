/*
 * One page of project rows with lowercase draw, recordsTotal and recordsFiltered counters.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class TranslationProjectListModel
    {
        public IList<TranslationProjectModel> data { get; set; }
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
    }
}
