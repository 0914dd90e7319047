/*
 * Stores the area id from the data as the player's default destination for when the galaxy map
 * opens.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class SetDefaultDestOnGalaxyMapAction : Action
    {
        public SetDefaultDestOnGalaxyMapAction(JToken t)
        {
            locId = t["window.areas.number.1"]["id"].Value<int>();
        }

        private int locId;

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.DefaultDestIDOnGalaxyOpen = locId;
        }
    }
}
