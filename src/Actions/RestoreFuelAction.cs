/*
 * Adds fuel to the player, capped at the ship's fuel capacity.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
    public class RestoreFuelAction : Action
    {
        public RestoreFuelAction(JToken t)
        {
            amount = t["input.number.1"].Value<int>();
        }

        private int amount;
        
        public override void Execute(GameEvent source)
        {
            // For example, level 80 plus amount 50 with capacity 100 gives 100. Only the top is
            // capped, so a negative amount lowers the fuel.
            PlayerContext.S.FuelLevel = Mathf.Min(
                PlayerContext.S.Ship.FuelCapacity, 
                PlayerContext.S.FuelLevel + amount);
        }
    }
}
