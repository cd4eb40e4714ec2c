/*
 * Turns objects into CSV lines by reflection. Only properties marked with CsvColumnNameAttribute
 * become columns. They are ordered by ColumnOrderAttribute value and then by property name, and
 * properties without an order go last at int.MaxValue. GetCsvHeader writes the attribute column
 * names, ToCsvString writes one object's values, and both use the same filter and order so that
 * header and row columns line up. Every field passes through QuoteField before being joined with
 * commas.
 */
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class CsvHelpers
    {
        const string CsvSeparator = ",";

        public static string ToCsvString<T>(T obj, IOrderedEnumerable<PropertyInfo> props)
        {
            // Convert.ToString turns a null value into an empty string, which QuoteField then
            // writes as two quote characters.
            return QuoteRecord(FormatObject(props
                    .Where(prop => Attribute.IsDefined(prop, typeof(CsvColumnNameAttribute)))
                    .Select(prop => new { prop, orderAttr = (ColumnOrderAttribute)Attribute.GetCustomAttribute(prop, typeof(ColumnOrderAttribute)) })
                    .OrderBy(a => a.orderAttr?.ColumnOrder ?? int.MaxValue).ThenBy(a => a.prop.Name)
                    .Select(a => a.prop), obj));
        }

        public static string GetCsvHeader(IOrderedEnumerable<PropertyInfo> props)
        {
            // Uses the same filter and order as ToCsvString. If the two drift apart, values land
            // under the wrong header.
            var fields =  props
                .Where(prop => Attribute.IsDefined(prop, typeof(CsvColumnNameAttribute)))
                .Select(prop => new { prop, orderAttr = (ColumnOrderAttribute)Attribute.GetCustomAttribute(prop, typeof(ColumnOrderAttribute)) })
                .OrderBy(a => a.orderAttr?.ColumnOrder ?? int.MaxValue).ThenBy(a => a.prop.Name)
                .Select(a => a.prop);
            var csvColumnName = new List<string>();
            foreach (PropertyInfo prop in fields)
            {
                foreach (var attr in prop.GetCustomAttributes(false))
                {
                    if (attr is CsvColumnNameAttribute csvName)
                    {
                        csvColumnName.Add(csvName.CsvColumnName);
                    }
                }
            }
            return QuoteRecord(csvColumnName);
        }

        static string QuoteRecord(IEnumerable<string> record)
            => string.Join(CsvSeparator, record.Select(QuoteField).ToArray());

        /// <summary>
        /// A field is quoted only if it holds a comma, quote, CR or LF, and inner quotes are
        /// doubled: a"b becomes "a""b". Null or empty becomes "".
        /// </summary>
        static string QuoteField(string field)
            => string.IsNullOrEmpty(field) ? "\"\""
            : field.Contains(CsvSeparator) || field.Contains("\"")
            || field.Contains("\r") || field.Contains("\n")
                ? $"\"{field.Replace("\"", "\"\"")}\"" : field;

        /// <summary>
        /// Yields values lazily in the given member order, and any member that is neither a field
        /// nor a property throws.
        /// </summary>
        static IEnumerable<string> FormatObject<T>(IEnumerable<MemberInfo> fields, T record)
        {
            foreach (MemberInfo field in fields)
            {
                if (field is FieldInfo fieldInfo) yield return Convert.ToString(fieldInfo.GetValue(record));
                else if (field is PropertyInfo propertyInfo)
                    yield return Convert.ToString(propertyInfo.GetValue(record, null));
                else throw new Exception("Unhandled case.");
            }
        }
    }
}
