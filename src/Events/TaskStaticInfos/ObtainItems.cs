/*
 * A condition task that is complete once enough copies of one item are anywhere on board. The
 * template ID comes from AdditionalDeserialize, and Count and the install-suggestion flag come
 * from mapped JSON keys. Show opens the store with that item selected. The price to buy completion
 * scales with how many copies are still missing, and BuyCompletion adds exactly those copies after
 * the base purchase succeeds.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Events.TaskStaticInfos
{
    public class ObtainItems : TaskStaticInfo
    {
        [JsonProperty("input.number.1")]
        public int Count { get; private set; }
        /// <summary>
        /// When true, Show passes the item ID to the fitting screen as one it should not suggest
        /// installing after a purchase.
        /// </summary>
        [JsonProperty("input.bool.1")]
        public bool ShouldntSuggestInstallOnBuy { get; private set; }
        public int ItemTemplateID { get; private set; }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                var eqi = ItemUtility.ItemReferences[ItemTemplateID];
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

        /// <summary>
        /// Counts every copy on board, not only the fitted ones as InstallItems does.
        /// </summary>
        int currentItemsCount { get { return ItemUtility.CountItems(ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard); } }

        /// <summary>
        /// Marks the task as checked against live state through IsConditionTaskCompleted.
        /// </summary>
        public override bool IsConditionTask
        {
            get
            {
                return true;
            }
        }

        public override bool IsConditionTaskCompleted(TaskProgress progress)
        {
            return currentItemsCount >= Count;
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
                // Caps the shown count at the target, so four owned copies with Count 2 reads "2 /
                // 2".
                return Math.Min(currentItemsCount, Count) + " / " + Count;
            }
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            return false;
        }

        public override void Show(TaskProgress progress)
        {
            if (ShouldntSuggestInstallOnBuy)
            {
                // Set only when the flag is true.
                FittingModeControler.Instance.ShouldntSuggestInstallOnBuyID = ItemTemplateID;
            }
            FittingModeControler.Instance.RequestedSelectedItem = ItemUtility.ItemReferences[ItemTemplateID];
            FittingModeControler.Instance.RequestedSelectedFilter = new Func<object[], object>(f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(ItemTemplateID))));
            UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
        }

        private int AmountNeededForCompletion
        {
            // Clamped at zero, so holding more copies than Count never gives a negative amount.
            get { return Math.Max(0, Count - ItemUtility.CountItems(ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard)); }
        }

        public override int GetBuyCompletionPrice(TaskProgress progress)
        {
            // Gives the share of MoneyForCompletion for the missing copies. For example, 100 money
            // with Count 3 and 1 owned gives 100*2/3 = 66.67.
            var priceF = (float)(MoneyForCompletion * AmountNeededForCompletion) / (float)Count;
            // Zero stays 0, values below 1 are raised to 1, and the rest are floored, so 66.67
            // becomes 66 and 0.33 becomes 1.
            return priceF == 0 ? 0 : priceF < 1 ? 1 : Mathf.FloorToInt(priceF);
        }

        public override bool BuyCompletion(int price, TaskProgress progress)
        {
            if (base.BuyCompletion(price, progress))
            {
                // Grants only the missing copies, and only after the base purchase has succeeded.
                PlayerContext.S.Inventory.AddItem(ItemUtility.CreateItemsForPlayer(ItemTemplateID, AmountNeededForCompletion), true);
                return true;
            }
            return false;
        }
    }

}
