/*
 * Compares the player's recorded kill count for one NPC fleet template with the configured amount,
 * by equality unless wrapped in a comparison.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class KilledFleetsCondition : NumberConditionInt
	{
		private int _templateId;

		public KilledFleetsCondition(JToken t)
		{
			_templateId = t["window.npcFleet.number.1"]["id"].Value<int>();
			this.Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.Stats.GetEnemyKillCount(_templateId);
		}
	}
}
