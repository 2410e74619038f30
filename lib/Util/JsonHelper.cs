/*
 * Builds Json.NET settings whose contract resolver writes null string properties as empty strings.
 * The resolver gives each property a value provider that reads it by reflection and substitutes ""
 * when a string is null, while writes pass through unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace lib.Util
{
    public class JsonHelper
    {
        public static JsonSerializerSettings JsonSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new NullToEmptyStringResolver()
            };
        }
    }

    public class NullToEmptyStringResolver : DefaultContractResolver
    {
        /// <summary>
        /// Only public properties returned by Type.GetProperties are listed, so fields and
        /// non-public members are never serialized.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return type.GetProperties()
                              .Select(p => {
                                  var jp = CreateProperty(p, memberSerialization);
                                  jp.ValueProvider = new NullToEmptyStringValueProvider(p);
                                  return jp;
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
            // Nulls of other types, such as a null int? or object, still come out as null.
            if (_MemberInfo.PropertyType == typeof(string) && result == null) result = "";
            return result;
        }

        public void SetValue(object target, object value)
        {
            _MemberInfo.SetValue(target, value);
        }
    }
}
