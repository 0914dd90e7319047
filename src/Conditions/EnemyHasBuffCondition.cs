/*
 * True when the indexed enemy ship carries a buff matching the configured impact ID.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class EnemyHasBuffCondition : Condition
    {
        int enemyIndex;

        public EnemyHasBuffCondition(JToken t)
        {
            // The ship index goes through ValueDefaultIfNull with 0, while the impact ID is
            // dereferenced directly and so must be present.
            enemyIndex = t["input.number.ship.1"].ValueDefaultIfNull(0);
            BuffID = t["window.impact.number.1"]["id"].Value<int>();
        }

        public int BuffID { get; private set; }

        public override bool Evaluate(object context)
        {
            var enemy = BattleInstance.S.EnemyShips.buffer[enemyIndex];
            return enemy.Buffs.Buffs.AsEnumerable().Any(b => b.I.ID == BuffID);
        }
    }
}
