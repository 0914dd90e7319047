using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Game.Tests.FreeSpace;
using Xunit;

namespace Game.Tests.Economy
{
	/// <summary>
	/// The economy's windows as the start program builds them from its tables and the game opens them.
	/// </summary>
	public class EconomyTests
	{
		const string Trading = "UI Root/UI Camera/TradingWindowUI(Clone)/";

		// The new game (FreeSpaceTests' first session) with the quest's dialogue answered and the offer closed; the steps
		// after it follow it.
		static string Run(string tmp, int frames, params string[] taps)
		{
			return StartRun.Run(tmp, new[] { frames.ToString(), "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).Concat(taps).ToArray());
		}

		// The new game with the quest's dialogue answered where it comes before the offer (CloseOffer's first two steps),
		// then the offer's own steps, then the dialogue answered where it comes after the offer (CloseOffer's last three),
		// then the steps after it.
		static string Offer(string tmp, int frames, string[] offer, params string[] taps)
		{
			return StartRun.Run(tmp, new[] { frames.ToString(), "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer.Take(2)).Concat(offer)
				.Concat(FreeSpaceTests.CloseOffer.Skip(3)).Concat(taps).ToArray());
		}

		// The save the run wrote, as the game loads it from disk (SaveManager's own reading, numbers deobfuscated).
		internal static JObject Save(string tmp)
		{
			var save = new SaveManager();
			var read = typeof(SaveManager).GetMethod("loadStream", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.True((bool)read.Invoke(save, new object[] { Path.Combine(tmp, "unity-standin", "persistent", "save.txt") }));
			return (JObject)save.SavedState["playercontext"]["data"];
		}

		// The menu's Shop button opens the store on its first filter; a tap on the listed module's buy button buys it and
		// the confirmation's own button installs it on the ship, which completes the first quest (its chronicle's window, over
		// the store, is closed by its button; the quest's award is 100 credits). The store's return button closes it; the
		// menu's Ship button opens the fitting, whose inventory tab lists the ship's modules by group: on the armour's filter, the module's
		// sell button asks, and the warning's OK takes it off the ship and sells it at the shop's sale percent. The save
		// then holds neither the module nor its price, but the sale's and the award's credits.
		[Fact]
		public void ShopBuysAModuleInstallsItThenRemovesAndSellsIt()
		{
			var tmp = StartRun.NewFolder();
			const string fitting = "UI Root/UI Camera/FittingUI(Clone)/";
			var log = Run(tmp, 1350, "+20:click:ShopButton", "+35:tap:562,334", "+5:click:ItemsList", "+1-240:click:UI Root/UI Camera/ItemConfirmationWindow(Clone)/ActionButton",
				"+1-200:click:UI Root/UI Camera/ChronicleCompletionWindow(Clone)/OkButton", "+40:click:" + fitting + "ReturnButton", "+40:click:ShipButton", "+40:click:" + fitting + "CategoriesTable/CategoryButton(Clone)#2",
				"+40:tap:562,234", "+5:click:" + fitting + "FiltersList", "+20:tap:562,334", "+5:click:" + fitting + "ItemsList", "+40:click:UI Root/UI Camera/WarningMessageBox(Clone)/OKButton");
			Assert.Contains("StartTransition True: FittingModeControler", log);
			Assert.Contains("StartTransition True: ItemConfirmationWindow", log);
			Assert.Contains("Item equipped:  Armor [400]", log);
			Assert.Contains("Sold Armor, amount: 1", log);
			var save = Save(tmp);
			Assert.DoesNotContain(save["Ship"]["ItemsInSlots"]["slots"], a => a.Type == JTokenType.Object && a["id"].Value<int>() == 400);
			Assert.DoesNotContain(save["Inventory"]["Bags"], a => a["id"].Value<int>() == 400);
			Assert.Equal(1000 - 100 + 50 + 100, save["gameMoney"].Value<int>());
		}

		// The status bar's currency button opens the bank; its entry asks the billing stand-in, which answers unpaid: the
		// purchase ends refused and the save holds no more crystals than the new game's.
		[Fact]
		public void BankPurchaseIsRefusedAndGivesNoCrystals()
		{
			var tmp = StartRun.NewFolder();
			var log = Run(tmp, 950, "+20:click:AddCurrencyButton", "+30:click:UI Root/UI Camera/CurrencyWindow(Clone)/CrystalsTable/BankEntryButton(Clone)");
			Assert.Contains("StartTransition True: CurrencyController", log);
			Assert.Contains("IsBuyInProgress = 1: bank.crystals.400", log);
			Assert.Contains("GetTransactionResult: -1", log.Substring(log.IndexOf("IsBuyInProgress = 1: bank.crystals.400")));
			Assert.Equal(50, Save(tmp)["realMoney"].Value<int>());
		}

		// The status bar's fuel button opens the fuel window with the shop's canister; a tap on its buy button pays
		// for it in credits and uses it, which the save then holds.
		[Fact]
		public void FuelWindowBuysACanister()
		{
			var tmp = StartRun.NewFolder();
			var log = Run(tmp, 950, "+20:click:AddFuelButton", "+35:tap:562,334", "+5:click:UI Root/UI Camera/FuelWindow(Clone)/ItemsList");
			Assert.Contains("StartTransition True: FuelWindow", log);
			Assert.Equal(990, Save(tmp)["gameMoney"].Value<int>());
		}

		// Two taps on the station dock there; the station's hangar tab lists its ship, the hangar's action button buys it
		// for credits and the confirmation's own button switches to it, which the save then holds.
		[Fact]
		public void HangarBuysASecondShipAndSwitchesToIt()
		{
			var tmp = StartRun.NewFolder();
			var log = Run(tmp, 1500, "+20:tap:FreeSpaceStaticObject - Station", "+20:tap:FreeSpaceStaticObject - Station", "+1-700:click:" + Trading + "CategoriesTable/CategoryButton(Clone)#3",
				"+40:click:UI Root/UI Camera/FittingUI(Clone)/HangarActionButton", "+40:click:UI Root/UI Camera/ItemConfirmationWindow(Clone)/ActionButton");
			Assert.Contains("StartTransition True: TradingWindow", log);
			Assert.Contains("ReportBuyShip Freighter 400", log);
			var save = Save(tmp);
			Assert.Equal(400, save["Ship"]["TemplateID"].Value<int>());
			Assert.Equal(new[] { 1, 400 }, save["HangarShips"].Select(a => a["ShipTemplateID"].Value<int>()).ToArray());
			Assert.Equal(800, save["gameMoney"].Value<int>());
		}

		// The trade route: docked at the station, its exchange tab lists what it sells; a tap on the ore's buy button opens
		// the deal, whose own button buys what it offers for credits (10 a unit). Undocked, the galaxy map's jump brings the
		// ship to the second area, whose market buys the ore: docked there, its exchange's sell button opens the deal, whose
		// button sells it (14 a unit). The save then holds the ore left and the credits of both deals.
		[Fact]
		public void ExchangeBuysACommodityAndSellsItAtTheMarket()
		{
			var tmp = StartRun.NewFolder();
			var log = Run(tmp, 2500, "+20:tap:FreeSpaceStaticObject - Station", "+20:tap:FreeSpaceStaticObject - Station", "+1-700:click:" + Trading + "CategoriesTable/CategoryButton(Clone)#2",
				"+40:tap:562,234", "+5:click:" + Trading + "StockMarketList", "+40:click:UI Root/UI Camera/TradeDealWindow(Clone)/ActionButton",
				"+40:click:" + Trading + "UndockButton", "+60:click:GalaxyButton", "+60:tap:578,384", "+60:click:FlyButton",
				"+1-600:wait:UI Root/UI Camera/ActionWindow(Clone)", "+30:click:UI Root/UI Camera/ActionWindow(Clone)/CloseButton",
				"+1-600:tap:FreeSpaceStaticObject - Market", "+200:tap:FreeSpaceStaticObject - Market", "+20:tap:FreeSpaceStaticObject - Market", "+300-700:click:" + Trading + "CategoriesTable/CategoryButton(Clone)#2",
				"+40:tap:562,234", "+5:click:" + Trading + "StockMarketList", "+40:click:UI Root/UI Camera/TradeDealWindow(Clone)/ActionButton");
			Assert.Equal(2, log.Split("StartTransition True: TradeDealWindow").Length - 1);
			Assert.Contains("level area_2", log);
			var save = Save(tmp);
			var left = save["Inventory"]["Bags"].Where(a => a["id"].Value<int>() == 401).Sum(a => a["amount"].Value<int>());
			var sold = save["gameMoney"].Value<int>() - 1000 + 10 * left;
			Assert.True(sold > 0 && sold % 4 == 0, save.ToString(Newtonsoft.Json.Formatting.None));
		}

		// The pack offer that opens after the first session (its quest's dialogue answered before or after it) costs crystals (its items' price
		// at its discount), which the new game has: its own button pays them and gives the pack's item, experience and
		// reputation. The level the experience reaches opens the level-up window, whose OK claims the level's reward; once
		// it has closed, the reputation level's window opens and its OK claims that level's reward. The save then holds
		// them all, and the level reached sends it to the game server.
		[Fact]
		public void PackOfferIsBoughtWithCrystals()
		{
			var tmp = StartRun.NewFolder();
			var log = Offer(tmp, 1000, new[] { "+1-300:wait:UI Root/UI Camera/PackActionWindow(Clone)", "+30:click:UI Root/UI Camera/PackActionWindow(Clone)/ActionButton" },
				"+1-200:wait:UI Root/UI Camera/LevelUpWindowUI(Clone)", "+30:click:UI Root/UI Camera/LevelUpWindowUI(Clone)/OKButton",
				"+1-200:wait:UI Root/UI Camera/AuryReputationWindow(Clone)", "+30:click:UI Root/UI Camera/AuryReputationWindow(Clone)/OKButton");
			Assert.Contains("StartTransition True: PackActionWindow", log);
			Assert.Contains("PlayerContext.LevelUp", log);
			Assert.Contains("StartTransition True: LevelUpWindow", log);
			// The level reached makes the save due for the server (SocialStats.IsNeedSendSave): the stand-in stores it.
			Assert.Contains("[game server] save of user 1 stored", log.Substring(log.IndexOf("ReportReachLevel 2")));
			Assert.Contains("StartTransition True: ReputationLevelWindow", log.Substring(log.IndexOf("player: click UI Root/UI Camera/LevelUpWindowUI(Clone)/OKButton")));
			Assert.Contains("StartTransition False: ReputationLevelWindow", log);
			var save = Save(tmp);
			Assert.Equal(50 - 10, save["realMoney"].Value<int>());
			Assert.Contains(save["Inventory"]["Bags"], a => a["id"].Value<int>() == 403);
			Assert.Equal(100, save["experience"].Value<int>());
			Assert.Equal(2, save["level"].Value<int>());
			Assert.Equal(2, save["Reputation"]["Reputations"]["Aury"]["Level"].Value<int>());
			Assert.Equal(1000 + 100 + 50, save["gameMoney"].Value<int>());
		}

		// The store's equipment filter lists the extender, which costs more crystals than the new game has: its buy button
		// offers the bank instead (the warning's OK opens it), and the save holds neither the extender nor a charge.
		[Fact]
		public void StoreWithoutEnoughCrystalsOffersTheBank()
		{
			var tmp = StartRun.NewFolder();
			var log = Run(tmp, 950, "+20:click:ShopButton", "+35:tap:562,134", "+5:click:UI Root/UI Camera/FittingUI(Clone)/FiltersList", "+20:tap:562,334", "+5:click:ItemsList",
				"+40:click:UI Root/UI Camera/WarningMessageBox(Clone)/OKButton");
			Assert.Contains("StartTransition True: WarningMessageBox", log);
			Assert.Contains("StartTransition True: CurrencyController", log.Substring(log.IndexOf("player: click UI Root/UI Camera/WarningMessageBox(Clone)/OKButton")));
			var save = Save(tmp);
			Assert.Equal(50, save["realMoney"].Value<int>());
			Assert.DoesNotContain(save["Inventory"]["Bags"], a => a["id"].Value<int>() == 405);
		}
	}
}
