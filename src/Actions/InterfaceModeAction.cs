/*
 * Replaces the player's tutorial interface state with a new one built from the state given at
 * construction.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class InterfaceModeAction : Action
    {
        TutorialInterfaceState.States state;
        public InterfaceModeAction(TutorialInterfaceState.States state)
        {
            this.state = state;
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.TutorialInterfaceState = new TutorialInterfaceState(state);
        }
    }
}
