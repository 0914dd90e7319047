/*
 * Removes every item with the configured template. Each matching inventory stack is emptied by its
 * full amount, then the first 20 ship slots are scanned and matching items removed. Finally,
 * inventory bags and references are repaired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class TakeAllItemsAction : Action
    {
        private int templateId;

        public TakeAllItemsAction(JToken t)
        {
            templateId = (int)t["window.items.number.1"]["id"];
        }

        public override void Execute(GameEvent source)
        {
            // remove from inventory
            var itemsToTake = PlayerContext.S.Inventory.Items.Where(a => a.TemplateID == templateId).ToArray();
            // The matches were copied to an array first, so emptying bags never alters the
            // sequence being iterated.
            foreach (Item itemToTake in itemsToTake)
            {
                itemToTake.Bag.Remove(itemToTake.Bag.Amount);
            }

            //remove from ship
            for (int i = 0; i < 20; i++)
            {
                if (PlayerContext.S.ShipSlots[i] != null && PlayerContext.S.ShipSlots[i].TemplateID == templateId)
                    PlayerContext.S.ShipSlots.RemoveItem(i);
            }

            PlayerContext.S.FixInventoryBagsAndReferences();
        }
    }
}
