/*
 * Gives how far the enemy's level leads the player's turret level.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class EnemyLevelMinusPlayerGunLevelCondition : NumberConditionInt
    {
        public EnemyLevelMinusPlayerGunLevelCondition(JToken t)
        {
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            // Level 9 against turret 6 gives 3, and level 5 against turret 7 gives 0; the context
            // must be a CommonContext.
            return Math.Max(0, ((CommonContext)context).Ship.Level - PlayerContext.S.ShipSlots.Turret.Level);
        }
    }
}
