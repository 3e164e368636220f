// Stand-in for the UnitsNet.Serialization.JsonNet package, which no registry here serves: only the
// members this library calls. A quantity is written as an object holding "$type", its unit and its
// value, and is read back through UnitsNet's own Quantity.From.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnitsNet.Serialization.JsonNet
{
    public class UnitsNetJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IQuantity quantity = (IQuantity)value;
            writer.WriteStartObject();
            writer.WritePropertyName("$type");
            serializer.Serialize(writer, value.GetType());
            writer.WritePropertyName("Unit");
            writer.WriteValue(quantity.Unit.ToString());
            writer.WritePropertyName("Value");
            writer.WriteValue((double)quantity.Value);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            Type type = jObject["$type"].ToObject<Type>();
            QuantityInfo info = Quantity.Infos.First(i => i.ValueType == type);
            return Quantity.From(jObject["Value"].Value<double>(), info.Name, jObject["Unit"].Value<string>());
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(IQuantity).IsAssignableFrom(objectType);
        }
    }
}
