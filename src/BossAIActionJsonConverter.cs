using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a boss action object, picking the concrete BossAIAction from its "func" field through
/// BossAIAction.Parse. Writing is not supported.
/// </summary>
public class BossAIActionJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return typeof(BossAIAction).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JToken t = JToken.Load(reader);
		if (t.Type == JTokenType.Null) {
			return null;
		}
		return BossAIAction.Parse(t);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
