/*
 * Rolls and keeps a trading point's current offer: which commodities it sells, which commodities
 * and equipment it buys, and at what price and amount. Init must run first to attach static info
 * from parsed editor data by ID. CalcSupplyAndDemand then rebuilds Supply and Demand from that
 * info, the shops and the player's items. Buy and Sell lower an entry's amount, raise trade events
 * and save the player context. Commodity entries look up their static data lazily; equipment
 * entries look up items by item ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

[JsonObject(MemberSerialization.OptIn)]
public class SalesPoint {
	public SalesPoint() {
		InfoAvailableItemIDs = new List<int>();
	}
	public SalesPoint(int id) {
		ID = id;
		InfoAvailableItemIDs = new List<int>();
	}

	/// <summary>
	/// Not serialized, so it is null after loading until Init runs, and CalcSupplyAndDemand
	/// dereferences it.
	/// </summary>
	public SalesPointStaticInfo I { get; private set; }

	[JsonProperty]
	public int ID { get; set; }

	[JsonProperty]
	public List<CommonCommodityParams> Supply { get; private set; }
	[JsonProperty]
	public List<ICommodityParams> Demand { get; private set; }
	[JsonProperty]
	public List<int> InfoAvailableItemIDs { get; private set; }

	public void Init() {
		var I = Data.EditorParsedData.S.SalesPoints[ID];

		this.I = I;
	}

	public void CalcSupplyAndDemand() {
		var isSpecialSalesPoint = I.Object != null && I.ID == TradeSettings.S.SpecialSalesPointID;

		Supply = new List<CommonCommodityParams>();
		Demand = new List<ICommodityParams>();
		
		// Only entries whose item can be gained are pooled. The first MinSupplyCount picks are
		// weighted draws without replacement; every entry left over is then kept on its own roll,
		// e.g. Probability 0.3 passes when Random.value is at most 0.3.
		var supplyPool = new List<SalesPointStaticInfo.CommodityOrItemIDAndProbability>(I.Supply.Where(a => ItemUtility.ItemReferences[Data.EditorParsedData.S.Commodities[a.ID].ItemID].CanBeGained));
		for(int i = 0; i < I.MinSupplyCount; i++) {
			if(supplyPool.Count == 0) {
				break;
			}

			var deal = Useful.WeightedRandom(supplyPool, a => a.Probability);
			supplyPool.Remove(deal);
			Supply.Add(new CommonCommodityParams(deal.ID));
		}
		Supply.AddRange(supplyPool.Where(a => UnityEngine.Random.value <= a.Probability).Select(a => new CommonCommodityParams(a.ID)));

		
		// Commodities already in Supply are excluded, so one roll never both sells and buys the
		// same commodity.
		var demandPool = new List<SalesPointStaticInfo.CommodityOrItemIDAndProbability>(I.Demand.Where(a => !Supply.OfType<CommonCommodityParams>().Any(b => b.CommodityID == a.ID) && ItemUtility.ItemReferences[Data.EditorParsedData.S.Commodities[a.ID].ItemID].CanBeGained));
		for(int i = 0; i < I.MinDemandCount; i++) {
			if(demandPool.Count == 0) {
				break;
			}

			var deal = Useful.WeightedRandom(demandPool, a => a.Probability);
			demandPool.Remove(deal);
			Demand.Add(new CommonCommodityParams(deal.ID));
		}
		Demand.AddRange(demandPool
			.Where(a => UnityEngine.Random.value <= a.Probability)
			.Select(a => (ICommodityParams) new CommonCommodityParams(a.ID))
			);

		// Equipment already stocked by the shop whose first owner is this point's object is not
		// demanded here.
		var samePlaceShop = TradeManager.S.Shops.FirstOrDefault(a => a.I.Owners != null && a.I.Owners.Length > 0 && a.I.Owners[0] == I.Object);
		Demand.AddRange(I.DemandEquip.Where(a => (UnityEngine.Random.value <= a.Probability && (samePlaceShop == null || !samePlaceShop.Entries.ContainsKey(a.ID))) && ItemUtility.ItemReferences[a.ID].CanBeGained).Select(a => (ICommodityParams) new EquipCommodityParams(a.ID)));

		if(isSpecialSalesPoint) {
			// Order equip to buy
			var playerItemsIds = PlayerContext.S.Inventory.Items.Where(b => b.Price[0].Currency == Currency.Credits && b.IsEquipment).Select(a => a.TemplateID).Distinct().ToArray().Shuffle().Take(TradeSettings.S.SpecialSalesPointPlayerDemand);
			if(playerItemsIds.Count() < TradeSettings.S.SpecialSalesPointPlayerDemand) {
				var more = TradeSettings.S.SpecialSalesPointPlayerDemand - playerItemsIds.Count();
				
				var items = PlayerContext.S.StationStorage.Items.Concat(PlayerContext.S.ShipSlots.Items).Where(b => b.Price[0].Currency == Currency.Credits && b.IsEquipment && !playerItemsIds.Contains(b.TemplateID)).Select(a => a.TemplateID).Distinct();

				playerItemsIds = playerItemsIds.Concat(items.ToArray().Shuffle().Take(more));
			}

			var playerItems = playerItemsIds.Select(a => ItemUtility.ItemReferences[a]);

			// Main-shop equipment adds further demand, skipping IDs already taken from the player.
			var galacticItems = TradeManager.S.MainShop.Entries.Select(b => ItemUtility.ItemReferences[b.Value.TemplateID]).Where(b => b.Price[0].Currency == Currency.Credits && b.IsEquipment && !playerItemsIds.Contains(b.TemplateID)).ToArray().Shuffle().Take(TradeSettings.S.SpecialSalesPointGalacticDemand);

			Demand.AddRange(playerItems.Concat(galacticItems).Select(a => (ICommodityParams) new EquipCommodityParams(a.TemplateID)));
		}

		foreach(var supply in Supply) {
			// The integer Random.Range excludes its upper bound, so the +1 makes MaxSellPrice
			// reachable: 10 and 12 give 10, 11 or 12.
			supply.Price = UnityEngine.Random.Range(supply.Commodity.MinSellPrice, supply.Commodity.MaxSellPrice + 1);
		}
		// Iterates a copy because entries with no stocking shop are removed from Demand inside the
		// loop.
		foreach(var demand in Demand.ToArray()) {
			var comDemand = demand as CommonCommodityParams;
			if(comDemand != null) {
				demand.Price = UnityEngine.Random.Range(comDemand.Commodity.MinBuyPrice, comDemand.Commodity.MaxBuyPrice + 1);
			} else {
				var equip = (EquipCommodityParams) demand;

				// A threshold of -1 lets shops without owners count for the special point;
				// otherwise only owned shops are searched.
				var shopOwnersThreshold = isSpecialSalesPoint ? -1 : 0;

				// The key puts AmountLeft in the high 32 bits and the truncated fuel cost in the
				// low bits, so the largest stock wins and a larger fuel cost breaks ties: 3 left
				// at cost 5 gives (3<<32)|5.
				var shopWithItem = TradeManager.S.Shops.Where(shop => shop.I.Owners.Length > shopOwnersThreshold).SelectMany(shop => shop.Entries, (shop, entry) => new {shop, entry}).Where(a => (a.entry.Key == equip.Item.TemplateID && !a.entry.Value.IsOutOfStock)).Select(a => new {a.shop, a.entry, dist = a.shop.I.Owners != null && a.shop.I.Owners.Length > 0? Useful.FuelCostBetween(I.Object, a.shop.I.Owners[0]) : 0f}).MaxBy(a => ((ulong) a.entry.Value.AmountLeft << 32) | ((ulong)a.dist));
				if(shopWithItem != null) {
					// Normal points demand the shop's whole stock in units, e.g. 4 left with
					// StoreStack 10 gives 40.
					demand.Amount = isSpecialSalesPoint ? UnityEngine.Random.Range(1, TradeSettings.S.SpecialSalesPointDemandCount + 1) : shopWithItem.entry.Value.AmountLeft * equip.Item.StoreStack;

					float baseItemValue = equip.Item.Price[0].Value / equip.Item.StoreStack;
					// The profit roll acts as a percent of the per-unit value: base 50 with a roll
					// of 120 gives 60.
					demand.Price = (int) ((baseItemValue * UnityEngine.Random.Range(TradeSettings.S.EquipCommodityMinProfit, TradeSettings.S.EquipCommodityMaxProfit)) * 0.01f);
				} else {
					// No shop has the item in stock, so the entry is dropped.
					Demand.Remove(demand);
				}
			}
		}
	}
	
	public void Buy(CommonCommodityParams comm, int amount) {
		// The entry is removed only when the amount reaches exactly zero.
		comm.Amount -= amount;
		if(comm.Amount == 0) {
			Supply.Remove(comm);
		}

		EventsManager.S.TradeBuy(comm.CommodityID, amount, this);

		PlayerContext.S.SaveToDisk(false);
	}

	public void Sell(ICommodityParams comm, int amount) {
		comm.Amount -= amount;
		if(comm.Amount == 0) {
			Demand.Remove(comm);
		}

		// Only common commodities raise a sell event; equipment sales raise none.
		if(comm is CommonCommodityParams) {
			EventsManager.S.TradeSell(((CommonCommodityParams)comm).CommodityID, amount, this);
		}
		
		PlayerContext.S.SaveToDisk(false);
	}

	/// <summary>
	/// Shared shape of supply and demand entries, letting Demand mix commodities and equipment.
	/// </summary>
	public interface ICommodityParams {
		Item Item {get;}
		int Price { get; set; }
		int Amount { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class EquipCommodityParams : ICommodityParams {
		public EquipCommodityParams(int itemId) {
			ItemID = itemId;
		}

		[JsonProperty]
		public int ItemID { get; private set; }
		public Item Item {
			get {
				return ItemUtility.ItemReferences[ItemID];
			}
		}

		[JsonProperty]
		public int Price { get; set; }
		[JsonProperty]
		public int Amount { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class CommonCommodityParams : ICommodityParams {
		/// <summary>
		/// Caches the static info looked up on first access to Commodity.
		/// </summary>
		private CommodityStaticInfo commodityInfo;

		public CommonCommodityParams(int commodityId) {
			CommodityID = commodityId;
		}

		[JsonProperty]
		public int CommodityID { get; private set; }
		public CommodityStaticInfo Commodity {
			get {
				if(commodityInfo == null) {
					commodityInfo = Data.EditorParsedData.S.Commodities[CommodityID];
				}
				return commodityInfo;
			}
		}

		[JsonProperty]
		public int Price { get; set; }
		[JsonProperty]
		public int Amount { get; set; }


		public Item Item {
			get {
				return ItemUtility.ItemReferences[Commodity.ItemID];
			}
		}
	}
}
