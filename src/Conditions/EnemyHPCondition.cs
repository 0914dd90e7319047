/*
 * Tests the battle target ship's HP, truncated to int, against a configured amount; outside battle
 * the value is -1.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class EnemyHPCondition : NumberConditionInt
	{
		public EnemyHPCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.CurrentScreen != GameScreen.Battle ? -1 : (int)PlayerContext.S.BattleShip.Target.Ship.HP;
		}
	}
}
