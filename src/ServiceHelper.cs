/*
 * Turns Json.NET token values inside a bound dictionary into plain objects, recursing through
 * arrays and nested objects; a null dictionary gives an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telerik.Reporting.Services.AspNetCore
{
    internal class ServiceHelper
    {
        public ServiceHelper()
        {
        }

        public static Dictionary<string, object> ConvertFromJson(Dictionary<string, object> values)
        {
            var result = new Dictionary<string, object>();
            if (values != null)
            {
                foreach (var pair in values)
                {
                    result[pair.Key] = ConvertFromJson(pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// A JValue gives its underlying value, a JArray an object[] and a JObject a
        /// Dictionary&lt;string, object&gt;. For example, [1, {"a": true}] becomes object[] { 1L, {
        /// a: true } }. Anything else is returned unchanged.
        /// </summary>
        private static object ConvertFromJson(object value)
        {
            if (value is JValue jsonValue)
            {
                return jsonValue.Value;
            }

            if (value is JArray jsonArray)
            {
                return jsonArray.Select(ConvertFromJson).ToArray();
            }

            if (value is JObject jsonObject)
            {
                return jsonObject.Properties().ToDictionary(property => property.Name, property => ConvertFromJson(property.Value));
            }

            return value;
        }
    }
}
