/*
 * Holds trade tuning values read from JSON, with S set to the most recently constructed instance;
 * the two time properties pick a value by the player's current level.
 */
using System.Linq;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class TradeSettings
{
	public TradeSettings()
	{
		S = this;
	}

	public static TradeSettings S { get; private set; }

	[JsonProperty("jumpCost")]
	public int FuelUnitCost { get; private set; }

	[JsonProperty("accident")]
	public float DemandRandomPercent { get; private set; }

	[JsonProperty("profit")]
	public float EquipCommodityProfit { get; private set; }

	[JsonProperty("minProfit")]
	public float EquipCommodityMinProfit { get; private set; }

	[JsonProperty("maxProfit")]
	public float EquipCommodityMaxProfit { get; private set; }

	[JsonProperty("mainShop")]
	public int MainShopID { get; private set; }
	[JsonProperty("pvpShop")]
	public int PVPShopID { get; private set; }
	[JsonProperty("pvpShipyard")]
	public int PVPHangarID { get; private set; }

	[JsonProperty("tradePlace")]
	public int SpecialSalesPointID { get; private set; }
	[JsonProperty("numItemsFromShip")]
	public int SpecialSalesPointPlayerDemand { get; private set; }
	[JsonProperty("numItemsFromShop")]
	public int SpecialSalesPointGalacticDemand { get; private set; }
	[JsonProperty("numBoughtItems")]
	public int SpecialSalesPointDemandCount { get; private set; }

	/// <summary>
	/// Each row is read as [minutes, lowest level, highest level], both bounds inclusive.
	/// </summary>
	[JsonProperty("updatingTime")] private int[][] shopRestockTimeForLevelRange;

	public int ShopRestockTimeMinutes
	{
		get
		{
			// Single throws unless exactly one row covers the current level; rows [30,1,5] and
			// [60,6,10] give 30 at level 3.
			return shopRestockTimeForLevelRange.Single(a => PlayerContext.S.Level >= a[1] && PlayerContext.S.Level <= a[2])[0];
		}
	}

	[JsonProperty("marketUpdatingTime")] private int[][] stockUpdateTimeForLevelRange;

	public int StockUpdateTimeMinutes
	{
		get
		{
			// Uses the same row layout and single-match rule as the shop restock time.
			return stockUpdateTimeForLevelRange.Single(a => PlayerContext.S.Level >= a[1] && PlayerContext.S.Level <= a[2])[0];
		}
	}
}
