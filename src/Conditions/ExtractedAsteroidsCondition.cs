/*
 * Supplies the player's mining count for the asteroid template read from the node, for the
 * NumberConditionInt base to pair with Amount.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class ExtractedAsteroidsCondition : NumberConditionInt
    {
        private int _templateId;

        public ExtractedAsteroidsCondition(JToken t)
        {
            _templateId = t["window.asteroids.number.1"]["id"].Value<int>();
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            return PlayerContext.S.Stats.GetAsteroidMiningCount(_templateId);
        }
    }
}
