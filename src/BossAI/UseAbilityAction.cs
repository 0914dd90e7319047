/*
 * Uses one ability with a chance set in JSON, building a new ability instance each time it runs.
 */
using Newtonsoft.Json.Linq;

namespace BossAI {
	public class UseAbilityAction : BossAIAction {
		private float probability;
		private int abilId;

		public UseAbilityAction(Newtonsoft.Json.Linq.JToken t) {
			// Percent to fraction: missing gives 1.0; 25 gives 0.25, so the action runs only when
			// Random.value is at most 0.25.
			this.probability = JsonExtensions.ValueDefaultIfNull(t["input.number.prob.1"], 100) / 100f;
			this.abilId = t["window.ability.number.1"]["id"].Value<int>();
		}

		public override bool Execute(BattleShip ship) {
			if (UnityEngine.Random.value > this.probability) return false;

			var abil = Ability.Create(ship.Context, abilId);
			abil.Use();
			return true;
		}
	}
}
