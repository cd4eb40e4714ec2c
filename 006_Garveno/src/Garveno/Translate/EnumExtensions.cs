/*
 * Reflection helpers for enums: one reads display text from a Description attribute, and two
 * convert between enum values and EnumMember strings. A nested enum lists upload storage options,
 * each labelled with a Description.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Garveno.Translate
{
    internal static class EnumExtension
    {
        public static string GetEnumDescription(this Enum @enum)
        {
            if (@enum == null)
                return null;

            string description = @enum.ToString();

            // Falls back to the member name when there is no Description or it is blank; for
            // example, Setting.FmsUpload yields "FMS Upload".
            if (@enum.GetType().GetField(description).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() is DescriptionAttribute attr
                && !string.IsNullOrWhiteSpace(attr.Description))
            {
                description = attr.Description;
            }

            return description;
        }

        public static string ToEnumString<T>(T type)
        {
            Type enumType = typeof(T);
            var name = Enum.GetName(enumType, type);
            // Single requires the member to carry exactly one EnumMember attribute and throws
            // otherwise.
            EnumMemberAttribute enumMemberAttribute = ((EnumMemberAttribute[])enumType.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single();
            return enumMemberAttribute.Value;
        }

        public static T ToEnum<T>(this string str)
        {
            Type enumType = typeof(T);
            foreach (var name in Enum.GetNames(enumType))
            {
                // Every member checked before a match must carry exactly one EnumMember attribute,
                // or Single throws.
                EnumMemberAttribute enumMemberAttribute = ((EnumMemberAttribute[])enumType.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single();
                if (enumMemberAttribute.Value == str)
                    return (T)Enum.Parse(enumType, name);
            }

            // With no match, it returns default(T), which for an enum is the value zero.
            return default(T);
        }
    }

    //We can use this enum to configure in which storage to update the files/documents
    public class StorageUploadSetting
    {
        public enum Setting
        {
            [Description("TUS client upload")] TusClient,
            [Description("FMS Upload")] FmsUpload,
            [Description("Brivarix network share")] NetworkDriver
        }
    }
}
