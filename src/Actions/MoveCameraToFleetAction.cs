/*
 * Moves the action-screen camera onto an NPC fleet chosen by template id. Execute finds the fleet.
 * After the delay, and once the fleet is alive, it makes the fleet the camera target in
 * object-following mode with the scaled speed.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveCameraToFleetAction : Action
    {
        public MoveCameraToFleetAction(JToken t)
        {
            FleetID = t["window.npcFleet.number.1"]["id"].Value<int>();

            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
            // Percentage in the data becomes a factor, so 25 becomes 0.25.
            accScale = t["input.number.speedscale.1"].ValueDefaultIfNull<float>() * 0.01f;
            // 10000 is passed as the fallback maximum speed.
            maxSpeed = t["input.number.speed.1"].ValueDefaultIfNullOrZero(10000f);
        }

        public int FleetID { get; private set; }

        private float delay;
        private float accScale;
        private float maxSpeed;

        public override void Execute(GameEvent source)
        {
            NewFreeSpaceFleet f = FreeSpaceLevel.S.Fleets.FirstOrDefault(a => a.TemplateID == FleetID);

            // If no fleet has this template id, the action does nothing and nothing is queued.
            if (f != null)
            {
                new Async()
                    .Wait(delay)
                    .Wait(() => f.IsAlive)
                    .Do(() =>
                    {
                        ActionScreenCamera.S.Target = f;
                        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObject;
                        ActionScreenCamera.S.OnTargetSwitchScaledSpeed(accScale, maxSpeed);
                    })
                    .Run();
            }
        }
    }
}
