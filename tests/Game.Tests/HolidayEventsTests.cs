using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Holidays
{
    /// <summary>
    /// The holiday complex events (Halloween and thanksgiving) of worldEvents.txt, which start once the area's crate (its
    /// second container) has been opened, through the start program.
    /// </summary>
    public class HolidayEventsTests
    {
        const string Window = "UI Root/UI Camera/HalloweenActionWindow(Clone)";
        const string Items = "UI Root/UI Camera/DevourerEventWindow(Clone)";
        const string Crate = "FreeSpaceContainer - Crate";
        const string Adventure = "UI Root/UI Camera/AdventureActionWindow(Clone)";

        // The first session (FreeSpaceTests), then two taps on the crate, which open it: both events start, and
        // their windows (Halloween's first, by its priority) open while the new game's chronicle runs and are closed.
        static string Run(string tmp, int frames, params string[] taps)
        {
            var args = new List<string> { frames.ToString(), "init" };
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.ChoosePlayer);
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.CloseOffer);
            args.AddRange(new[] { "+45-90:tap:" + Crate, "+20-300:tap:" + Crate, "+3:tap:" + Crate,
                "+1-900:wait:" + Window, "+30:click:" + Window + "/CloseButton", "+30-300:wait:" + Window, "+30:click:" + Window + "/CloseButton" });
            args.AddRange(taps);
            // The event's task met, its window opens again and its close claims the reward.
            args.AddRange(new[] { "+300-1500:wait:" + Window, "+30:click:" + Window + "/CloseButton" });
            return StartRun.Run(tmp, args.ToArray());
        }

        // The event in the save: its window was shown, and once its reward is taken it is done for good (its launch time
        // the earliest) and has left the active events.
        static void Done(JObject save, int id)
        {
            Assert.True(save["SaleActions"]["ActionWindowLastShown"][id.ToString()] != null, save["SaleActions"].ToString());
            Assert.Equal(0L, (long)save["SaleActions"]["SingleStartActionsLaunchTimes"][id.ToString()]);
            Assert.DoesNotContain(save["ComplexEvents"]["ActiveEvents"], a => (int)a["TemplateID"] == id);
        }

        static int Count(JObject save, int id)
        {
            return save["Inventory"]["Bags"].Where(a => (int)a["id"] == id).Sum(a => (int)a["amount"]);
        }

        // Halloween asks a pumpkin to attack the raiders (tapped as in BattleTests, the mini store on the way closed): the
        // window that asks it buys the missing one with crystals and the battle starts; the raiders drop the event's
        // pumpkin, whose pull into the hold meets the event's task, and once the adventure's window that the raiders
        // destroyed open (ComplexEventsTests) is closed, the event's window shows its rolled reward (a canister), which its
        // close gives.
        [Fact]
        public void HalloweenPumpkinIsTakenFromTheRaidersAndItsRewardGiven()
        {
            var tmp = StartRun.NewFolder();
            var log = Run(tmp, 3600, "+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:UI Root/UI Camera/FuelWindow(Clone)/CloseButton",
                "+1-900:wait:" + Items, "+30:click:" + Items + "/ActionButton", "+1-1500:wait:" + Adventure, "+30:click:" + Adventure + "/CloseButton");
            Game.Tests.Battle.BattleTests.InOrder(log, "StartTransition True: HalloweenActionWindow", "StartTransition True: DevourerEventWindow", "PlayerContext.CurrentScreen = Battle",
                "Phase changed: BattleEnd", "StartTransition True: HalloweenActionWindow", "StartTransition False: HalloweenActionWindow");
            var save = Game.Tests.Economy.EconomyTests.Save(tmp);
            Done(save, 2420);
            Assert.Equal(50 - 5, (int)save["realMoney"]);
            Assert.Equal(1, Count(save, 2420));
            Assert.Equal(1, Count(save, 402));
        }

        // Thanksgiving asks its corn to mine the asteroid: the window that asks it buys the missing one with crystals
        // and mining starts; the asteroid's mineral is the event's corn, whose mining meets the event's task, and the
        // event's window then shows its reward (a canister), which its close gives.
        [Fact]
        public void ThanksgivingCornIsMinedAndItsRewardGiven()
        {
            var tmp = StartRun.NewFolder();
            var taps = new List<string> { "+45-90:tap:FreeSpaceAsteroid - Asteroid", "+20:tap:FreeSpaceAsteroid - Asteroid", "+1-900:wait:" + Items, "+30:click:" + Items + "/ActionButton" };
            for (int i = 0; i < 30; i++)
                taps.AddRange(new[] { "+20:click:MiningButton", "+2:tap:Ore asteroid fragment/Ore(Clone)" });
            taps.AddRange(Enumerable.Repeat("+10:tap:Ore asteroid fragment/Ore(Clone)", 15));
            var log = Run(tmp, 3600, taps.ToArray());
            Game.Tests.Battle.BattleTests.InOrder(log, "StartTransition True: HalloweenActionWindow", "StartTransition True: DevourerEventWindow", "PlayerContext.CurrentScreen = Mining",
                "PlayerContext.CurrentScreen = FreeSpace", "StartTransition True: HalloweenActionWindow", "StartTransition False: HalloweenActionWindow");
            var save = Game.Tests.Economy.EconomyTests.Save(tmp);
            Done(save, 2421);
            Assert.Equal(50 - 5, (int)save["realMoney"]);
            Assert.True(Count(save, 2421) > 0);
            Assert.Equal(1, Count(save, 402));
        }
    }
}
