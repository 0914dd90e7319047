/*
 * Plugs into Newtonsoft.Json so that a PlayerId is written as the number from GetId and read back
 * through the PlayerId constructor.
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Sends a PlayerId as its bare number; null reads as PlayerId.Nil.
    /// </summary>
    public class PlayerIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PlayerId);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return PlayerId.Nil;
            // Convert.ToInt64 accepts the boxed long that Newtonsoft gives for integers, and also
            // numeric strings: "42" reads as a PlayerId built from 42.
            return new PlayerId(Convert.ToInt64(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((PlayerId)value).GetId());
        }
    }
}
