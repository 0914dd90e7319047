/*
 * Makes the player hold a distance band from an NPC fleet. This starts once no windows are open
 * and the fleet is alive.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class PlayerKeepDistanceAction : Action
    {
        public PlayerKeepDistanceAction(JToken t)
        {
            MinDistance = t["input.number.min.1"].Value<float>();
            MaxDistance = t["input.number.max.1"].ValueDefaultIfNull<float>();
            // A zero maximum falls back to 10% above the minimum, so a minimum of 200 gives a
            // maximum of 220.
            if (MaxDistance == 0)
            {
                MaxDistance = MinDistance * 1.1f;
            }

            FleetTemplateID = t["window.npcFleet.number.1"]["id"].Value<int>();
        }

        public int FleetTemplateID { get; private set; }
        public float MinDistance { get; private set; }
        public float MaxDistance { get; private set; }

        public override void Execute(GameEvent source)
        {
            // First throws if no fleet has this template id when Execute runs.
            var fleet = FreeSpaceLevel.S.Fleets.First(a => a.TemplateID == FleetTemplateID);

            new Async()
                .Wait(() => !WindowManager.HasWindows && fleet.IsAlive)
                .Do(() => PlayerContext.S.FreeSpacePlayer.KeepDistanceFrom(fleet, MinDistance, MaxDistance))
                .Run();
        }
    }
}
