/*
 * Teleports an NPC fleet to a fixed position from the data once the fleet is alive. It then resets
 * trails, re-initializes wingman navigation and refreshes the camera if the camera follows the
 * fleet.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveFleetToPosition : Action
    {
        public MoveFleetToPosition(JToken t)
        {
            FleetTemplateID = (int)t["window.npcFleet.number.1"]["id"];
            // The data's x and z values become the Vector2's x and y, the two axes of the plane.
            Position = new Vector2((float)t["input.x.number.1"], (float)t["input.z.number.1"]);
        }

        public int FleetTemplateID { get; private set; }
        public Vector2 Position { get; private set; }

        public override void Execute(GameEvent source)
        {
            // Single throws if zero or several fleets match, so the fleet must already exist when
            // Execute runs.
            NewFreeSpaceFleet fleet = FreeSpaceLevel.S.Fleets.Single(a => a.TemplateID == FleetTemplateID);

            new Async()
                .Wait(() => fleet.IsAlive)
                .Do(() =>
                {
                    // Only the position changes here, and the fleet's course is left as it was.
                    fleet.Position = Position;
                    fleet.Context.VisualShip.ResetTrails();
                    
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
