/*
 * Internal attribute naming the CSV column for a property or field; the name can differ from the
 * member name.
 */
using System;

namespace FenbeRio.EPiServer.Workspace.RestStores.Models
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class CsvColumnNameAttribute : Attribute
    {
        public CsvColumnNameAttribute(string csvColumnName)
        {
            CsvColumnName = csvColumnName;
        }
        public string CsvColumnName { get; }
    }
}
