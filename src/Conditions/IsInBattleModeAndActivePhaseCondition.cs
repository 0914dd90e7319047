/*
 * Passes on the battle screen when the fleet being fought has the configured NPC fleet template id
 * and the battle is in neither its start nor its end phase.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	public class IsInBattleModeAndActivePhaseCondition : Condition
	{
		private int fleetTemplateId;

		public IsInBattleModeAndActivePhaseCondition(JToken t)
		{
			fleetTemplateId = t["window.npcFleet.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.Battle && BattleInstance.S.BattlingFleet.TemplateID == fleetTemplateId && BattleInstance.S.CurrentPhase != BattleInstance.Phase.BattleStart && BattleInstance.S.CurrentPhase != BattleInstance.Phase.BattleEnd;
		}
	}
}
