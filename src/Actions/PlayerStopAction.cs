/*
 * After a delay, stops whatever the player's ship is doing and leaves it drifting.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class PlayerStopAction : Action
    {
        public PlayerStopAction(JToken t)
        {
            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
        }

        private float delay;

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(delay)
                .Do(() =>
                {
                    // The navigator and the object patrol are both cancelled before the ship is
                    // set to drift.
                    PlayerContext.S.FreeSpacePlayer.CancelActionNavigatorIfPresent();
                    PlayerContext.S.FreeSpacePlayer.CancelPatrolObjectsIfPresent();
                    PlayerContext.S.FreeSpacePlayer.SetToDrift();
                })
                .RunImmediate();
        }
    }
}
