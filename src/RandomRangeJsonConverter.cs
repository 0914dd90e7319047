using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a RandomRange written as [min, max], as the editor's numbered form {"1":[min, max]} (only
/// the first pair is used), or as a single number for a fixed value. Writes [min, max].
/// </summary>
public class RandomRangeJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return objectType == typeof(RandomRange);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JToken t = JToken.Load(reader);
		switch (t.Type) {
			case JTokenType.Null:
				return null;
			case JTokenType.Object:
				t = t["1"];
				break;
			case JTokenType.Integer:
			case JTokenType.Float:
				return new RandomRange(t.Value<float>(), t.Value<float>());
		}
		// A list of pairs uses its first pair.
		if (t[0].Type == JTokenType.Array) {
			t = t[0];
		}
		return new RandomRange((JArray)t);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		RandomRange range = (RandomRange)value;
		writer.WriteStartArray();
		writer.WriteValue(range.Min);
		writer.WriteValue(range.Max);
		writer.WriteEndArray();
	}
}
