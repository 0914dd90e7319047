/*
 * Accepts its node but reads no keys, and evaluates to false for any context.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class FleetAttackedCondition : Condition
    {
        public FleetAttackedCondition(JToken t)
        {
        }

        public override bool Evaluate(object context)
        {
            return false;
        }
    }
}
