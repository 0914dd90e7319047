/*
 * Passes when the player's stats list the configured NPC fleet template among visited fleets.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class VisitedFleetCondition : Condition
	{
		private int _templateId;

		public VisitedFleetCondition(JToken t)
		{
			_templateId = t["window.npcFleet.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.Stats.VisitedFleets.Contains(_templateId);
		}
	}
}
