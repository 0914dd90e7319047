using System;
using Newtonsoft.Json;

public class DateTimeJsonConverter : JsonConverter
{
	public override bool CanConvert(System.Type objectType)
	{
		return objectType == typeof(System.DateTime) || objectType == typeof(System.DateTime?);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		// Accepts native dates, raw tick counts (read back as UTC) and parseable strings, and null for
		// a DateTime? with no value; anything else throws.
		if (reader.TokenType == JsonToken.Null) return null;
		if (reader.ValueType == typeof(System.DateTime)) return (DateTime)reader.Value;
		if (reader.ValueType == typeof(System.Int64)) return new DateTime((long)reader.Value, DateTimeKind.Utc);
		if (reader.ValueType == typeof(System.String)) return System.DateTime.Parse((string)reader.Value);
		throw new System.InvalidOperationException("Unknown Date format");
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		var date = (DateTime)value;
		// Writes raw ticks, which ReadJson reads back as UTC whatever the original Kind was.
		writer.WriteValue(date.Ticks);
	}
}
