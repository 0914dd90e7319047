/*
 * Waits until no windows are open, then one more frame, before the free-space player flies to a
 * station and docks.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class DockToStationAction : Action
    {
        public override void Execute(GameEvent source)
        {
            new Async().Wait(() => !WindowManager.HasWindows)
                       .WaitFrames(1)
                       .Do(() =>
                           {
                               PlayerContext.S.FreeSpacePlayer.FlyAndDockToStation(true);
                           })
                       .Run();
        }
    }
}
