/*
 * Supplies the player's fuel level as a whole number paired with Amount.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class FuelLevelCondition : NumberConditionInt
    {
        public FuelLevelCondition(JToken t)
        {
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            // The cast drops any fraction.
            return (int)PlayerContext.S.FuelLevel;
        }
    }
}
