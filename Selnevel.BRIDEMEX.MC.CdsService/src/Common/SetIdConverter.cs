/*
 * Json.NET converter for long values that writes them as JSON strings and reads them back from
 * string tokens, so 12345 round-trips as "12345".
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    public class SetIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(long);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            long val = (long)value;
            writer.WriteValue(val.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken jtoken = JToken.Load(reader);
            var strValue = jtoken.Value<string>();

            // A null, empty or whitespace-only token becomes 0; any other text goes to long.Parse,
            // which throws on non-numeric content.
            return (string.IsNullOrWhiteSpace(strValue)) ? 0 : long.Parse(strValue);
        }
    }
}
