/*
 * A counted kill task over several fleets that also reads item template IDs from the JSON. Its
 * FleetsTrait is created with the flag set to true. The fleets feed the arrows, the target objects
 * and the ship icon, which is taken from the first fleet's leader ship or else its first ship.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Events.TaskStaticInfos
{
    public class KillMultipleEnemiesUsingItems : CountTask, IHasTrait<FleetsTrait>
    {
        public KillMultipleEnemiesUsingItems() { }

        /// <summary>
        /// Builds the task in code; ItemTemplateIDs stays null because only AdditionalDeserialize
        /// fills it.
        /// </summary>
        public KillMultipleEnemiesUsingItems(FleetsTrait fleetsTrait, int amount)
        {
            Count = amount;
            Fleets = fleetsTrait;
        }

        FleetsTrait IHasTrait<FleetsTrait>.Trait
        {
            get
            {
                return Fleets;
            }
        }

        public FleetsTrait Fleets { get; private set; }
        public int[] ItemTemplateIDs { get; private set; }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get { return QuestWindowTask.IconBackgroundState.SHIP; }
        }
        public override string IconName
        {
            get
            {
                // Needs at least one fleet ID; with no leader ship, the fleet's first ship is
                // used.
                var shipInfo = Data.EditorParsedData.S.NewFleets[Fleets.FleetTemplateIDs[0]].Ships.FirstOrDefault(a => a.IsLeaderShip) ?? Data.EditorParsedData.S.NewFleets[Fleets.FleetTemplateIDs[0]].Ships[0];
                return Data.EditorParsedData.S.Ships[shipInfo.ShipTemplateID.ToString()]["icons"].Value<string>();
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            var fleetIds = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
            Fleets = new FleetsTrait(fleetIds, true);
            // Each element of the item array has to carry an integer "id".
            ItemTemplateIDs = obj["arr.window.items.number.1"].Select(a => a["id"].Value<int>()).ToArray();
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            Fleets.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return Fleets.TargetObjects;
        }
    }
}
