/*
 * Sets the player's auto-save disabled flag to the value fixed at construction each time the
 * action executes.
 */
using System;
using Data;

namespace Actions
{
    public class ToggleAutoSaveAction : Action
    {
        private bool isDisabled;

        public ToggleAutoSaveAction(bool isDisabled)
        {
            this.isDisabled = isDisabled;
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.IsAutoSaveDisabled = isDisabled;
        }
    }
}
