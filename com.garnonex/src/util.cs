/*
 * Ids for projects and events, and the XML form events and accounts travel in: one element per
 * field, named as the field, inside an element named by the type's full name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace com.garnonex.util
{
    public static class IdGenerator
    {
        public static string createId()
        {
            // The N format gives the Guid's 32 hexadecimal digits without hyphens or braces, and
            // upper-casing makes every id 32 characters of 0-9 and A-F.
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public static class XmlFields
    {
        /// <summary>
        /// DeclaredOnly matters because fieldsOf visits each type in the hierarchy itself. Without
        /// it, inherited public or protected fields would be listed once per level.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<FieldInfo> fieldsOf(Type type)
        {
            // Lists the most derived type's fields first, then each base type's, and stops before
            // object.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var field in t.GetFields(Fields))
                    yield return field;
        }

        static bool isValue(Type type)
        {
            // These kinds are written as text in one element. Everything else is a collection or a
            // nested object.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime);
        }

        public static XElement write(object value)
        {
            // The full type name becomes an XML name, so it must be a valid one. A nested type's
            // name, containing +, is not.
            var root = new XElement(value.GetType().FullName);
            foreach (var field in fieldsOf(value.GetType()))
            {
                var fieldValue = field.GetValue(value);
                // A skipped null leaves the field at its default when read back.
                if (fieldValue == null) continue;
                // The order of these checks decides the form. DateTime uses round-trip text and
                // other value kinds use invariant text. string is caught as a value before the
                // IEnumerable case. A collection gives one child per item, a value element for
                // value items or a nested element for others, and any other object is nested
                // whole.
                if (fieldValue is DateTime date)
                    root.Add(new XElement(field.Name, date.ToString("o", CultureInfo.InvariantCulture)));
                else if (isValue(field.FieldType))
                    root.Add(new XElement(field.Name, Convert.ToString(fieldValue, CultureInfo.InvariantCulture)));
                else if (fieldValue is IEnumerable items)
                    root.Add(new XElement(field.Name, items.Cast<object>().Select(item => isValue(item.GetType()) ? new XElement("value", item) : write(item))));
                else
                    root.Add(new XElement(field.Name, write(fieldValue)));
            }
            return root;
        }

        public static object read(XElement root)
        {
            // The first loaded assembly that knows the full name wins. A type from an assembly not
            // yet loaded is not found and gives TypeLoadException.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(root.Name.LocalName)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("Unknown type " + root.Name.LocalName);
            // Passing true lets a non-public parameterless constructor be used. A type with none
            // fails here.
            return read(root, Activator.CreateInstance(type, true));
        }

        public static T read<T>(XElement root, T value)
        {
            var fields = fieldsOf(value.GetType()).ToList();
            foreach (var element in root.Elements())
            {
                // Fields are matched by name, most derived first, so a subclass field named like a
                // base field takes the element. Unknown elements are ignored.
                var field = fields.FirstOrDefault(f => f.Name == element.Name.LocalName);
                if (field != null) field.SetValue(value, readValue(field.FieldType, element));
            }
            return value;
        }

        static object readValue(Type type, XElement element)
        {
            // RoundtripKind keeps the Kind written by the o format, for example Utc for a value
            // ending in Z.
            if (type == typeof(DateTime)) return DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // Parses by member name, case-sensitively, for example Healthy.
            if (type.IsEnum) return Enum.Parse(type, element.Value);
            if (isValue(type)) return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                // Reads each child as an array element, then copies them into a new array of the
                // exact element type.
                var items = element.Elements().Select(e => readValue(type.GetElementType(), e)).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                // The field's declared type must be a creatable list type with a generic argument,
                // such as List<IMetadataGroup>. Value items are parsed, others rebuilt from their
                // type-named element.
                var list = (IList)Activator.CreateInstance(type);
                var itemType = type.GetGenericArguments()[0];
                foreach (var e in element.Elements()) list.Add(isValue(itemType) ? readValue(itemType, e) : read(e));
                return list;
            }
            // An object field holds exactly one child, the element named by the object's type, as
            // write nests it.
            return read(element.Elements().First());
        }
    }
}
