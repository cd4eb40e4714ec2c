/*
 * One page of error-log rows, with lowercase draw, start, length, recordsTotal and recordsFiltered
 * counters alongside the data list.
 */
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class ProjectAssetErrorLogsListModel
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public int recordsTotal { get; set; }
        public List<ProjectAssetErrorLogsModel> data { get; set; }
        public int recordsFiltered { get; set; }
    }
}
