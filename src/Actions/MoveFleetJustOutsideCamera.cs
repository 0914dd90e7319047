/*
 * Places an NPC fleet at a random spot within the camera view, facing the player. It finds the
 * fleet by template id, and logs an error and returns if there is none. Once the fleet is alive,
 * it casts a ray from a random viewport point onto the game plane, sets position and course, and
 * resets trails and wingman navigation.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveFleetJustOutsideCamera : Action
    {
        public MoveFleetJustOutsideCamera(JToken t)
        {
            FleetTemplateID = (int)t["window.npcFleet.number.1"]["id"];
        }

        public int FleetTemplateID { get; private set; }

        public override void Execute(GameEvent source)
        {
            NewFreeSpaceFleet fleet = FreeSpaceLevel.S.Fleets.FirstOrDefault(a => a.TemplateID == FleetTemplateID);
            if (fleet == null)
            {
                Log.Error(Log.Subsystems.Events, "MoveFleetJustOutsideCamera - no fleets id: " + FleetTemplateID);
                return;
            }

            new Async()
                .Wait(() => fleet.IsAlive)
                .Do(() =>
                {
                    // Viewport coordinates from 0 to 1 span the whole view. The ray's hit on the
                    // game plane is converted to 2D game coordinates.
                    fleet.Position = Useful.ToGamePlane(Useful.RayPlaneIntersection(FreeSpaceLevel.S.GamePlane,
                            ActionScreenCamera.S.camera.ViewportPointToRay(Useful.RandomVector2OnRectangle(new Rect(0, 0, 1, 1)))))
                        ;
                    // The course is the unit vector from the new position toward the player.
                    fleet.Course = (PlayerContext.S.FreeSpacePlayer.Position - fleet.Position).normalized;
                    // Trails are reset after the jump.
                    fleet.Context.VisualShip.ResetTrails();

                    // Each wingman's navigation is re-initialized after the leader moves.
                    foreach (var i in fleet.Wingmans)
                    {
                        i.InitNavigation();
                    }

                    // If the camera is following this fleet, it is told that its target has moved.
                    if (ActionScreenCamera.S.Target == fleet)
                    {
                        ActionScreenCamera.S.OnTargetSwitch();
                    }
                })
                .Run();
        }
    }
}
