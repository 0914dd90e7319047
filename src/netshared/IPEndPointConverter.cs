/*
 * Plugs into Newtonsoft.Json so that an IPEndPoint travels as one string. WriteJson stores its
 * ToString form, ReadJson parses it back with IPEndPoint.Parse, and a JSON null reads as null.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Sends an IPEndPoint as its text form, "address:port" ("[address]:port" for IPv6).
    /// </summary>
    public class IPEndPointConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPEndPoint);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // A token that is not a string makes this cast throw InvalidCastException.
            return IPEndPoint.Parse((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((IPEndPoint)value).ToString());
        }
    }
}
