/*
 * Teleports an NPC fleet to a random point on a circle around the player and gives it a random
 * heading near the player's course. It returns without effect when there is no free-space level or
 * no matching fleet. Otherwise, once the fleet is alive, it moves the fleet, resets trails and
 * wingman navigation, and refreshes the camera if the camera follows the fleet.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveFleetOnCircleAroundPlayer : Action
    {
        public MoveFleetOnCircleAroundPlayer(JToken t)
        {
            FleetTemplateID = (int)t["window.npcFleet.number.1"]["id"];
            Distance = t["input.number.1"].Value<int>();
        }

        public int FleetTemplateID { get; private set; }
        public float Distance { get; private set; }

        public override void Execute(GameEvent source)
        {
            if (FreeSpaceLevel.S == null)
            {
                return;
            }

            // SingleOrDefault still throws if more than one fleet shares the template id.
            NewFreeSpaceFleet fleet = FreeSpaceLevel.S.Fleets.SingleOrDefault(a => 
                a.TemplateID == FleetTemplateID);

            if (fleet == null)
            {
                return;
            }

            new Async()
                .Wait(() => fleet.IsAlive)
                .Do(() =>
                {
                    // For example, Distance 500 puts the fleet 500 units from the player in a
                    // random direction.
                    fleet.Position = PlayerContext.S.FreeSpacePlayer.Position +
                        Useful.RandomVector2OnUnitCircle() * Distance;
                    // The heading is drawn by RandomVector2InSector around the player's course,
                    // with 30 passed as the sector argument.
                    fleet.Course = Useful.RandomVector2InSector(PlayerContext.S.FreeSpacePlayer.Course, 30);

                    fleet.Context.VisualShip.ResetTrails();

                    // Each wingman's navigation is re-initialized after the leader jumps.
                    foreach (var i in fleet.Wingmans)
                    {
                        i.InitNavigation();
                    }

                    if (ActionScreenCamera.S.Target == fleet)
                    {
                        ActionScreenCamera.S.OnTargetSwitch();
                    }
                })
                .Run();
        }
    }
}
