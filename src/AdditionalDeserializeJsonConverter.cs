/*
 * Reads a JSON object into a new T by first filling its JSON-mapped members, then passing the
 * loaded object to T for extra reading; writing throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

public class AdditionalDeserializeJsonConverter<T> : JsonConverter where T : IAdditionalDeserializable, new()
{
	public override bool CanConvert(Type objectType)
	{
		return typeof(T).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		JObject jObject = JObject.Load(reader);
		T val = new T();
		// Populate runs first, so AdditionalDeserialize sees the standard members already set and
		// can read further fields from the same object.
		serializer.Populate(jObject.CreateReader(), val);
		val.AdditionalDeserialize(serializer, jObject);
		return val;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
