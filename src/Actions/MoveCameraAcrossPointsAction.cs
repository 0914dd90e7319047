/*
 * Reads camera-flight settings and a list of waypoints from an editor JSON token. On execute,
 * after the configured delay, it hands them to the action-screen camera's FlyAcrossPoints.
 */
using Events;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveCameraAcrossPointsAction : Action
    {
        public MoveCameraAcrossPointsAction(JToken t)
        {
            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
            // The data stores the speed scale as a percentage, so 50 becomes a factor of 0.5.
            accScale = t["input.number.speedscale.1"].ValueDefaultIfNull<float>() * 0.01f;
            // 10000 is passed as the fallback maximum speed.
            maxSpeed = t["input.number.speed.1"].ValueDefaultIfNullOrZero(10000f);
            switchDistance = t["input.number.dist.1"].ValueDefaultIfNull<float>();
            // Each array element supplies x and y, which become one Vector2 point, and the data's
            // element order is kept.
            points = ((JArray)t["arr.special.1"]).Select(a => new Vector2((float)a["input.number.x.1"], (float)a["input.number.y.1"])).ToArray();
        }

        private float delay;
        private float accScale;
        private float maxSpeed;
        private float switchDistance;
        private Vector2[] points;

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(delay)
                .Do(() =>
                {
                    ActionScreenCamera.S.FlyAcrossPoints(accScale, maxSpeed, switchDistance, points);
                })
                .RunImmediate();
        }
    }
}
