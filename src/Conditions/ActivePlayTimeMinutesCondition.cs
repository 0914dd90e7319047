/*
 * Turns the player's active play time into a whole count, which the NumberConditionInt base pairs
 * with Amount.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class ActivePlayTimeMinutesCondition : NumberConditionInt
    {
        public ActivePlayTimeMinutesCondition(JToken t)
        {
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            var p = PlayerContext.S;
	        // Dividing by 60 and casting truncates toward zero, so 150 becomes 2 and 59 becomes 0.
	        return (int)(p.ActivePlayTimeSinceGameStart / 60d);
        }
    }
}
