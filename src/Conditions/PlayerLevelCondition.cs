/*
 * Compares the player's level with the configured amount, by equality unless wrapped in a
 * comparison.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class PlayerLevelCondition : NumberConditionInt
	{
		public PlayerLevelCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.Level;
		}
	}
}
