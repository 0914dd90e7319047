/*
 * When enabled, registers this action as a permanent action for the source event's template; when
 * disabled, removes every permanent action of its type. Install, given a fleet id from the JSON
 * list, puts the best usable candidate from the inventory into the slot chosen for the first
 * listed item. It then rebuilds the visual ship.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class InstallItemBeforeFightAction : Action
    {
        private bool enable;
        private int[] itemIds;
        private int[] fleetIds;

        public InstallItemBeforeFightAction(JToken t, bool enable)
        {
            this.enable = enable;
            // The disabling form reads neither list, so itemIds and fleetIds stay null there.
            if (!enable) return;

            itemIds = ((JArray)t["arr.window.items.number.1"]).Select(a => (int)a["id"]).ToArray();
            fleetIds = ((JArray)t["arr.window.npcFleet.number.1"]).Select(a => (int)a["id"]).ToArray();
        }

        public override void Execute(GameEvent source)
        {
            if (enable)
            {
                EventsManager.S.PermanentActions.Add(new EventsManager.PermanentAction
                {
                    EventID = source.TemplateID,
                    ActionUUID = UUID,
                });
            }
            else
            {
                EventsManager.S.PermanentActions.RemoveAll(a => a.Action is InstallItemBeforeFightAction);
            }
        }

        public void Install(int fleetId)
        {
            if (!fleetIds.Contains(fleetId)) return;

            // The slot is chosen from the first listed item only, so every candidate goes into
            // that one slot.
            Item sampleItem = ItemUtility.ItemReferences[itemIds[0]];
            int id = FittingModeControler.SelectInvIdForItemToInstall(sampleItem, false).Value;
            Item oldItem = PlayerContext.S.ShipSlots[id];

            // If the slot already holds one of the listed items, nothing changes.
            if (oldItem != null && itemIds.Contains(PlayerContext.S.ShipSlots[id].TemplateID))
                return;

            // Each listed template maps to its first inventory item. Missing or unusable items are
            // dropped, and the highest Awesomeness wins; for example, 5 and 9 pick 9.
            Item installedItem = itemIds.Select(id2 => PlayerContext.S.Inventory.Items.FirstOrDefault(a => a.TemplateID == id2))
                .Where(a => a != null && (bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                .MaxBy(a => a.Awesomeness);

            if (installedItem != null)
            {
                // Any old item is removed before the chosen one is installed into the same slot.
                if (oldItem != null)
                    PlayerContext.S.RemoveItemFromShip(id);

                PlayerContext.S.InstallItemToShipWithReport(id, installedItem.Bag);
                PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer);
            }
        }
    }
}
