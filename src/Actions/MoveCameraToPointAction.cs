/*
 * Reads a fixed point from the data. After a delay, it sends the camera to stay at that point with
 * the scaled speed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
    public class MoveCameraToPointAction : Action
    {
        public MoveCameraToPointAction(JToken t)
        {
            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
            // Percentage in the data becomes a factor, so 200 becomes 2.
            accScale = t["input.number.speedscale.1"].ValueDefaultIfNull<float>() * 0.01f;
            maxSpeed = t["input.number.speed.1"].ValueDefaultIfNullOrZero(10000f);

            // Unlike the speed settings, the coordinates are read by a direct cast with no
            // fallback value.
            point = new Vector2(
                    (float)t["input.number.posx.1"],
                    (float)t["input.number.posy.1"]);
        }

        private float delay;
        private float accScale;
        private float maxSpeed;

        private Vector2 point;

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(delay)
                .Do(() =>
                {
                    ActionScreenCamera.S.StayAtPointPoint = point;
                    ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.StayAtPoint;
                    ActionScreenCamera.S.OnTargetSwitchScaledSpeed(accScale, maxSpeed);
                })
                .RunImmediate();
        }
    }
}
