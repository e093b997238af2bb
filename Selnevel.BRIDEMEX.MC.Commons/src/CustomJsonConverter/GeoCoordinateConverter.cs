/*
 * Json.NET converter that writes a GeoCoordinate as an object with "latitude", "longitude" and
 * "altitude" properties. Each property holds a string formatted with the invariant culture, and
 * reading parses the same three strings with the same culture. Because writing and reading use
 * matching formats, a written value reads back the same whatever the current thread culture is.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Device.Location;
using System.Linq;
using System.Globalization;

namespace Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter
{
    public class GeoCoordinateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(GeoCoordinate) == objectType;
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            GeoCoordinate gc = (GeoCoordinate)value;
            writer.WriteStartObject();
            writer.WritePropertyName("latitude");
            // Each coordinate is written as a JSON string, not a number. The invariant culture
            // keeps the decimal point a period, so 47.5 becomes "47.5" and never "47,5".
            serializer.Serialize(writer, gc.Latitude.ToString(CultureInfo.InvariantCulture));
            writer.WritePropertyName("longitude");
            serializer.Serialize(writer, gc.Longitude.ToString(CultureInfo.InvariantCulture));
            writer.WritePropertyName("altitude");
            serializer.Serialize(writer, gc.Altitude.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndObject();
        }

        public override Object ReadJson(JsonReader reader, Type objectType,
            Object existingValue, JsonSerializer serializer)
        {
            // A JSON null token gives null instead of a GeoCoordinate.
            if (JsonToken.Null == reader.TokenType)
            {
                return null;
            }

            // All three property names must match exactly, including case. If one is missing,
            // First throws InvalidOperationException, and text that is not a number makes
            // double.Parse throw FormatException.
            var jp = JObject.Load(reader).Properties().ToList();
            double lat = double.Parse(jp.First(property => property.Name == "latitude").Value.ToString(), CultureInfo.InvariantCulture);
            double longit = double.Parse(jp.First(property => property.Name == "longitude").Value.ToString(), CultureInfo.InvariantCulture);
            double alt = double.Parse(jp.First(property => property.Name == "altitude").Value.ToString(), CultureInfo.InvariantCulture);
            return new GeoCoordinate(lat, longit, alt);
        }
    }
}
