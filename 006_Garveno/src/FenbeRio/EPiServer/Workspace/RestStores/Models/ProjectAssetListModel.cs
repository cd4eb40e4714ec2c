/*
 * One page of asset rows with lowercase draw, recordsTotal and recordsFiltered counters.
 */
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class ProjectAssetListModel
    {
        public List<ProjectAssetModel> data { get; set; }
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }

    }
}
