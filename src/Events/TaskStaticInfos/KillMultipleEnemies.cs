/*
 * A counted kill task over several fleets. It builds a FleetsTrait either from a JSON array or
 * from the constructor, and that trait is used for the trait interface, the arrows and the target
 * objects. The icon is the icon of a ship in the first fleet.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class KillMultipleEnemies : CountTask, IHasTrait<FleetsTrait>
    {
        /// <summary>
        /// Parameterless constructor, used when the task is built from JSON by
        /// AdditionalDeserialize.
        /// </summary>
        public KillMultipleEnemies() { }

        /// <summary>
        /// Builds the task in code, so AdditionalDeserialize is not needed to set the fleets or
        /// Count.
        /// </summary>
        public KillMultipleEnemies(FleetsTrait fleetsTrait, int amount)
        {
            Count = amount;
            fleets = fleetsTrait;
        }

        private FleetsTrait fleets;

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get { return QuestWindowTask.IconBackgroundState.SHIP; }
        }

        public override string IconName
        {
            get
            {
                // Uses the leader ship of the first fleet, or that fleet's first ship when there
                // is no leader. This needs at least one fleet ID and one ship.
                var shipInfo = Data.EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships.FirstOrDefault(a => a.IsLeaderShip) ?? Data.EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships[0];
                return Data.EditorParsedData.S.Ships[shipInfo.ShipTemplateID.ToString()]["icons"].Value<string>();
            }
        }

        FleetsTrait IHasTrait<FleetsTrait>.Trait
        {
            get
            {
                return fleets;
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // The key must hold a JSON array, or the cast fails.
            var fleetIds = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
            fleets = new FleetsTrait(fleetIds, false);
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
