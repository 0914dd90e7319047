/*
 * Tests the battle turn number against a configured amount, reporting -1 outside battle so
 * non-negative thresholds fail there.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class BattleTurnCondition : NumberConditionInt
	{
		public BattleTurnCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.CurrentScreen != GameScreen.Battle ? -1 : BattleInstance.S.CurrentTurn;
		}
	}
}
