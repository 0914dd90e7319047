/*
 * Passes on the battle screen when the fleet being fought has the configured NPC fleet template
 * id, whatever the battle phase.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	public class IsInBattleModeCondition : Condition
	{
		private int fleetTemplateId;

		public IsInBattleModeCondition(JToken t)
		{
			fleetTemplateId = t["window.npcFleet.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.Battle && BattleInstance.S.BattlingFleet.TemplateID == fleetTemplateId;
		}
	}
}
