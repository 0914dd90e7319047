/*
 * A task to buy a commodity, complete once the ship holds at least Count of the commodity's item
 * anywhere on board. AdditionalDeserialize reads CommodityID and the target station from editor
 * JSON, while Json.NET binds Count from its attribute. The constructor sets all three directly.
 * The icon, background and progress text resolve the commodity to an item through editor data and
 * ItemUtility. Show opens the stock market when the player is docked at the target station, and
 * otherwise navigates through the base class.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class TradeBuyItems : TaskStaticInfo
    {
        /// <summary>
        /// The private setter can still be filled by Json.NET because of the JsonProperty
        /// attribute.
        /// </summary>
        [JsonProperty("input.number.1")]
        public int Count { get; private set; }

        public int CommodityID;
        public GoToObjectTrait Object;

        public TradeBuyItems()
        { }

        public TradeBuyItems(int commodityId, int amount, ObjectTypeAndId buyObject)
        {
            this.CommodityID = commodityId;
            this.Count = amount;
            // Only the trait's Object is set. Its other members keep their defaults.
            Object = new GoToObjectTrait()
            {
                Object = buyObject
            };
        }
        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                // Two lookups: commodity id to item id through editor data, then item id to item
                // reference.
                var item = ItemUtility.ItemReferences[Data.EditorParsedData.S.Commodities[CommodityID].ItemID];

                // The fallback when the quality is none of the handled values.
                var state = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;

                switch (item.Quality)
                {
                    case ItemQuality.Advanced:
                        state = item.IsEquipmentIcon
                                    ? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED
                                    : QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED;
                        break;
                    case ItemQuality.Common:
                        state = item.IsEquipmentIcon
                                    ? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON
                                    : QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
                        break;
                    case ItemQuality.Rare:
                        state = item.IsEquipmentIcon
                                    ? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE
                                    : QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE;
                        break;
                }

                return state;
            }
        }

        public override string IconName
        {
            get
            {
                return ItemUtility.ItemReferences[Data.EditorParsedData.S.Commodities[CommodityID].ItemID].Icon;
            }
        }

        /// <summary>
        /// Recounted on every read, including items that were on board before the task began.
        /// </summary>
        int currentItemsCount
        {
            get
            {
                return ItemUtility.CountItems(Data.EditorParsedData.S.Commodities[CommodityID].ItemID,
                    ItemUtility.CountItemsLocation.AllOnBoard);
            }
        }

        public override bool IsConditionTask
        {
            get { return true; }
        }

        public override bool IsConditionTaskCompleted(TaskProgress progress)
        {
            // For example, with Count 10: 9 on board is incomplete and 10 or more is complete.
            return currentItemsCount >= Count;
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Only the first entry of the produce array is used.
            CommodityID = obj["arr.window.produce.number.1"][0]["id"].Value<int>();

            this.Object = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.None);
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            Object.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return Object.TargetObjectsWithAreas;
        }

        public override string TaskProgress
        {
            get
            {
                // Min caps the shown value. With Count 10, having 14 on board shows "10 / 10" and
                // having 3 shows "3 / 10".
                return Math.Min(currentItemsCount, Count) + " / " + Count;
            }
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            // Compares the target with the trading window's station without checking the current
            // screen.
            var loc = this.Object.Object;

            return loc.Type != TradingWindow.Instance.Station.Type || loc.TemplateID != TradingWindow.Instance.Station.TemplateID;
        }

        public override void Show(TaskProgress progress)
        {
            var loc = this.Object.Object;

            if ((PlayerContext.S.CurrentScreen != GameScreen.Station) ||
                (loc.Type != TradingWindow.Instance.Station.Type) ||
                (loc.TemplateID != TradingWindow.Instance.Station.TemplateID))
            {
                base.Show(progress);
            }
            else
            {
                // Opens the stock market rather than station mode, where buying takes place.
                TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.STOCK_MARKET);
            }

        }


    }
}
