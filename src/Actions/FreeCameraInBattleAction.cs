/*
 * Sets the battle camera so it shows all ships in the current battle.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class FreeCameraInBattleAction : Action
    {
        public FreeCameraInBattleAction()
        {
        }

        public override void Execute(GameEvent source)
        {
            BattleInstance.S.SetCameraToAllShips();
        }
    }
}
