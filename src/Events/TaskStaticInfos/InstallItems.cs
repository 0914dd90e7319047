/*
 * Decides whether the player has fitted enough copies of one item, and shows that item in the
 * fitting screen. The item's template ID is read from the task JSON in AdditionalDeserialize,
 * while Count is filled from its mapped JSON key. Progress, completion, icon and background are
 * all worked out from that ID. Show then opens the screen in equipment mode when the item is
 * already in the inventory, or in store mode when it is not.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    class InstallItems : TaskStaticInfo
    {
        /// <summary>
        /// Target number of copies, taken from the "input.number.1" key of the task JSON.
        /// </summary>
        [JsonProperty("input.number.1")]
        public int Count { get; private set; }
        public int ItemTemplateID { get; private set; }

        /// <summary>
        /// Counted again on every read, and only counts copies that are equipped or on the attack
        /// or defence belt. Copies that sit in the inventory do not count toward the task.
        /// </summary>
        int currentItemsCount { get { return ItemUtility.CountItems(ItemTemplateID, ItemUtility.CountItemsLocation.Equipped | ItemUtility.CountItemsLocation.AttackBelt | ItemUtility.CountItemsLocation.DefenceBelt); } }

        public override bool IsConditionTaskCompleted(TaskProgress progress)
        {
            return currentItemsCount >= Count;
        }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                var eqi = ItemUtility.ItemReferences[ItemTemplateID];
                // Stays EQUIPMENT_COMMON when the item's quality is not one of the three cases
                // below.
                var bgState = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;
                switch (eqi.Quality)
                {
                    case ItemQuality.Advanced:
                        bgState = eqi.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED : QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED;
                        break;
                    case ItemQuality.Common:
                        bgState = eqi.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON : QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
                        break;
                    case ItemQuality.Rare:
                        bgState = eqi.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE : QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE;
                        break;
                }
                return bgState;
            }
        }

        public override string IconName
        {
            get
            {
                return ItemUtility.ItemReferences[ItemTemplateID].Icon;
            }
        }

        //We're going to conjur up our initializers out of the aether.
        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Reads "id" from a nested object, so that nested object must be present in the task
            // JSON.
            ItemTemplateID = (int)obj["window.items.number.1"]["id"];
        }

        public override string TaskProgress
        {
            get
            {
                 // Caps the shown count at the target, so five fitted copies with Count 3 reads "3
                 // / 3".
                 return Math.Min(currentItemsCount, Count) + " / " + Count;
            }
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            return false;
        }

        public override void Show(TaskProgress progress)
        {
            var item = ItemUtility.ItemReferences[ItemTemplateID];
            // Owning the item means it only needs fitting, so this branch opens equipment mode;
            // otherwise the store is opened so the item can be bought.
            if (PlayerContext.S.Inventory.Items.Any(a => a.TemplateID == ItemTemplateID))
            {
                FittingModeControler.Instance.RequestedSelectedItem = item;
                // The filter returns the first fitting whose item group matches the item's group,
                // or null when none matches.
                FittingModeControler.Instance.RequestedSelectedFilter = new Func<object[], object>(a => a.Cast<FittingTypes.Fitting>().FirstOrDefault(b => FittingTypes.GetItemGroup(b).Group == item.Group));
                UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.EQUIPMENT);
            }
            else
            {
                FittingModeControler.Instance.RequestedSelectedItem = item;
                // The filter picks the first non-Special item filter whose entries include this
                // template, or null when there is none.
                FittingModeControler.Instance.RequestedSelectedFilter = new Func<object[], object>(f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(ItemTemplateID))));
                UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
            }
        }
    }
}
