/*
 * Reads a JSON object keyed "1", "2", "3" and so on into an array of T, in key order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class NumberedArrayJsonConverter<T> : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return objectType == typeof(T[]);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		List<T> res = new List<T>();
		JObject obj = JObject.Load(reader);
		// Stops at the first missing number: {"1":a,"2":b,"4":c} yields [a, b] and ignores "4".
		for (int i = 1; ; ++i) {
			JToken item = obj[i.ToString()];
			if (item == null) {
				break;
			}
			res.Add(serializer.Deserialize<T>(item.CreateReader()));
		}
		// An object without "1" gives null, not an empty array.
		return res.Count == 0 ? null : res.ToArray();
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
