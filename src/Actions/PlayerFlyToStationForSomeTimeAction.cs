/*
 * Tells the player's free-space ship to fly to a station for a time that is read from the data and
 * passed on unchanged.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class PlayerFlyToStationForSomeTimeAction : Action
    {
        public PlayerFlyToStationForSomeTimeAction(JToken t)
        {
            time = t["input.number.1"].Value<float>();
        }

        private float time;

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.FreeSpacePlayer.FlyToStationForSomeTime(time);
        }
    }
}
