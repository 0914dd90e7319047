using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class SeedRNGAction : Action
    {
        public SeedRNGAction(JToken t)
        {
            seed = t["input.number.1"].Value<int>();
        }

        private int seed;

        public override void Execute(GameEvent source)
        {
            Log.Print("Seed: " + seed);
            // Reseeding makes later random results repeat for the same seed.
            Random.seed = seed;
        }
    }
}
