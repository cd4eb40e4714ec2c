using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Garveno.Translate
{
    static class EnumExtension
    {
        /// <summary>
        /// 
        /// If This enum has Description annotation is used., Or the variable name are defined.
        ///     Whether the Arrangement,
        ///     Whether Value Attribute Usage There
        ///     Whether Method Overloading etc., The analysis is complex to solve also have problems.  
        /// </summary>
        public static string GetEnumDescription(this Enum @enum)
        {
            if (@enum == null)
            {
                return null;
            }

            var enName = @enum.ToString();
            var description = (@enum.GetType().GetField(enName).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute)?.Description;

            if (string.IsNullOrWhiteSpace(description))
            {
                return enName;
            }

            return description;
        }
        /// <summary>
        /// Enum complicity as a string
        /// </summary>
        public static string ToEnumString<T>(T type)
        {
            //Requires type T is an enum
            Type t = typeof(T);
            string name = Enum.GetName(t, type);

            return ((EnumMemberAttribute[])t.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single().Value; ;
        }
        /// <summary>
        /// String version of the corresponding enum
        /// </summary>
        public static T ToEnum<T>(string str)
        {
            Type t = typeof(T);
            foreach (var name in Enum.GetNames(t))
            {
                if (((EnumMemberAttribute[])t.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single().Value == str)
                {
                    return (T)Enum.Parse(t, name);
                }
            }
            return default(T);
        }
    }
}
