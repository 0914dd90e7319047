/*
 * Supplies the context fleet's level, or the fixed value 8 when there is no context, as through
 * the implicit bool conversion.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class FleetLevelCondition : NumberConditionInt
    {
        public FleetLevelCondition(JToken t)
        {
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            return context == null ? 8 : ((NewFreeSpaceFleet)context).Level;
        }
    }
}
