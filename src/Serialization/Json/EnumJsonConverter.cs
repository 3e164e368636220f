/*
 * Writes an enum value as an object holding its runtime type under "$type" and its underlying
 * integer under "Value", and reads that shape back. ReadJson ignores objectType and restores the
 * exact enum from the tag, so a target declared as Enum still gets the concrete type.
 */
using LANTAVEX.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LANTAVEX.Serialization.Json
{
    public class EnumJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("$type");
            serializer.Serialize(writer, value.GetType());
            writer.WritePropertyName("Value");
            serializer.Serialize(writer, ((Enum)value).CastToUnderlyingType());
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            var type = jObject["$type"].ToObject<Type>();
            // The value is first read as the enum's underlying integer type, such as int for a
            // default enum or byte for an enum declared as byte, then boxed into the enum by
            // Enum.ToObject.
            var value = jObject["Value"].ToObject(Enum.GetUnderlyingType(type));
            return (Enum)Enum.ToObject(type, value);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EnumWrapper) || typeof(Enum).IsAssignableFrom(objectType);
        }

        public class EnumWrapper
        {
            public Type EnumType { get; set; }
            public object EnumValue { get; set; }
        }
    }
}
