/*
 * Compares the player's in-game money with the configured amount; on its own it requires exact
 * equality.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class HasIngameMoneyCondition : NumberConditionInt
	{
		public HasIngameMoneyCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.GameMoney;
		}
	}
}
