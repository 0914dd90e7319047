/*
 * Abstract opt-in base for task specs. Each subclass fills its unattributed lists from the raw
 * JSON in AdditionalDeserialize.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public abstract class TaskGenerationInfo : IAdditionalDeserializable {
	public abstract void AdditionalDeserialize(JsonSerializer serializer, JObject obj);
}
