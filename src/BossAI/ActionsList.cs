/*
 * Describes one boss AI entry read from JSON: a ship index, a condition read through
 * ConditionJsonConverter, and the actions to run for it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BossAI {
	[JsonObject(MemberSerialization.OptIn)]
	public class ActionsList {
		[JsonProperty("input.number.1")]
		public int ShipIndex { get; private set; }

		[JsonProperty("arr.cond.1"), JsonConverter(typeof (ConditionJsonConverter))]
		public Conditions.Condition Condition { get; private set; }

		[JsonProperty("arr.action.1")]
		public BossAIAction[] Actions { get; private set; }
	}
}
