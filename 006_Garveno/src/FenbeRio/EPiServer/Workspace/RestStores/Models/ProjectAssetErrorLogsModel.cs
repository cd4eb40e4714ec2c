/*
 * One error-log row. Eleven properties carry a CSV column name and a position from 1 to 11, and
 * Location, ProjectId and Created carry neither. Several column names differ from the property
 * names: AssetID becomes AssetId, Name becomes AssetName, Type becomes AssetType and CreateDate
 * becomes Created.
 */
using System;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    public class ProjectAssetErrorLogsModel
    {
        public string Location { get; set; }
        
        [CsvColumnName("AssetId")]
        [ColumnOrder(1)]
        public string AssetID { get; set; }
        
        [CsvColumnName("AssetName")]
        [ColumnOrder(2)]
        public string Name { get; set; }

        [CsvColumnName("AssetType")]
        [ColumnOrder(3)]
        public string Type { get; set; }
        
        [CsvColumnName("Status")]
        [ColumnOrder(4)]
        public string Status { get; set; }

        /// <summary>
        /// The "Created" column comes from this DateTime, not from the Created property of type
        /// TypeDateTime below.
        /// </summary>
        [CsvColumnName("Created")]
        [ColumnOrder(5)]
        public DateTime CreateDate { get; set; }

        [CsvColumnName("ProjectName")]
        [ColumnOrder(6)]
        public string ProjectName { get; set; }

        [CsvColumnName("ErrorDetails")]
        [ColumnOrder(7)]
        public string ErrorDetails { get; set; }
        
        [CsvColumnName("Link")]
        [ColumnOrder(8)]
        public string Link { get; set; }
        /// <summary>
        /// These two properties have no column attributes.
        /// </summary>
        public string ProjectId { get; set; }
        public TypeDateTime Created { get; set; }

        [CsvColumnName("ErrorType")]
        [ColumnOrder(9)]
        public string ErrorType { get; set; }

        [CsvColumnName("Language")]
        [ColumnOrder(10)]
        public string Language { get; set; }

        [CsvColumnName("Delivery")]
        [ColumnOrder(11)]
        public string Delivery { get; set; }
    }
}
