/*
 * Forces the given consumable and amount into the player's belts, then saves both the attack and
 * defence belt configs. On the mining or battle screen it also refreshes the battle mode
 * controller so its view reflects the change.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    class InstallConsumableAction : Action
    {
        private int itemId;
        private int amount;
        public InstallConsumableAction(JToken t)
        {
            itemId = (int)t["window.items.number.1"]["id"];
            amount = (int)t["input.number.1"];
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.ForceAutoSetToBelt(itemId, amount);

            PlayerContext.S.AttackBelt.SaveConfig();
            PlayerContext.S.DefenceBelt.SaveConfig();
            if (PlayerContext.S.CurrentScreen == GameScreen.Mining || PlayerContext.S.CurrentScreen == GameScreen.Battle)
                BattleModeController.Instance.UpdateData();
        }
    }
}
