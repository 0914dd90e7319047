/*
 * A task to sell a commodity at one station, built on CountTask, which supplies Count. The
 * commodity and the station come from editor JSON or the constructor. The icon and background
 * resolve the commodity to an item through editor data. Arrows and target areas come from the
 * station trait, and Show opens the stock market when the player is docked there. The show button
 * appears only while the ship carries at least Count of the item.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Events.TaskStaticInfos
{
    public class TradeSellItems : CountTask
    {
        public GoToObjectTrait Object;
        public int CommodityID;

        public TradeSellItems()
        { }

        public TradeSellItems(int commodityId, int amount, ObjectTypeAndId sellObject)
        {
            this.CommodityID = commodityId;
            // Count is inherited from CountTask.
            this.Count = amount;
            // Only the trait's Object is set. Its other members keep their defaults.
            Object = new GoToObjectTrait()
            {
                Object = sellObject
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

        public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
        {
            // Only the first entry of the produce array is used.
            CommodityID = obj["arr.window.produce.number.1"][0]["id"].Value<int>();
            Object = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.None);
        }
    

    public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            Object.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return Object.TargetObjectsWithAreas;

        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {

            // No screen check here. Only the station type and template id are compared.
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
                // Docked at the target, so the stock market opens, which is where selling takes
                // place.
                TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.STOCK_MARKET);
            }

        }

        public override bool HasShowButton(TaskProgress progress)
        {
            // The button shows only when enough is on board to sell. For example, with Count 10
            // and 6 on board it is hidden, and with 10 or more it is shown.
            return ItemUtility.CountItems
                (Data.EditorParsedData.S.Commodities[CommodityID].ItemID, ItemUtility.CountItemsLocation.AllOnBoard) >= Count;
        }
    }
}
