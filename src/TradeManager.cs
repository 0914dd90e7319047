/*
 * Keeps the game's trade state: the sales points and shops that persist through JSON, the periodic
 * stock recalculation, and lookups of where to trade a commodity. Init reconciles the stored lists
 * with editor data, resolves the main and PVP shops, and starts a loop that calls Update every
 * second. Update recalculates stock when the scheduled time passes and lets each shop check
 * restocking. UpdateStock has each sales point compute supply and demand, then sets amounts from
 * distances between points, the per-level maximum profit and the fuel cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class TradeManager
{
	/// <summary>
	/// Refers to the most recently constructed instance, set in the constructor.
	/// </summary>
	public static TradeManager S { get; private set; }

	public TradeManager()
	{
		S = this;
		SalesPoints = new List<SalesPoint>();
		Shops = new List<Shop>();
		// Reads the level-dependent interval through TradeSettings, so TradeSettings.S and
		// PlayerContext.S must exist before construction.
		NextStockUpdate = DateTime.UtcNow + TimeSpan.FromMinutes(TradeSettings.S.StockUpdateTimeMinutes);
	}

	public int MaxProfit
	{
		get { return EditorParsedData.S.Levels[PlayerContext.S.Level.ToString()]["maxProfit"].Value<int>(); }
	}

	/// <summary>
	/// Set only by UpdateStock and not serialized; holds, per commodity, the largest distance
	/// between any point supplying it and any point demanding it.
	/// </summary>
	public Dictionary<CommodityStaticInfo, float> MaxTradeDistances { get; private set; }

	[JsonProperty]
	public DateTime NextStockUpdate { get; private set; }

	[JsonProperty]
	public List<SalesPoint> SalesPoints { get; private set; }

	[JsonProperty]
	public List<Shop> Shops { get; private set; }

	public Shop MainShop { get; private set; }
	public Shop PVPShop { get; private set; }

	public void Init()
	{
		if(Shops == null)
		{
			Shops = new List<Shop>();
		}

		// Drops stored points whose IDs are gone from editor data, then adds one per editor entry
		// not yet present, so the remaining points keep their stored state.
		SalesPoints.RemoveAll(a => !EditorParsedData.S.SalesPoints.Keys.Contains(a.ID));
		var newSPoints =
			EditorParsedData.S.SalesPoints.Values.Where(a => !SalesPoints.Any(b => b.ID == a.ID)).Select(
				a => new SalesPoint(a.ID)).ToArray();
		SalesPoints.AddRange(newSPoints);
		foreach(SalesPoint shop in SalesPoints)
		{
			shop.Init();
		}

		Shops.RemoveAll(a => !EditorParsedData.S.Shops.Keys.Contains(a.ID));
		var newShops = EditorParsedData.S.Shops.Values.Where(a => !Shops.Any(b => b.ID == a.ID)).Select(a => new Shop(a.ID)).ToArray();
		Shops.AddRange(newShops);
		foreach(Shop shop in Shops)
		{
			shop.Init();
		}
		
		// First throws when no shop has the configured ID, so editor data must contain both the
		// default and the PVP shop.
		MainShop = Shops.First(a => a.ID == EditorParsedData.S.DefaultShopSettings.ID);
		PVPShop = Shops.First(a => a.ID == EditorParsedData.S.PVPShopSettings.ID);

		// Stock is recomputed here only when new points or shops appeared; otherwise loaded
		// amounts stay until the scheduled update.
		if(newSPoints.Length > 0 || newShops.Length > 0)
		{
			UpdateStock();
		}

		// Repeats a one-second wait followed by Update under a condition that always returns true.
		new Async("TradeManager.Update").Repeat(() => new Async().Wait(1f).Do(Update), () => true).Run();
	}

	public void UpdateStock()
	{
		var s = new StringBuilder();

		foreach(SalesPoint shop in SalesPoints)
		{
			shop.InfoAvailableItemIDs.Clear();
		}

		s.AppendLine("Trade");
		s.AppendLine("--------------------");
		s.AppendLine("Max profit: " + MaxProfit);
		s.AppendLine("Fuel unit cost: " + TradeSettings.S.FuelUnitCost);

		foreach(SalesPoint shop in SalesPoints)
		{
			shop.CalcSupplyAndDemand();
		}

		s.AppendLine();
		s.AppendLine("Max trade distances:");
		MaxTradeDistances = new Dictionary<CommodityStaticInfo, float>();
		// A commodity gets an entry only when some point supplies it and some point demands it;
		// one supplier with buyers at distances 4 and 9 gives 9.
		foreach(var comm in EditorParsedData.S.Commodities.Values)
		{
			var shopsWhereComInSupply =
				SalesPoints.Where(a => a.Supply.Any(b => b.CommodityID == comm.ID)).ToArray();
			var buyingShops =
				SalesPoints.Where(a => a.Demand.OfType<SalesPoint.CommonCommodityParams>().Any(b => b.CommodityID == comm.ID))
					.ToArray();
			if(shopsWhereComInSupply.Length > 0 && buyingShops.Length > 0)
			{
				var maxDist = shopsWhereComInSupply.Max(a => buyingShops.Max(b => DistanceBetweenShops(a, b)));

				MaxTradeDistances.Add(comm, maxDist);
				s.AppendLine(comm.Name + ": " + maxDist);
			}
		}

		foreach(SalesPoint salesPoint in SalesPoints)
		{
			s.AppendLine();
			s.AppendLine();
			s.AppendLine(salesPoint.I.Name);

			s.AppendLine("Selling:");
			// Iterates a copy because commodities without a trade distance are removed from Supply
			// inside the loop.
			foreach(SalesPoint.CommonCommodityParams sellComm in salesPoint.Supply.ToArray())
			{
				float dist;
				if(!MaxTradeDistances.TryGetValue(sellComm.Commodity, out dist))
				{
					salesPoint.Supply.Remove(sellComm);
					s.AppendFormat("Commodity {0} removed: nowhere to trade", sellComm.Commodity.Name);
					s.AppendLine();
					continue;
				}

				// Cannot be empty here, since an entry in MaxTradeDistances means at least one
				// point demands the commodity.
				var furthestBuyingShopData = SalesPoints.Select(a => new {shop = a, dist = DistanceBetweenShops(a, salesPoint),
					comm = a.Demand.OfType<SalesPoint.CommonCommodityParams>().FirstOrDefault(b => b.CommodityID == sellComm.CommodityID)})
					.Where(a => a.comm != null).MaxBy(a => a.dist);
				// Buyer at 10, commodity distance 20, MaxProfit 100, fuel cost 5, prices 30 and 20
				// give ceil(10*(100/20+5)/10) = 10.
				sellComm.Amount = (int)Math.Ceiling(furthestBuyingShopData.dist*
					((float) MaxProfit/dist + TradeSettings.S.FuelUnitCost)/(furthestBuyingShopData.comm.Price - sellComm.Price));

				s.AppendFormat("{0}: {1} for {2}$ each (Furthest buying {3}, dist: {4}, price: {5}$)", sellComm.Commodity.Name, sellComm.Amount, sellComm.Price, furthestBuyingShopData.shop.I.Name, furthestBuyingShopData.dist, furthestBuyingShopData.comm.Price);
				s.AppendLine();
			}

			s.AppendLine();
			s.AppendLine("Buying:");
			// Iterates a copy for the same reason as Supply, since Demand entries are removed in
			// the loop.
			foreach(SalesPoint.CommonCommodityParams buyComm in salesPoint.Demand.OfType<SalesPoint.CommonCommodityParams>().ToArray())
			{
				float myDist;
				if(!MaxTradeDistances.TryGetValue(buyComm.Commodity, out myDist))
				{
					salesPoint.Demand.Remove(buyComm);
					s.AppendFormat("Commodity {0} removed: nowhere to trade!", buyComm.Commodity.Name);
					s.AppendLine();
					continue;
				}

				var furthestSupplier = SalesPoints.Select(a => new {shop = a, dist = DistanceBetweenShops(a, salesPoint),
					comm = a.Supply.FirstOrDefault(b =>!(b.CommodityID != buyComm.CommodityID))})
					.Where(a => a.comm != null).MaxBy(a => a.dist);
				// The selling formula in parts: MaxProfit 100, supplier at 10, maximum distance
				// 20, fuel cost 5 and price gap 10 give (50+50)/10 = 10.
				var decrease = MaxProfit*furthestSupplier.dist/myDist;
				var fuelCost = furthestSupplier.dist*TradeSettings.S.FuelUnitCost;
				var amount = Mathf.CeilToInt((decrease + fuelCost)/ (buyComm.Price - furthestSupplier.comm.Price));

				buyComm.Amount = amount;
				var original = amount;
				// The unrandomised amount stays in original for the report; the stored amount
				// comes from a range reaching DemandRandomPercent below it, so 20 percent of 10
				// spans 8 to 10, rounded up.
				buyComm.Amount = Mathf.CeilToInt(new RandomRange(buyComm.Amount*(1 - TradeSettings.S.DemandRandomPercent*0.01f), buyComm.Amount).Value);

				s.AppendFormat("{0}: {1}({6}) for {2}$ each (Furthest selling {3}, dist: {4}, price: {5}$)", buyComm.Commodity.Name, buyComm.Amount, buyComm.Price, furthestSupplier.shop.I.Name, furthestSupplier.dist, furthestSupplier.comm.Price, original);
				s.AppendLine();
			}
		}

		s.AppendLine();
		s.AppendLine();
		s.AppendLine();
	}

	private float DistanceBetweenShops(SalesPoint sh1, SalesPoint sh2)
	{
		// Each object's location is the first free-space ID returned for its type and template.
		var s1Id = Useful.GetFreeSpaceIdsForObject(sh1.I.Object.Type, sh1.I.Object.TemplateID)[0];
		var s2Id = Useful.GetFreeSpaceIdsForObject(sh2.I.Object.Type, sh2.I.Object.TemplateID)[0];

		var d = Useful.DistanceBetween(s1Id, s2Id);
		return d;
	}

	private void Update()
	{
		// Also fires when the next update lies more than seven days ahead, so a far-future stored
		// time cannot block updates.
		var diff = DateTime.UtcNow - NextStockUpdate;
		if(diff > TimeSpan.Zero || diff < -TimeSpan.FromDays(7))
		{
			NextStockUpdate = DateTime.UtcNow + TimeSpan.FromMinutes(TradeSettings.S.StockUpdateTimeMinutes);
			UpdateStock();
		}

		foreach(Shop shop in Shops)
		{
			shop.CheckRestock();
		}
	}

	/// <summary>
	/// With sell true it searches demand, otherwise supply, for an entry of at least amount;
	/// station points must also pass their activation conditions. Returns the match nearest the
	/// player's current free space, or null when none qualifies.
	/// </summary>
	public SalesPoint GetNearestPlaceToBuyOrSell(int commId, int amount, bool sell)
	{
		return SalesPoints.Where(a => (sell ? a.Demand.OfType<SalesPoint.CommonCommodityParams>() : a.Supply).Any(b => b.CommodityID == commId && b.Amount >= amount)
				&& (a.I.Object.Type != ObjectTypes.Station || Conditions.Condition.ParseArrayDefaultsToAnd(EditorParsedData.S.Stations[a.I.Object.TemplateID.ToString()]["condActivation"].ValueDefaultIfNull<JArray>(), true)))
				.OrderBy(a => Useful.DistanceBetween(PlayerContext.S.CurrentFreeSpaceID, Useful.GetFreeSpaceIdsForObject(a.I.Object.Type, a.I.Object.TemplateID)[0])).FirstOrDefault();
	}
}
