/*
 * Lets a subclass pick which object to build from the loaded JSON, after which Newtonsoft fills
 * that object's properties; CanWrite is false, so the converter only reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null returns null without calling Create.
                return null;
            }
            JObject jObject = JObject.Load(reader);
            T target = Create(objectType, jObject);
            // JObject.Load has already consumed the original reader, so Populate reads from a new
            // reader over the loaded object.
            serializer.Populate(jObject.CreateReader(), target);
            return target;
        }
    }
}
