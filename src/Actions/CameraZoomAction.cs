/*
 * After an optional delay, animates the action-screen camera distance toward its initial distance
 * plus the configured zoom offset. Each frame it moves by speed times frame delta, repeating until
 * the distance equals the target. Missing JSON values fall back to the type default.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
    public class CameraZoomAction : Action
    {
        private float delay;
        private float speed;
        private float zoom;

        public CameraZoomAction(JToken t)
        {
            zoom = t["input.number.zoom.1"].ValueDefaultIfNull<float>();
            speed = t["input.number.speed.1"].ValueDefaultIfNull<float>();
            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
        }

        public override void Execute(GameEvent source)
        {
            new Async().Wait(delay).Do(() =>
            {
                if (ActionScreenCamera.S == null) return;

                // Only one zoom animation runs at a time; an earlier one is disposed so two loops
                // don't both drive Distance.
                if (ActionScreenCamera.S.ZoomingAnimation != null) ActionScreenCamera.S.ZoomingAnimation.Dispose();

                // The target is relative to the initial distance; for example, initial 10 and zoom
                // -3 give 7.
                float targetZoom = ActionScreenCamera.S.initialDistance + zoom;
                ActionScreenCamera.S.ZoomingAnimation = new Async().Repeat(() => new Async().Do(() =>
                {
                    if (ActionScreenCamera.S.Distance < targetZoom)
                    {
                        // Min and Max clamp the final step so it lands on the target exactly,
                        // which is what ends the repeat condition.
                        ActionScreenCamera.S.Distance = Mathf.Min(targetZoom, ActionScreenCamera.S.Distance + SpaceTime.deltaTime * speed);
                    }
                    else
                    {
                        ActionScreenCamera.S.Distance = Mathf.Max(targetZoom, ActionScreenCamera.S.Distance - SpaceTime.deltaTime * speed);
                    }
                }), () => ActionScreenCamera.S.Distance != targetZoom).Run();
            }).RunImmediate();
        }
    }
}
