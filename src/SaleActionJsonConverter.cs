using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a sale action through SaleAction.Create, which picks the concrete class from
/// "settings"."func", fills it and runs its AdditionalDeserialize. Writing is not supported.
/// </summary>
public class SaleActionJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return typeof(SaleAction).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		if (reader.TokenType == JsonToken.Null) {
			return null;
		}
		return SaleAction.Create(serializer, JObject.Load(reader));
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
