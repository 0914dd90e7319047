/*
 * Checks for a fleet of the configured template in the current free space level.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class FleetIsAliveCondition : Condition
    {
        int fleetID;
        public FleetIsAliveCondition(JToken t)
        {
            fleetID = t["window.npcFleet.number.1"]["id"].Value<int>();

        }

        public override bool Evaluate(object context)
        {
            if (FreeSpaceLevel.S == null || FreeSpaceLevel.S.Fleets == null)
            {
                return false;
            }
            // Only the first fleet with the template is checked, so another living fleet of that
            // template is ignored.
            var f = FreeSpaceLevel.S.Fleets.FirstOrDefault(a => a.TemplateID == fleetID);
            return f != null && f.IsAlive && !f.IsFlyingToOrFromStation;
        }
    }
}
