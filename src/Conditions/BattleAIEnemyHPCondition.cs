/*
 * Gives an enemy ship's remaining hull as a whole percentage of its maximum, picking the ship by
 * index from the battle's enemy list.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class BattleAIEnemyHPCondition : NumberConditionInt
    {
        int enemyIndex;

        public BattleAIEnemyHPCondition(JToken t)
        {
            Amount = t["input.number.durability.1"].Value<int>();
            enemyIndex = t["input.number.ship.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            var enemy = BattleInstance.S.EnemyShips.buffer[enemyIndex];
            // Example: HP 1 of MaxHP 3 gives 33.3, which is truncated to 33.
            return (int)(enemy.Context.Ship.HP * 100.0f / enemy.Context.Ship.MaxHP);	// 100.0f - чтобы было вещественное деление <= 100%
        }
    }
}
