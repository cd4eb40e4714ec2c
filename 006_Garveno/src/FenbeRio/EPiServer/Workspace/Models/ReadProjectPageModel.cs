/*
 * Groups property models under one EPiServer page ID string.
 */
using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ReadProjectPageModel
    {
        public ReadProjectPageModel()
        {
            // Starts empty, so callers can add properties without a null check.
            Properties = new List<ReadProjectPropertyModel>();
        }

        public string EPiServerPageID { get; set; }
        public List<ReadProjectPropertyModel> Properties { get; set; }
    }
}
