/*
 * Builds CSV header and data lines by reflection. Only properties marked with the column-name
 * attribute are used, ordered by their column-order attribute and then by name. Header and rows
 * line up only when both are given the same property set. Each field is quoted only when it
 * contains a comma, quote or line break, with inner quotes doubled, and an empty field becomes a
 * quoted empty pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FenbeRio.EPiServer.Workspace.RestStores.Models;

namespace Garveno.Translate.Helpers
{
    public static class CsvHelpers
    {
        private const string CsvSeparator = ",";

        /// <summary>
        /// Filters and orders members exactly as GetCsvHeader does, so each value lands under its
        /// own column. A null value formats as an empty string and is written as "".
        /// </summary>
        public static string ToCsvString<T>(T obj, IOrderedEnumerable<PropertyInfo> props) =>
            QuoteRecord(FormatObject(props
                .Where(prop => prop.IsDefined(typeof(CsvColumnNameAttribute)))
                .Select(prop => new { prop, orderAttr = (ColumnOrderAttribute)Attribute.GetCustomAttribute(prop, typeof(ColumnOrderAttribute)) })
                .OrderBy(a => a.orderAttr?.ColumnOrder ?? int.MaxValue)
                .ThenBy(a => a.prop.Name)
                .Select(a => a.prop),
                obj
            ));

        public static string GetCsvHeader(IOrderedEnumerable<PropertyInfo> props)
        {
            // Members without an order attribute sort after all ordered ones because they use
            // int.MaxValue. Equal orders fall back to the property name. Example: B(order 1),
            // A(order 1) and C(no order) give A, B, C.
            var members = props
                .Where(prop => prop.IsDefined(typeof(CsvColumnNameAttribute)))
                .Select(prop => new { prop, orderAttr = (ColumnOrderAttribute)Attribute.GetCustomAttribute(prop, typeof(ColumnOrderAttribute)) })
                .OrderBy(a => a.orderAttr?.ColumnOrder ?? int.MaxValue)
                .ThenBy(a => a.prop.Name)
                .Select(a => a.prop);
            var values = new List<string>();
            // The header text comes from the attribute's column name, not the property name, with
            // one entry for each such attribute found.
            foreach (var field in members)
                foreach (var att in field.GetCustomAttributes(false))
                    if (att is CsvColumnNameAttribute csvColumnNameAttribute)
                        values.Add(csvColumnNameAttribute.CsvColumnName);

            return QuoteRecord(values);
        }

        private static string QuoteRecord(IEnumerable<string> record) => string.Join(CsvSeparator, record.Select(QuoteField).ToArray());
        private static string QuoteField(string field)
        {
            if (string.IsNullOrEmpty(field)) return "\"\"";
            // Example: a"b becomes "a""b", and x,y becomes "x,y". A plain value is written
            // unquoted.
            if (field.Contains(",") || field.Contains("\"") || field.Contains("\r") || field.Contains("\n"))
                return $"\"{field.Replace("\"", "\"\"")}\"";
            return field;
        }

        private static IEnumerable<string> FormatObject<T>(IEnumerable<MemberInfo> fields, T record)
        {
            foreach (var fieldOrProp in fields)
                switch (fieldOrProp)
                {
                    case FieldInfo field:
                        yield return Convert.ToString(field.GetValue(record));
                        continue;
                    case PropertyInfo prop:
                        yield return Convert.ToString(prop.GetValue(record, null));
                        continue;
                    default:
                        throw new Exception("Unhandled case.");
                }
        }
    }
}
