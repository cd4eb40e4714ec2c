/*
 * Internal attribute giving a property or field an integer column position;
 * ProjectAssetErrorLogsModel numbers its columns 1 to 11.
 */
using System;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
    class ColumnOrderAttribute : Attribute
    {
        public ColumnOrderAttribute(int columnOrder)
        {
            ColumnOrder = columnOrder;
        }
        public int ColumnOrder { get; }
    }
}
