/*
 * Installs the first inventory item with the configured template into the slot picked by the
 * fitting controller, provided the install check passes.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    class InstallItemAction : Action
    {
        private int itemId;
        public InstallItemAction(JToken t)
        {
            itemId = (int)t["window.items.number.1"]["id"];
        }

        public override void Execute(GameEvent source)
        {
            Item item = PlayerContext.S.Inventory.Items.FirstOrDefault(a => a.TemplateID == itemId);
            // If no such item is in the inventory, nothing is installed.
            if (item == null)
                return;

            int? installId = FittingModeControler.SelectInvIdForItemToInstall(item, false);

            if (FittingModeControler.CheckCanInstallItem(item, installId))
            {
                // An occupied slot is emptied first, so the new item replaces the old one.
                if (PlayerContext.S.ShipSlots[installId.Value] != null)
                {
                    PlayerContext.S.RemoveItemFromShip(installId.Value);
                }
                PlayerContext.S.InstallItemToShipWithReport(installId.Value, item.Bag);

                // In free space the visual ship is rebuilt so the new fitting is visible.
                if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
                    PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer);
            }
        }
    }
}
