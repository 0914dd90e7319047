/*
 * Stores the camera-locked flag given at construction on the player context and logs the new
 * value.
 */
using System;

namespace Actions
{
    public class CameraModeAction : Action
    {
        private bool isLocked;
        public CameraModeAction(bool isLocked)
        {
            this.isLocked = isLocked;
        }

        public override void Execute(GameEvent source)
        {
            Log.Print("Camera locked: " + isLocked);

            PlayerContext.S.IsCameraLocked = isLocked;
        }
    }
}
