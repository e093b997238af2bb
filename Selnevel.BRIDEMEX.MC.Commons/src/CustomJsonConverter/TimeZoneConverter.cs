using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter
{
    /// <summary>
    /// Converts a <see cref="TimeZoneInfo"/> to and from JSON.
    /// </summary>
    public class TimeZoneConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns><c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.</returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeZoneInfo);
        }

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="T:Newtonsoft.Json.JsonWriter" /> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var tz = (TimeZoneInfo)value;
            // Only the Id is written, and a null zone writes JSON null.
            writer.WriteValue(tz?.Id);
        }

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader" /> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>The object value.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var tzId = JToken.Load(reader);
            // A null or empty id reads as null. An unknown id throws TimeZoneNotFoundException,
            // and ids depend on the system, so an id written on one OS may not resolve on another.
            return !string.IsNullOrEmpty(tzId.Value<string>()) ? TimeZoneInfo.FindSystemTimeZoneById(tzId.Value<string>()) : null;
        }
    }
}
