/*
 * After a delay, moves the camera to the player's ship. With a forward distance of zero, it
 * follows the player in forward-looking mode. Otherwise it computes a point ahead of the player
 * along the player's course, rotated by the configured angle, and parks the camera there. Both
 * paths use the same scaled speed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
    public class MoveCameraToPlayerAction : Action
    {
        public MoveCameraToPlayerAction(JToken t)
        {
            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
            // Percentage in the data becomes a factor, so 50 becomes 0.5.
            accScale = t["input.number.speedscale.1"].ValueDefaultIfNull<float>() * 0.01f;
            maxSpeed = t["input.number.speed.1"].ValueDefaultIfNullOrZero(10000f);
            forwardDist = t["input.number.distance.1"].ValueDefaultIfNull<float>();
            forwardDirAngle = t["input.number.angle.1"].ValueDefaultIfNull<float>();
        }

        private float delay;
        private float accScale;
        private float maxSpeed;

        private float forwardDist;
        private float forwardDirAngle;

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(delay)
                .Do(() =>
                {
                    // A zero distance chooses following the player over a fixed point.
                    if (forwardDist == 0)
                    {
                        ActionScreenCamera.S.Target = PlayerContext.S.FreeSpacePlayer;
                        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;
                        ActionScreenCamera.S.OnTargetSwitchScaledSpeed(accScale, maxSpeed);
                    }
                    else
                    {
                        // The angle is given in degrees and converted to radians. For example,
                        // distance 100 at angle 0 puts the point 100 units ahead along the course.
                        // The point is computed once, so it does not move with the player
                        // afterwards.
                        var v = PlayerContext.S.FreeSpacePlayer.Position + Useful.RotateBy(PlayerContext.S.FreeSpacePlayer.Course, forwardDirAngle * Mathf.Deg2Rad) * forwardDist;
                        ActionScreenCamera.S.StayAtPointPoint = v;
                        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.StayAtPoint;
                        ActionScreenCamera.S.OnTargetSwitchScaledSpeed(accScale, maxSpeed);
                    }
                })
                .RunImmediate();
        }
    }
}
