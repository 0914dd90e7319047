/*
 * A counted kill task over several fleets that also reads ability IDs from the JSON. Unlike
 * KillMultipleEnemies, it creates its FleetsTrait with the flag set to true. The fleets feed the
 * arrows, the target objects and the ship icon, which comes from the first fleet's leader ship or
 * else its first ship.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Events.TaskStaticInfos
{
    public class KillMultipleEnemiesUsingAbilities : CountTask, IHasTrait<FleetsTrait>
    {
        public KillMultipleEnemiesUsingAbilities() { }

        /// <summary>
        /// Builds the task in code; AbilityIDs stays null because only AdditionalDeserialize fills
        /// it.
        /// </summary>
        public KillMultipleEnemiesUsingAbilities(FleetsTrait fleetsTrait, int amount)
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
        public int[] AbilityIDs { get; private set; }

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
            // Each element of the ability array has to carry an integer "id".
            AbilityIDs = obj["arr.window.ability.number.1"].Select(a => a["id"].Value<int>()).ToArray();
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
