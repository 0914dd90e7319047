/*
 * Counts freed systems for a group of NPC fleets, with all targeting, arrows and icons delegated
 * to a fleets trait. The trait comes either from the constructor, for code-built tasks, or from a
 * JSON array of fleet IDs.
 */
using System.Linq;

using Data;

using Newtonsoft.Json.Linq;


namespace Events.TaskStaticInfos
{
    public class ComplexEventSetSystemsFree : CountTask, IHasTrait<FleetsTrait>
    {
        private FleetsTrait fleets;

        public ComplexEventSetSystemsFree()
        {
        }

        public ComplexEventSetSystemsFree(FleetsTrait fleetsTrait, int amount)
        {
            Count = amount;
            fleets = fleetsTrait;
        }

        FleetsTrait IHasTrait<FleetsTrait>.Trait
        {
            get
            {
                return fleets;
            }
        }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                return QuestWindowTask.IconBackgroundState.SHIP;
            }
        }

        public override string IconName
        {
            get
            {
                // The icon comes from the first fleet's leader ship, or from its first ship when
                // no ship is marked leader.
                FleetShipInfo fleetShip = EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships.FirstOrDefault(a => a.IsLeaderShip);
                if (fleetShip == null)
                    fleetShip = EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships[0];
                return (string)EditorParsedData.S.Ships[fleetShip.ShipTemplateID.ToString()]["icons"];
            }
        }

        public override void AdditionalDeserialize(Newtonsoft.Json.JsonSerializer ser, JObject obj)
        {
            // Every id in the JSON array becomes a fleet template ID, in array order.
            int[] fleetTemplateId = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => (int)a["id"]).ToArray();
            fleets = new FleetsTrait(fleetTemplateId, true);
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
