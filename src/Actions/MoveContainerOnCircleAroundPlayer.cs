/*
 * Teleports a container, found by template id, to a random spot on a circle around the player. The
 * circle's radius comes from the data, and the move happens once the container is alive.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveContainerOnCircleAroundPlayer : Action
    {
        public MoveContainerOnCircleAroundPlayer(JToken t)
        {
            ContTemplateID = (int)t["window.containers.number.1"]["id"];
            Distance = t["input.number.1"].Value<int>();
        }

        public int ContTemplateID { get; private set; }
        public float Distance { get; private set; }

        public override void Execute(GameEvent source)
        {
            // Single throws unless exactly one container has this template id when Execute runs.
            var cont = FreeSpaceLevel.S.Containers.Single(a => a.TemplateID == ContTemplateID);

            new Async()
                .Wait(() => cont.IsAlive)
                .Do(() =>
                {
                    // The player's position is read when the step runs, not when Execute is
                    // called. For example, Distance 300 puts the container 300 units from the
                    // player.
                    var pos = PlayerContext.S.FreeSpacePlayer.Position +
                        Useful.RandomVector2OnUnitCircle() * Distance;

                    cont.SetPosition(pos.x, pos.y);
                    // If the camera is following this container, it is told that its target has
                    // moved.
                    if (ActionScreenCamera.S.Target == cont)
                    {
                        ActionScreenCamera.S.OnTargetSwitch();
                    }
                })
                .Run();
        }
    }
}
