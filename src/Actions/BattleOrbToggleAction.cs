/*
 * First auto-fills the battle orb, then stores the enabled flag. When a battle mode controller
 * exists, its modules button is synced so the UI matches the flag.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class BattleOrbToggleAction : Action
    {
        private bool isEnabled;
        
        public BattleOrbToggleAction(bool isEnabled)
        {
            this.isEnabled = isEnabled;
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.AutoSetBattleOrb();

            PlayerContext.S.IsBattleOrbEnabled = isEnabled;

            if (BattleModeController.Instance != null)
            {
                BattleModeController.Instance.View.ModulesButton.Checked = isEnabled;
            }
        }
    }
}
