/*
 * Saves the game to disk. With the flag set it saves at once; otherwise it waits until the player
 * is in free space with no windows open and no UI transition running.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class SaveGameAction : Action
    {
        public SaveGameAction(JToken t)
        {
            isImmediate = t["input.bool.1"].ValueDefaultIfNull<bool>();
        }

        private bool isImmediate;

        public override void Execute(GameEvent source)
        {
            if (isImmediate)
            {
                PlayerContext.S.SaveToDisk(true);
            }
            else
            {
                new Async()
                    .Wait(() => PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress)
                    .Do(() => PlayerContext.S.SaveToDisk(true))
                    .Run();
            }
        }
    }
}
