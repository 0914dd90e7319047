/*
 * Hyper-jumps the player into a free-space area, given either as an id or as the JSON area entry.
 * It waits until no windows are open and the dialog panel is missing or hidden. One frame later it
 * skips any dialog panel animation, and after another frame it flies into the area.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class HyperJumpAction : Action
    {
        public HyperJumpAction(int id)
        {
            AreaID = id;
        }

        public HyperJumpAction(JToken t)
        {
            AreaID = (int)t["window.areas.number.1"]["id"];
        }

        public int AreaID { get; private set; }

        public override void Execute(GameEvent source)
        {
            new Async().Wait(() => !WindowManager.HasWindows && (FreeSpaceModeController.Instance.DialogPanel == null || !FreeSpaceModeController.Instance.DialogPanel.Visible))
                       .WaitFrames(1)
                       .Do(() =>
                           {
                               if (FreeSpaceModeController.Instance.DialogPanel != null)
                               {
                                   FreeSpaceModeController.Instance.DialogPanel.SkipAnimation();
                               }
                           })
                       .WaitFrames(1)
                       .Do(() =>
                           {
                               PlayerContext.S.FlyIntoFreeSpace(AreaID, true, 0);
                           })
                       .Run();
        }
    }
}
