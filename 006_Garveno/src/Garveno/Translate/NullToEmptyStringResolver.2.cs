/*
 * Changes Newtonsoft.Json serialization so that string properties are written as empty strings
 * instead of null, with each string passed through ToLowerFirstChar. The resolver builds a
 * contract from the type's public properties and gives each one its own value provider. On
 * serialization that provider reads the value by reflection. On deserialization it writes the
 * incoming value back unchanged.
 */
using Garveno.Translate;
using FenbeRio.Optimizely.ContentApi.Helper;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garveno.Translate
{
    public class NullToEmptyStringResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            return type.GetProperties()
                    .Select(p => {
                        var jsonProperty = base.CreateProperty(p, memberSerialization);
                        // Each property's default provider is replaced, so every property read
                        // goes through the null and casing handling below.
                        jsonProperty.ValueProvider = new NullToEmptyStringValueProvider(p);
                        return jsonProperty;
                    }).ToList();
        }
    }

    public class NullToEmptyStringValueProvider : IValueProvider
    {
        PropertyInfo _MemberInfo;
        public NullToEmptyStringValueProvider(PropertyInfo memberInfo)
        {
            _MemberInfo = memberInfo;
        }

        public object GetValue(object target)
        {
            
            object result = _MemberInfo.GetValue(target);
            // Null strings become empty first, so the ToString call below never runs on null for
            // string-typed properties.
            if (_MemberInfo.PropertyType == typeof(string) && result == null) result = "";
            if (_MemberInfo.PropertyType == typeof(string))
            {
                // Only string-typed properties are changed; values of other types are returned
                // exactly as reflection read them.
                result = Helper.ToLowerFirstChar(result.ToString());
            }
            return result;
        }

        public void SetValue(object target, object value)
        {
            _MemberInfo.SetValue(target, value);
        }
    }
}
