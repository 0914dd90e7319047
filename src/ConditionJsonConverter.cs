using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a condition written either as a list of rule objects (several are joined with And) or as
/// a single rule object; writing is not supported.
/// </summary>
public class ConditionJsonConverter : JsonConverter {
	/// <summary>
	/// What a null or empty list gives: an always-true or an always-false condition.
	/// </summary>
	private readonly bool trueIfNull;

	public ConditionJsonConverter() : this(true) {
	}

	public ConditionJsonConverter(bool trueIfNull) {
		this.trueIfNull = trueIfNull;
	}

	public override bool CanConvert(Type objectType) {
		return typeof(Conditions.Condition).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JToken t = JToken.Load(reader);
		// A single rule object is parsed on its own; a list or null goes through the And rules, and
		// any other value is not a condition and throws.
		if (t.Type == JTokenType.Object) {
			return Conditions.Condition.Parse(t);
		}
		return Conditions.Condition.ParseArrayDefaultsToAnd(t.Type == JTokenType.Null ? null : (JArray)t, trueIfNull);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
