/*
 * Compares the player's real-money balance with the configured amount, by exact equality unless
 * wrapped in a comparison condition.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class HasRealMoneyCondition : NumberConditionInt
	{
		public HasRealMoneyCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.RealMoney;
		}
	}
}
