using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a scripted action object, picking the concrete Actions.Action from its "func" field
/// through Action.Parse; an unknown "func" gives null. Writing is not supported.
/// </summary>
public class ActionJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return typeof(Actions.Action).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JToken t = JToken.Load(reader);
		if (t.Type == JTokenType.Null) {
			return null;
		}
		return Actions.Action.Parse(t);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
