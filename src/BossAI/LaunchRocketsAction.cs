/*
 * Fires rockets from the ship's inventory over several volleys, one volley per Execute call, and
 * reports when all volleys are spent through HasEnded.
 */
using System.Linq;
using UnityEngine;
using BossAI.Actions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BossAI {
	public class LaunchRocketsAction : BossAIAction, IEndable {
		private int numTurns;
		private int numRocketsInTurn;

		private int numTurnsLeft;

		public bool HasEnded {
			get { return numTurnsLeft == 0; }
		}

		public LaunchRocketsAction(JToken t) {
			// For example, a volley count of 3 gives three Execute calls before HasEnded turns
			// true.
			numTurnsLeft = numTurns = t["input.number.volley.1"].Value<int>();
			numRocketsInTurn = t["input.number.rocket.1"].Value<int>();
		}

		public override bool Execute(BattleShip ship) {
			--numTurnsLeft;
			// Each rocket takes the first rocket stack found again, so an empty inventory just
			// skips that rocket.
			for (int i = 0; i < numRocketsInTurn; ++i) {
				ItemStack<Items.Rocket> stack = ship.Context.Inventory.GetStacksOfType<Items.Rocket>().FirstOrDefault();
				if (stack != null) {
					stack.Item.Use(null);
				}
			}
			return true;
		}
	}
}
