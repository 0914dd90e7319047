/*
 * Starts the player patrolling an area once no windows are open.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class PlayerPatrolAction : Action
    {
        public PlayerPatrolAction(JToken t)
        {
            // The two numbers are passed unchanged as the minimum and maximum distance.
            MinDistance = t["input.number.1"].Value<float>();
            MaxDistance = t["input.number.2"].Value<float>();
        }

        public float MinDistance { get; private set; }
        public float MaxDistance { get; private set; }

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(() => !WindowManager.HasWindows)
                .Do(() => PlayerContext.S.FreeSpacePlayer.PatrolArea(MinDistance, MaxDistance))
                .Run();
        }
    }
}
