using System.Linq;
using Newtonsoft.Json.Linq;
using Game.Tests.Economy;
using Game.Tests.FreeSpace;
using Xunit;

namespace Game.Tests.SaleActions
{
    /// <summary>
    /// The sale actions of the other kinds, each through SaleActionsManager and its own window, from the start. The offers
    /// that wait, as the rating does, for the first quest (the bonus boxes, the in-app offer, the arena's tournament, the
    /// Facebook and Twitter offers) show outside the day's cooldown after the rating, in their priority's turn, each once
    /// the window before it has closed; the fuel offer runs while the tank is not full.
    /// </summary>
    public class SaleActionsTests
    {
        const string Ui = "UI Root/UI Camera/";

        // The first quest done (the shop's armour bought and installed, its chronicle's window and the store closed).
        static readonly string[] Quest = { "+20:click:ShopButton", "+35:tap:562,334", "+5:click:ItemsList", "+1-240:wait:" + Ui + "ItemConfirmationWindow(Clone)",
            "+30:click:" + Ui + "ItemConfirmationWindow(Clone)/ActionButton", "+1-200:wait:" + Ui + "ChronicleCompletionWindow(Clone)",
            "+30:click:" + Ui + "ChronicleCompletionWindow(Clone)/OkButton", "+20:click:ReturnButton" };

        // The windows that open in turn once the quest is done: the rating, then the offers by their priority.
        static readonly string[] Turns = { "RatingWindow", "SuperActionWindow", "InAppWindow", "PVPActionWindow", "ActionWindow", "ActionWindow" };

        static string[] Tap(string window, string button)
        {
            return new[] { "+20-300:wait:" + Ui + window + "(Clone)", "+30:click:" + Ui + window + "(Clone)/" + button };
        }

        // The new game (FreeSpaceTests' first session, the pack's offer closed), then the player's taps.
        static string Run(string tmp, int frames, params string[] taps)
        {
            return StartRun.Run(tmp, new[] { frames.ToString(), "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).Concat(taps).ToArray());
        }

        // The offer of the given turn: the quest done, the windows before it closed, its own button tapped.
        static string Turn(string tmp, int turn)
        {
            var taps = Quest.Concat(Turns.Take(turn).SelectMany(w => Tap(w, "CloseButton"))).Concat(Tap(Turns[turn], "ActionButton"));
            return Run(tmp, 1300 + 100 * turn, taps.ToArray());
        }

        // The launch time that the save keeps for the offer (a completed one's is cleared).
        static long Launched(string tmp, int id)
        {
            return EconomyTests.Save(tmp)["SaleActions"]["SingleStartActionsLaunchTimes"][id.ToString()].Value<long>();
        }

        static string After(string log, string line)
        {
            return log.Substring(log.IndexOf(line));
        }

        // The bonus boxes' offer follows the rating; its button closes it and opens the bank, where the boxes come with the packs.
        [Fact]
        public void BonusBoxOfferFollowsTheRatingAndOpensTheBank()
        {
            var log = Turn(StartRun.NewFolder(), 1);
            Assert.Contains("StartTransition True: SuperActionWindow", After(log, "StartTransition False: RatingWindow"));
            var taken = After(log, "player: click " + Ui + "SuperActionWindow(Clone)/ActionButton");
            Assert.Contains("StartTransition False: SuperActionWindow", taken);
            Assert.Contains("StartTransition True: CurrencyController", taken);
        }

        // The in-app offer's button asks the billing stand-in for its product, which answers unpaid: the purchase ends refused
        // and the save holds neither the offer's item nor its crystals.
        [Fact]
        public void InAppOfferIsRefusedUnpaidAndGivesNothing()
        {
            var tmp = StartRun.NewFolder();
            var log = Turn(tmp, 2);
            Assert.Contains("StartTransition True: InAppWindow", After(log, "StartTransition False: SuperActionWindow"));
            Assert.Contains("GetTransactionResult: -1", After(log, "IsBuyInProgress = 1: hd.dirPay1"));
            var save = EconomyTests.Save(tmp);
            Assert.Equal(50, save["realMoney"].Value<int>());
            Assert.DoesNotContain(save["Inventory"]["Bags"], a => a["id"].Value<int>() == 405);
        }

        // The tournament's offer, active while the arena's tournament runs, shows the three places of the arena's tournament
        // table with their prizes; its button closes it.
        [Fact]
        public void TournamentOfferShowsTheArenasPlaces()
        {
            var log = Turn(StartRun.NewFolder(), 3);
            Assert.Contains("StartTransition True: PVPActionWindow", After(log, "StartTransition False: InAppWindow"));
            Assert.DoesNotContain("at PVPActionWindow.", log);
            Assert.Contains("StartTransition False: PVPActionWindow", After(log, "player: click " + Ui + "PVPActionWindow(Clone)/ActionButton"));
        }

        // Facebook is not supported here: the offer's button takes the connection's reward without a sign-in, as the code does
        // on such a platform (SocialStats.ConnectFb), and completes the offer, which the save keeps (its launch time cleared).
        [Fact]
        public void FacebookOfferOnAPlatformWithoutItGivesItsReward()
        {
            var tmp = StartRun.NewFolder();
            var log = Turn(tmp, 4);
            Assert.Contains("Rewarded 10 crystals (fb)!", After(log, "player: click " + Ui + "ActionWindow(Clone)/ActionButton"));
            Assert.Equal(0, Launched(tmp, 406));
        }

        // Twitter is not supported here either: the offer's button takes its reward (SocialStats.ConnectTw) and completes it;
        // the Facebook offer before it, only closed, is not.
        [Fact]
        public void TwitterOfferOnAPlatformWithoutItGivesItsReward()
        {
            var tmp = StartRun.NewFolder();
            var log = Turn(tmp, 5);
            Assert.Contains("Rewarded 10 crystals (tw)!", After(log, "player: click " + Ui + "ActionWindow(Clone)/ActionButton"));
            Assert.Equal(0, Launched(tmp, 407));
            Assert.NotEqual(0, Launched(tmp, 406));
        }

        // The galaxy map's jump to the second area spends fuel: the tank no longer full starts the fuel offer, whose window
        // opens there and is closed. A canister from the fuel window fills the tank, which ends the offer; once the fuel
        // window is closed its window gives the reward, which its button claims (the offer's ore).
        [Fact]
        public void FuelOfferStartsAfterAJumpAndEndsWithTheTankFilled()
        {
            var tmp = StartRun.NewFolder();
            var log = Run(tmp, 1700, "+30:click:GalaxyButton", "+60:tap:578,384", "+60:click:FlyButton", "+1-600:wait:" + Ui + "ActionWindow(Clone)",
                "+30:click:" + Ui + "ActionWindow(Clone)/CloseButton", "+20:click:AddFuelButton", "+35:tap:562,334", "+5:click:" + Ui + "FuelWindow(Clone)/ItemsList",
                "+20:click:" + Ui + "FuelWindow(Clone)/CloseButton", "+1-300:wait:" + Ui + "ActionWindow(Clone)", "+30:click:" + Ui + "ActionWindow(Clone)/ActionButton");
            Assert.DoesNotContain("StartTransition True: ActionWindow", log.Remove(log.IndexOf("level area_2")));
            Assert.Contains("StartTransition True: ActionWindow", After(log, "player: click " + Ui + "FuelWindow(Clone)/CloseButton"));
            Assert.Contains("StartTransition False: ActionWindow", After(log, "player: click " + Ui + "ActionWindow(Clone)/ActionButton"));
            var save = EconomyTests.Save(tmp);
            Assert.True(save["FuelLevel"].Value<float>() >= 10);
            Assert.Equal(1, save["Inventory"]["Bags"].Where(a => a["id"].Value<int>() == 201).Sum(a => a["amount"].Value<int>()));
        }
    }
}
