/*
 * After a configurable delay, points the camera at the first loot object in free space and sets it
 * to follow that object.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveCameraToLootAction : Action
    {
        public MoveCameraToLootAction(JToken t)
        {
            this.delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
            // Percentage in the data becomes a factor, so 100 becomes 1.
            this.speedScale = t["input.number.speedscale.1"].ValueDefaultIfNull<float>() * 0.01f;
        }

        private float delay;
        private float speedScale;

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(delay)
                .Do(() =>
                {
                    var firstLoot = FreeSpaceLevel.S.Loot.FirstOrDefault();
                    // With no loot present, the camera is left as it was.
                    if (firstLoot != null)
                    {
                        ActionScreenCamera.S.Target = firstLoot;
                        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObject;
                        // Unlike the other camera actions, this one calls the plain OnTargetSwitch
                        // and not the scaled-speed variant.
                        ActionScreenCamera.S.OnTargetSwitch();
                    }
                })
                .RunImmediate();
        }
    }
}
