using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace netshared
{
    /// <summary>
    /// Sends a TypedObjectId as {"t": kind, "id": number}, the kind as its byte value. As in
    /// TypedObjectId.Load, an unknown kind throws; null reads as TypedObjectId.Nil.
    /// </summary>
    public class TypedObjectIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TypedObjectId);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return TypedObjectId.Nil;
            var obj = JObject.Load(reader);
            var t = obj["t"].Value<byte>();
            if (!Enum.IsDefined(typeof(ObjectType), t))
                throw new ArgumentOutOfRangeException();
            return new TypedObjectId(obj["id"].Value<long>(), (ObjectType)t);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var id = (TypedObjectId)value;
            writer.WriteStartObject();
            writer.WritePropertyName("t");
            writer.WriteValue((byte)id.ObjectType);
            writer.WritePropertyName("id");
            writer.WriteValue(id.ObjectId);
            writer.WriteEndObject();
        }
    }
}
