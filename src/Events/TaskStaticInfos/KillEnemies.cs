/*
 * A kill task aimed at one fleet. The fleet ID is read from the JSON, and an "npcFleet" key is
 * used ahead of a "fleets" key. Both quest arrows and target objects come from the FleetsTrait
 * built here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Events.TaskStaticInfos
{
    public class KillEnemies : CountTask, IHasTrait<FleetsTrait>
    {
        private FleetsTrait fleets;

        FleetsTrait IHasTrait<FleetsTrait>.Trait
        {
            get
            {
                return fleets;
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Falls back to the "fleets" key only when the "npcFleet" key is missing.
            var fleetObj = obj["window.npcFleet.number.1"] ?? obj["window.fleets.number.1"];
            int fleetID = (int)fleetObj["id"];
            fleets = new FleetsTrait(new[] { fleetID }, false);
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            fleets.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return fleets.TargetObjects;
        }
    }
}
