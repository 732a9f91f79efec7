using Newtonsoft.Json.Linq;

namespace Calredex.Common.Extensions
{
    public static class JObjectExtensions
    {
        /// <summary>
        /// The named value converted to T, also from a JSON string such as ffprobe's "3.000000";
        /// default when the value is missing or null.
        /// </summary>
        public static T GetValue<T>(this JObject jObject, string propertyName)
        {
            var token = jObject[propertyName];
            if (token == null || token.Type == JTokenType.Null)
            {
                return default!;
            }

            return token.ToObject<T>()!;
        }
    }
}
