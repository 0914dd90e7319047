/*
 * Opt-in JSON record that carries only a contract template's id, its activation condition and its
 * enum type, without any task or settings data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonObject(MemberSerialization.OptIn)]
public class ContractGenerationLaunchInfo {
	[JsonProperty("id")]
	public int ID { get; private set; }

	[JsonProperty("conditions")]
	[JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition ActivationCondition { get; private set; }

	[JsonProperty("type")]
	[JsonConverter(typeof(StringEnumConverter))]
	public ContractType Type { get; private set; }

}
