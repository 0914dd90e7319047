/*
 * Builds a ship stat effect from JSON and adds it to a boss ship when run. The constructor looks
 * up the stat's code in the editor data and parses it to EffectTypes.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace BossAI {
	public class AddEffectAction : BossAIAction {
		private ShipParameterEffect effect;

		public AddEffectAction(JToken t) {
			float value = t["input.number.1"].Value<float>();
			int statId = t["window.skills.number.1"]["id"].Value<int>();
			// First throws if no stat has this id; if the code does not parse, effect stays null
			// and Execute does nothing.
			EffectTypes? type = Data.EditorParsedData.S.Stats.PropertyValues().First(v => v["id"].Value<int>() == statId)["code"].Value<string>().TryEnumParse<EffectTypes>();
			if (type != null) {
				// Both ends of the range are the same, so the effect always has exactly this
				// value.
				effect = new ShipParameterEffect(type.Value, new RandomRange(value, value));
			}
		}

		/// <summary>
		/// Returns false, so the action counts as finished on the call that applies it.
		/// </summary>
		public override bool Execute(BattleShip ship) {
			if (effect != null) {
				ship.BossAIEffects.Add(effect);
				ship.Context.Ship.RecalcMainParameters(false, true);
			}

			return false;
		}
	}
}
