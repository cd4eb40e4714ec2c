/*
 * Makes Json.NET write every public property through a custom value provider, so string properties
 * come out as empty text instead of null and pass through Helper.ToLowerFirstChar on the way out.
 * The resolver creates one provider per property. The provider reads each value by reflection at
 * write time and writes values back unchanged when reading.
 */
namespace Garveno.Translate
{
    using FenbeRio.Optimizely.ContentApi.Helper;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Null to empty string resolver
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.Serialization.DefaultContractResolver" />
    public class NullToEmptyStringResolver : DefaultContractResolver
    {
        /// <summary>
        /// Creates the properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="memberSerialization">The member serialization.</param>
        /// <returns></returns>
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            // Uses type.GetProperties() instead of the base member list, so only public properties
            // are included and fields are left out. memberSerialization is only passed on to
            // base.CreateProperty for each property.
            return type.GetProperties().Select(p =>
            {
                var jProperty = base.CreateProperty(p, memberSerialization);
                jProperty.ValueProvider = new NullToEmptyStringValueProvider(p);
                return jProperty;
            }).ToList();
        }
    }

    /// <summary>
    /// Null to empty string value provider
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.Serialization.IValueProvider" />
    public class NullToEmptyStringValueProvider : IValueProvider
    {
        PropertyInfo _MemberInfo;
        public NullToEmptyStringValueProvider(PropertyInfo memberInfo)
        {
            _MemberInfo = memberInfo;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns></returns>
        public object GetValue(object target)
        {
            object result = _MemberInfo.GetValue(target);
            // Null becomes "" only when the declared type is exactly string; a null value of any
            // other property type stays null.
            if (_MemberInfo.PropertyType == typeof(string) && result == null)
            {
                result = "";
            }

            if (_MemberInfo.PropertyType == typeof(string))
            {
                // Because a null string was replaced with "" just above, result.ToString() cannot
                // meet a null here.
                result = Helper.ToLowerFirstChar(result.ToString());
            }

            return result;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The value.</param>
        public void SetValue(object target, object value)
        {
            // Values are stored as given, so reading JSON does not turn "" back into null or undo
            // the character change.
            _MemberInfo.SetValue(target, value);
        }
    }
}
