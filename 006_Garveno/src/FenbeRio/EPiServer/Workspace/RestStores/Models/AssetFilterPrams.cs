/*
 * Asset list filter with every criterion optional; dates are kept as strings, not parsed values.
 */
using System;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class AssetFilterPrams
    {
        public string AssetName { get; set; }
        public string Type { get; set; }
        public string ProjectName { get; set; }
        public string Status { get; set; }
        public string FromCreatedDate { get; set; }
        public string ToCreatedDate { get; set; }
        /// <summary>
        /// Nullable, so leaving it unset is different from an explicit false.
        /// </summary>
        public bool? HasError { get; set; }
        public bool? IsArchived { get; set; }
        public string ErrorType { get; set; }
        public string Language { get; set; }
        public string Delivery { get; set; }
    }
}
