using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads an id list written as an object with keys "1", "2", ... whose values are either the id
/// itself or an array that starts with the id, e.g. {"1":5,"2":[7,100]} gives [5, 7]. A plain
/// array is read the same way, entry by entry; writing is not supported.
/// </summary>
public class NumberedArrayJsonConverterInt : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return objectType == typeof(int[]);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JToken t = JToken.Load(reader);
		if (t.Type == JTokenType.Null) {
			return null;
		}
		List<JToken> items = new List<JToken>();
		JObject obj = t as JObject;
		if (obj != null) {
			// Stops at the first missing number, like NumberedArrayJsonConverter.
			for (int i = 1; obj[i.ToString()] != null; ++i) {
				items.Add(obj[i.ToString()]);
			}
		} else {
			// Any value other than an object or an array is not an id list and throws.
			items.AddRange((JArray)t);
		}
		int[] res = new int[items.Count];
		for (int i = 0; i < res.Length; ++i) {
			JToken item = items[i];
			res[i] = (item.Type == JTokenType.Array ? item[0] : item).Value<int>();
		}
		return res;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
