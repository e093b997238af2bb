/*
 * Json.NET converter that stores a PhysicalAddress as the string its ToString produces and parses
 * it back with PhysicalAddress.Parse. A null address is written as JSON null, and a null or empty
 * string reads back as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.NetworkInformation;

namespace Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter
{
    public class PhysicalAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(PhysicalAddress) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            PhysicalAddress pa = (PhysicalAddress)value;
            writer.WriteValue(pa != null ? pa.ToString() : null);
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // Value<string> gives null for a JSON null token. Text that is not a valid hardware
            // address makes Parse throw FormatException.
            string physicalAddress = JToken.Load(reader).Value<string>();
            if (!String.IsNullOrEmpty(physicalAddress))
            {
                return PhysicalAddress.Parse(physicalAddress);
            }

            return null;
        }
    }
}
