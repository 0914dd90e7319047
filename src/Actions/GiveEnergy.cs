/*
 * Adds the JSON amount to the player's energy, capped at the maximum. For example, 80 energy with
 * a maximum of 100 and an amount of 30 gives 100.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class GiveEnergy : Action
    {
        private int amount;

        public GiveEnergy(JToken t)
        {
            amount = (int)t["input.number.1"];
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.Energy = Math.Min(PlayerContext.S.MaxEnergy, PlayerContext.S.Energy + amount);
        }
    }
}
