/*
 * A two-leg trade task: buy Amount of a commodity at BuyObject, then sell it at SellObject.
 * CreateProgress makes a TradeItemsProgress whose AllBought flag chooses the active leg, and
 * arrows, target areas and the leave-station check all switch on it. These methods cast the
 * progress, so they need a TradeItemsProgress. IsGenerallyPossibleToComplete checks supply, demand
 * and timing in TradeManager data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System;

namespace Events.TaskStaticInfos
{
    public class TradeItems : TaskStaticInfo
    {
        
        /// <summary>
        /// Each trait holds a station in Object. IsGenerallyPossibleToComplete matches sales points
        /// against these.
        /// </summary>
        public GoToObjectTrait BuyObject, SellObject;

        public int CommodityID;

        /// <summary>
        /// Bound by Json.NET from the attribute. AdditionalDeserialize reads only the commodity and
        /// the two stations.
        /// </summary>
        [JsonProperty("input.number.1")]
        public int Amount;

        public TradeItems()
        { 
        }

        public TradeItems(int commodityId, int amount, ObjectTypeAndId buyObject, ObjectTypeAndId sellObject)
        {
            this.CommodityID = commodityId;
            this.Amount = amount;
            BuyObject = new GoToObjectTrait()
            {
                Object = buyObject
            };
            SellObject = new GoToObjectTrait()
            {
                Object = sellObject
            };
        }

        public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
        {
            CommodityID = obj["arr.window.produce.number.1"][0]["id"].Value<int>();

            BuyObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.None);
            SellObject = new GoToObjectTrait(obj["special.2"], GoToObjectTrait.ItemDeliveryType.None);

        }

        public override TaskProgress CreateProgress()
        {
            // Provides the progress type that the casts in the methods below rely on.
            return new TradeItemsProgress(this);
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            var p = (TradeItemsProgress)progress;
            if (p.AllBought)
            {
                SellObject.AddArrows(list);
            }
            else
            {
                BuyObject.AddArrows(list);
            }
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            var p = (TradeItemsProgress)progress;
            if (p.AllBought)
            {
                return SellObject.TargetObjectsWithAreas;
            }
            else
            {
                return BuyObject.TargetObjectsWithAreas;
            }
        }

        public override bool IsGenerallyPossibleToComplete(GameEventStaticInfo eventInfo)
        {
            // Shared test for supply and demand: same commodity, with at least Amount available.
            Func<SalesPoint.CommonCommodityParams, bool> source = a => a.CommodityID == CommodityID && a.Amount >= Amount;
            // sellPlace is the sales point at BuyObject and buyPlace the one at SellObject. First
            // throws if no sales point matches.
            var sellPlace = TradeManager.S.SalesPoints.First(a => a.I.Object == this.BuyObject.Object);
            var buyPlace = TradeManager.S.SalesPoints.First(a => a.I.Object == this.SellObject.Object);

            var sourceOk = sellPlace.Supply.Any(source);

            // Only demand entries of type CommonCommodityParams are tested.
            var demandOk = buyPlace.Demand.OfType<SalesPoint.CommonCommodityParams>().Any(source);

            // The minutes until the next stock update must exceed ContractDuration plus the
            // minutes until the next contract list refresh. For example, an update in 120, a
            // duration of 60 and a refresh in 30 gives 120 > 90, so the check passes.
            var timeOk = (TradeManager.S.NextStockUpdate - DateTime.UtcNow).TotalMinutes
                         > eventInfo.ContractDuration
                         + (EventsManager.S.Contracts.NextContractsListRefresh
                         - DateTime.UtcNow).TotalMinutes;

            return sourceOk && demandOk && timeOk; 
        }


        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            var p = (TradeItemsProgress)progress;
            // After everything is bought, the sell station is the one to compare.
            var loc = p.AllBought ? this.SellObject.Object : this.BuyObject.Object;

            return loc.Type != TradingWindow.Instance.Station.Type || loc.TemplateID != TradingWindow.Instance.Station.TemplateID;
        }

        public override void Show(TaskProgress progress)
        {
            // The stock market opens only at the current leg's target station.
            if (PlayerContext.S.CurrentScreen != GameScreen.Station || ShouldLeaveStationOnShow(progress))
            {
                // The screen test comes first, so ShouldLeaveStationOnShow and its progress cast
                // run only when the player is on the station screen.
                base.Show(progress);
            }
            else
            {
                TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.STOCK_MARKET);
            }
        }
    }
}
