/*
 * Extends ProjectModel with read-back data: item entries, language, percent done, status, an
 * updated flag and a list of HandleResult outcomes.
 */
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ReadProjectModel : ProjectModel
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without null checks.
        /// </summary>
        public ReadProjectModel()
        {
            HandleResults = new List<HandleResult>();
            Pages = new List<ReadProjectPropertyModel>();
        }

        public List<ReadProjectPropertyModel> Pages { get; set; }
        public string Language { get; set; }
        public int PercentDone { get; set; }
        public string Status { get; set; }
        public bool Updated { get; set; }
        public List<HandleResult> HandleResults { get; set; }
    }
}
