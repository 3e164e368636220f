/*
 * Reads and writes a Dictionary<string, object> with Json.NET so that values keep their types
 * across a round trip. WriteJson emits each pair as a property and passes the value to the
 * serializer, so converters registered there decide its shape. ReadJson loads the whole object,
 * and ReadDictionary walks its properties. For each nested object, the "$type" tag decides whether
 * to recurse, read an enum, read a quantity or fall back to plain object conversion.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnitsNet;

namespace LANTAVEX.Serialization.Json
{
    public class DictionaryWithUnitsConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            return ReadDictionary(obj, serializer);
        }

        private Dictionary<string, object> ReadDictionary(JObject jObject, JsonSerializer serializer)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            foreach (JProperty property in jObject.Properties())
            {
                object value = null;
                // Only nested objects that carry a "$type" tag are routed by type. Arrays, scalars
                // and untagged objects go to the fallback branch below.
                if (property.Value is JObject jValue && jValue.TryGetValue("$type", out JToken type))
                {
                        var t = type.ToObject<Type>();
                        if (t == typeof(Dictionary<string, object>))
                        {
                            value = ReadDictionary(jValue, serializer);
                        }
                        else if (typeof(Enum).IsAssignableFrom(t))
                        {
                            value = property.Value.ToObject<Enum>(serializer);
                        }
                        else
                        {
                            // The UnitsNet converter is created here only to ask whether the
                            // tagged type is a quantity; the read itself goes through the
                            // serializer. If the type cannot be converted, value stays null and
                            // the key is stored with null.
                            var conv = new UnitsNet.Serialization.JsonNet.UnitsNetJsonConverter();
                            if (conv.CanConvert(t))
                            {
                                value = property.Value.ToObject<IQuantity>(serializer);
                            }
                        }
                }
                else
                {
                    value = property.Value.ToObject<object>(serializer);
                }

                // The dictionary's own "$type" marker is read like any other property but is not
                // kept as an entry.
                if (property.Name == "$type")
                    continue;

                dict[property.Name] = value;
            }

            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach(var kvp in (Dictionary<string, object>) value)
            {
                writer.WritePropertyName(kvp.Key);
                serializer.Serialize(writer, kvp.Value);
            }
            writer.WriteEndObject();
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Dictionary<string, object>).IsAssignableFrom(objectType);
        }
    }
}
