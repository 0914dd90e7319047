using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace netshared
{
    /// <summary>
    /// Sends the wrapped packet as {"id": packet id, "p": packet}; reading creates the packet through
    /// UserPacketFactory from "id" and fills it from "p". A null packet is sent as null.
    /// </summary>
    public class UserPacketRefConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UserPacketRef);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var obj = JObject.Load(reader);
            var packet = UserPacketFactory.INSTANCE.Create(obj["id"].Value<ushort>());
            serializer.Populate(obj["p"].CreateReader(), packet);
            return new UserPacketRef(packet);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var packet = ((UserPacketRef)value).Packet;
            if (packet == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteValue((ushort)packet.Id);
            writer.WritePropertyName("p");
            serializer.Serialize(writer, packet);
            writer.WriteEndObject();
        }
    }
}
