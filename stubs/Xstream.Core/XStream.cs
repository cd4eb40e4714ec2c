/*
 * Stand-in for the Xstream.Core library, which no registry serves: only the two members the
 * account classes call. ToXml writes an object as an element named by its full type name, with one
 * child element per instance field that holds a value; FromXml reads that form back into a new
 * object of the named type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xstream.Core
{
    public class XStream
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public string ToXml(object value)
        {
            var root = new XElement(value.GetType().FullName);
            for (var type = value.GetType(); type != null && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(Fields))
                {
                    var fieldValue = field.GetValue(value);
                    if (fieldValue != null && root.Element(field.Name) == null && (field.FieldType.IsPrimitive || field.FieldType.IsEnum || fieldValue is string))
                        root.Add(new XElement(field.Name, Convert.ToString(fieldValue, System.Globalization.CultureInfo.InvariantCulture)));
                }
            return root.ToString();
        }

        public object FromXml(string xml)
        {
            var root = XElement.Parse(xml);
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(root.Name.LocalName)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("Unknown type " + root.Name.LocalName);
            var value = Activator.CreateInstance(type, true);
            foreach (var element in root.Elements())
            {
                FieldInfo field = null;
                for (var t = type; field == null && t != null; t = t.BaseType)
                    field = t.GetField(element.Name.LocalName, Fields);
                if (field == null) continue;
                field.SetValue(value, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, element.Value)
                    : Convert.ChangeType(element.Value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return value;
        }
    }
}
