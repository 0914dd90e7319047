using System.Linq;
using Game.Tests.Economy;
using Game.Tests.FreeSpace;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Trading
{
	/// <summary>
	/// The trading windows that the start program builds from its trading table, opened by the player's taps.
	/// </summary>
	public class TradingWindowsTests
	{
		const string Root = "UI Root/UI Camera/";

		// The new game (FreeSpaceTests' first session) with the quest's dialogue answered and the offer closed; the steps
		// after it follow it.
		static string Run(string tmp, int frames, params string[] taps)
		{
			return StartRun.Run(tmp, new[] { frames.ToString(), "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).Concat(taps).ToArray());
		}

		// Docked at the station, the exchange's ore row has a demand-info button beside its buy button: the tap on it pays
		// the information services' price (1 credit, the setting's default) and opens the demand window, which fills its
		// rows from the other stations' demand for the ore (the market's); its OK button closes it.
		[Fact]
		public void DemandInfoIsPaidForAndShown()
		{
			var tmp = StartRun.NewFolder();
			const string trading = Root + "TradingWindowUI(Clone)/";
			var log = Run(tmp, 1500, "+20:tap:FreeSpaceStaticObject - Station", "+20:tap:FreeSpaceStaticObject - Station", "+1-700:click:" + trading + "CategoriesTable/CategoryButton(Clone)#2",
				"+40:tap:600,234", "+5:click:" + trading + "StockMarketList", "+1-240:wait:" + Root + "DemandWindow(Clone)", "+30:click:" + Root + "DemandWindow(Clone)/OkButton");
			Assert.Contains("StartTransition True: DemandWindow", log);
			Assert.DoesNotContain("at DemandWindow", log);
			Assert.DoesNotContain("at UIStationDemand", log);
			Assert.Contains("StartTransition False: DemandWindow", log.Substring(log.IndexOf("player: click " + Root + "DemandWindow(Clone)/OkButton")));
			Assert.Equal(999, EconomyTests.Save(tmp)["gameMoney"].Value<int>());
		}

		// The belt keeps the new game's used-up nanites (a slot kept at zero); the main shop lacks them and only the
		// second area's market sells them. In the fitting's belt tab, the slot's tooltip button offers the flight there
		// (the advisor's box), whose own button closes it and the fitting and jumps to the second area.
		[Fact]
		public void AdvisorOffersTheFlightToTheStationThatSellsABeltItem()
		{
			var tmp = StartRun.NewFolder();
			const string fitting = Root + "FittingUI(Clone)/";
			var log = Run(tmp, 1500, "+40:click:ShipButton", "+40:click:" + fitting + "CategoriesTable/CategoryButton(Clone)#1", "+40:click:" + fitting + "ConsumablesTable/Consumable(Clone)",
				"+20:click:" + fitting + "CellTooltip(Clone)/EquipmentPanel/ActionButton", "+1-240:wait:" + Root + "AdvisorBox(Clone)", "+30:click:" + Root + "AdvisorBox(Clone)/ActionButton");
			Assert.Contains("StartTransition True: AdvisorBox", log);
			var accepted = log.Substring(log.IndexOf("player: click " + Root + "AdvisorBox(Clone)/ActionButton"));
			Assert.Contains("StartTransition False: AdvisorBox", accepted);
			Assert.Contains("PlayerContext.FlyIntoFreeSpace", accepted);
			Assert.Contains("level area_2", accepted);
			Assert.Equal(2, EconomyTests.Save(tmp)["CurrentFreeSpaceID"].Value<int>());
		}
	}
}
