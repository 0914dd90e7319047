/*
 * Supplies the battle instance's CurrentTurn as the value paired with Amount from input.number.1;
 * the context is ignored.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class EnemyTurnsMadeCondition : NumberConditionInt
    {
        public EnemyTurnsMadeCondition(JToken t)
        {
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            return BattleInstance.S.CurrentTurn;
        }
    }
}
