/*
 * Sets whether fuel regeneration is disabled; disabling also drops the fuel level to zero, while
 * enabling leaves the current level unchanged.
 */
using System;
using Data;

namespace Actions
{
    public class ToggleFuelRestoreAction : Action
    {
        private bool disable;

        public ToggleFuelRestoreAction(bool disable)
        {
            this.disable = disable;
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.FuelRegenDisabled = disable;
            if (disable)
                PlayerContext.S.FuelLevel = 0;
        }
    }
}
