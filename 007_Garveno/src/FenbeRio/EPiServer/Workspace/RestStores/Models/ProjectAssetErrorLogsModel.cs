using System;
using System.Collections.Generic;


namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    [AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
    class ColumnOrderAttribute : Attribute
    {
        public ColumnOrderAttribute(int columnOrder)
        {
            ColumnOrder = columnOrder;
        }

        public int ColumnOrder { get; }
    }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    class CsvColumnNameAttribute: Attribute
    {
        public CsvColumnNameAttribute(string csvColumnName)
        {
            CsvColumnName = csvColumnName;
        }

        public string CsvColumnName { get; }
    }
    /// <summary>
    /// The project asset error logs model class.
    /// </summary>
    public class ProjectAssetErrorLogsModel
    {
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the asset identifier.
        /// </summary>
        /// <value>
        /// The asset identifier.
        /// </value>
        [CsvColumnName("AssetId")]
        [ColumnOrder(1)]
        public string AssetID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [CsvColumnName("AssetName")]
        [ColumnOrder(2)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [CsvColumnName("AssetType")]
        [ColumnOrder(3)]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [CsvColumnName("Status")]
        [ColumnOrder(4)]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        [CsvColumnName("Created")]
        [ColumnOrder(5)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>
        /// The name of the project.
        /// </value>
        [CsvColumnName("ProjectName")]
        [ColumnOrder(6)]
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the error details.
        /// </summary>
        /// <value>
        /// The error details.
        /// </value>
        [CsvColumnName("ErrorDetails")]
        [ColumnOrder(7)]
        public string ErrorDetails { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>
        /// The link.
        /// </value>
        [CsvColumnName("Link")]
        [ColumnOrder(8)]
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the project identifier.
        /// </summary>
        /// <value>
        /// The project identifier.
        /// </value>
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public TypeDateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the type of the error.
        /// </summary>
        /// <value>
        /// The type of the error.
        /// </value>
        [CsvColumnName("ErrorType")]
        [ColumnOrder(9)]
        public string ErrorType { get; set; }
        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        [CsvColumnName("Language")]
        [ColumnOrder(10)]
        public string Language { get; set; }
        /// <summary>
        /// Gets or sets the delivery.
        /// </summary>
        /// <value>
        /// The delivery.
        /// </value>
        [CsvColumnName("Delivery")]
        [ColumnOrder(11)]
        public string Delivery { get; set; }
    }

    /// <summary>
    /// The Project Asset Error Logs List Model class.
    /// </summary>
    public class ProjectAssetErrorLogsListModel
    {
        /// <summary>
        /// Gets or sets the draw.
        /// </summary>
        /// <value>
        /// The draw.
        /// </value>
        public int draw { get; set; }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        public int start { get; set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public int length { get; set; }

        /// <summary>
        /// Gets or sets the records total.
        /// </summary>
        /// <value>
        /// The records total.
        /// </value>
        public int recordsTotal { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public List<ProjectAssetErrorLogsModel> data { get; set; }

        /// <summary>
        /// Gets or sets the records filtered.
        /// </summary>
        /// <value>
        /// The records filtered.
        /// </value>
        public int recordsFiltered { get; set; }
    }
}
