using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace netshared
{
    /// <summary>
    /// Sends the wrapped event as {"id": event id, "ev": event}; reading creates the event through
    /// EventFactory from "id" and fills it from "ev". A null event is sent as null, which reads back
    /// as a null EventRef.
    /// </summary>
    public class EventRefConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EventRef);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var obj = JObject.Load(reader);
            var ev = EventFactory.INSTANCE.Create(obj["id"].Value<ushort>());
            serializer.Populate(obj["ev"].CreateReader(), ev);
            return new EventRef(ev);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var ev = ((EventRef)value).Event;
            if (ev == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue((ushort)ev.EventId);
            writer.WritePropertyName("ev");
            serializer.Serialize(writer, ev);
            writer.WriteEndObject();
        }
    }
}
