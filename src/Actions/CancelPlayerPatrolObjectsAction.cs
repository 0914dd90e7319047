/*
 * Cancels the free-space player's patrol objects, if there are any, when the action runs.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class CancelPlayerPatrolObjectsAction : Action
    {
        public CancelPlayerPatrolObjectsAction()
        {
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.FreeSpacePlayer.CancelPatrolObjectsIfPresent();
        }
    }
}
