using System;
using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Sends a DateTime as its UTC tick count, so both ends agree on the instant whatever the local
    /// zone. Reads tick counts back as UTC, and also accepts a native date or an ISO string.
    /// </summary>
    public class DateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    return new DateTime(Convert.ToInt64(reader.Value), DateTimeKind.Utc);
                case JsonToken.Date:
                    return ((DateTime)reader.Value).ToUniversalTime();
                case JsonToken.String:
                    return DateTime.Parse((string)reader.Value, null, System.Globalization.DateTimeStyles.RoundtripKind).ToUniversalTime();
                default:
                    throw new JsonSerializationException("unexpected token for DateTime: " + reader.TokenType);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // An Unspecified kind is taken as UTC already.
            var date = (DateTime)value;
            writer.WriteValue(date.Kind == DateTimeKind.Local ? date.ToUniversalTime().Ticks : date.Ticks);
        }
    }
}
