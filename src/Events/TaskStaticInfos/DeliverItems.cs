/*
 * Asks the player to carry an item to a target object, optionally speaking with an NPC there. Item
 * needs come from a gather-items trait, and the destination comes from the GoToObject base. The
 * optional dialog trait decides whether the icon shows the NPC or the item. It also decides
 * whether the icon background is the quest style or follows the item's quality.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class DeliverItems : GoToObject, IHasTrait<GatherItemsTrait>, IHasTrait<DialogTrait>
    {
        GatherItemsTrait items;
        DialogTrait dialog;
        /// <summary>
        /// Controls whether TaskProgress returns an "x / y" label or null.
        /// </summary>
        bool shouldShowProgress;

        public DeliverItems()
        {
        }

        public DeliverItems(GatherItemsTrait items, GoToObjectTrait deliverObject, int npcId)
        {
            this.items = items;
            this.ObjectToGo = deliverObject;
            // This constructor always creates a dialog, so tasks built this way show the NPC icon
            // and quest background.
            this.dialog = DialogTrait.Empty(npcId);
        }

        GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait { get { return items; } }
        DialogTrait IHasTrait<DialogTrait>.Trait { get { return dialog; } }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                // With a dialog the background is QUEST; otherwise it follows item quality and
                // whether the item uses an equipment icon.
                if (dialog != null)
                    return QuestWindowTask.IconBackgroundState.QUEST;
                Item item = ItemUtility.ItemReferences[items.ItemTemplateID];
                // Qualities other than Common, Advanced and Rare keep this equipment-common
                // default.
                var setState = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;
                switch (item.Quality)
                {
                    case ItemQuality.Advanced:
                        setState = item.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED : QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED;
                        break;
                    case ItemQuality.Common:
                        setState = item.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON : QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
                        break;
                    case ItemQuality.Rare:
                        setState = item.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE : QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE;
                        break;
                }
                return setState;
            }
        }

        public override string IconName
        {
            get
            {
                try
                {
                    // Order: dialog NPC icon, then the target NPC's icon when the object is an
                    // NPC, else the item icon.
                    if (dialog != null)
                        return Data.EditorParsedData.S.NPCs[dialog.NPCID].Icon;
                    return ObjectToGo.Object.Type == ObjectTypes.NPC ?
                     Data.EditorParsedData.S.NPCs[ObjectToGo.Object.TemplateID].Icon :
                     ItemUtility.ItemReferences[items.ItemTemplateID].Icon;
                }
                catch (Exception)
                {
                    // Any lookup failure is logged and replaced by the base icon.
                    Log.PrintError("No icon");
                    return base.IconName;
                }
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Runs the GoToObject deserialization first, and ObjectToGo is read right after it.
            base.AdditionalDeserialize(ser, obj);
            int itemTemplateId = (int)obj["window.items.number.1"]["id"];
            int amount = (int)obj["input.number.1"];

            items = new GatherItemsTrait(itemTemplateId, amount, 0.0f, null, false);
            // Marks the delivery as coming from the player's inventory.
            ObjectToGo.ItemsDeliveryType = GoToObjectTrait.ItemDeliveryType.DeliverFromInventory;

            // The dialog is built only when an NPC key is present, with its content read from
            // "arr.special.1".
            if (obj["window.npcs.number.1"] != null)
                dialog = new DialogTrait((int)obj["window.npcs.number.1"]["id"], obj["arr.special.1"], ser);

            shouldShowProgress = obj["input.bool.1"].ValueDefaultIfNull<bool>();
        }

        public override bool HasShowButton(TaskProgress pr)
        {
            // Counts all on-board items, not only the inventory that TaskProgress counts.
            bool hasNeededItems = ItemUtility.CountItems(items.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard) >= (int)items.Amount;
            return hasNeededItems;
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            // No leaving is needed only when on the station screen at the destination's location,
            // matched by template ID and type.
            bool something = PlayerContext.S.CurrentScreen == GameScreen.Station &&
                TradingWindow.Instance.Station.TemplateID == ObjectToGo.LocationObject.TemplateID &&
                TradingWindow.Instance.Station.Type == ObjectToGo.LocationObject.Type;
            bool ret = !something;
            return ret;
        }

        public override int GetBuyCompletionPrice(TaskProgress progress)
        {
            // Pricing and completion are handed to the gather-items trait, with the money reward
            // passed in.
            return items.GetBuyCompletionPrice(MoneyForCompletion);
        }

        public override bool BuyCompletion(int price, TaskProgress progress)
        {
            if (base.BuyCompletion(price, progress))
            {
                items.BuyCompletion();
                return true;
            }
            return false;
        }

        public override string TaskProgress
        {
            get
            {
                // The inventory count is capped at Amount: 7 held of 5 needed shows "5 / 5".
                return shouldShowProgress 
                    ? Math.Min(ItemUtility.CountItems(items.ItemTemplateID, ItemUtility.CountItemsLocation.Inventory), 
                        items.Amount) + " / " + items.Amount 
                        : null;
            }
        }
    }
}
