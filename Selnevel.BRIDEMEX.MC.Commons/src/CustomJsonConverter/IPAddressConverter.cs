/*
 * Json.NET converter that stores an IPAddress as its text form in a JSON string and parses it
 * back. A null address is written as JSON null, and a null or empty string reads back as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter
{
    public class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPAddress) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IPAddress ipAddress = (IPAddress)value;
            writer.WriteValue(ipAddress != null ? ipAddress.ToString() : null);
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // Value<string> gives null for a JSON null token, so null and "" both reach the
            // return-null path. Malformed text makes IPAddress.Parse throw FormatException.
            string ipAddress = JToken.Load(reader).Value<string>();
            if (!String.IsNullOrEmpty(ipAddress))
            {
                return IPAddress.Parse(ipAddress);
            }

            return null;
        }
    }
}
