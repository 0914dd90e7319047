using System.Linq;
using Newtonsoft.Json.Linq;
using Game.Tests.FreeSpace;
using Xunit;

namespace Game.Tests.ComplexEvents
{
    /// <summary>
    /// The complex events (worldEvents) as a new game meets them after the first session: each starts by its condition, its
    /// window opens while its timeline is active, its task is met in free space and its reward given.
    /// </summary>
    public class ComplexEventsTests
    {
        const string Events = "UI Root/UI Camera/EventsWindow(Clone)/";

        // The new game (FreeSpaceTests' first session) with the quest's dialogue answered and the offer closed, then the
        // player's taps.
        static string Run(string tmp, int frames, params string[] taps)
        {
            return StartRun.Run(tmp, new[] { frames.ToString(), "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).Concat(taps).ToArray());
        }

        // The raiders' fight from the start (BattleTests): taps on them, sought where they patrol, and the mini store that
        // opens on the way closed.
        static readonly string[] FightRaiders = { "+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:CloseButton" };

        // Met by the patrol (two taps fly the ship to it), the raid event starts: its events window opens and its button
        // closes it. The raiders destroyed meet its task: the window opens again, and its button claims the reward, which
        // the save holds with the raiders' credits.
        [Fact]
        public void DestroyFleetsEventStartsAtThePatrolAndTheRaidersDestroyedGiveItsReward()
        {
            var tmp = StartRun.NewFolder();
            var log = Run(tmp, 3200, new[] { "+45-90:tap:Patrol  [100] {0}", "+10:tap:Patrol  [100] {0}", "+1-900:wait:" + Events + "ActionButton", "+30:click:" + Events + "ActionButton" }
                .Concat(FightRaiders).Concat(new[] { "+1-1500:wait:" + Events + "ActionButton", "+30:click:" + Events + "ActionButton" }).ToArray());
            var battle = log.IndexOf("Phase changed: BattleEnd");
            Assert.InRange(log.IndexOf("StartTransition False: EventsWindow"), 0, battle);
            Assert.Contains("StartTransition True: EventsWindow", log.Substring(battle));
            Assert.Equal(1000 + 10 + 100, Economy.EconomyTests.Save(tmp)["gameMoney"].Value<int>());
        }

        // The container opened (two taps fly the ship to it), the boss event starts: its events window opens and its
        // button closes it, and the boss that comes with it is fought (as the raiders). Its experience reaches the level
        // that the event asks for: the level-up window is closed, the window opens again, and its button claims the
        // reward, which the save holds with the level, the boss's credits and the level's reward.
        [Fact]
        public void ReceiveLevelAndDestroyBossEventStartsAtTheContainerAndTheBossDestroyedGiveItsReward()
        {
            var tmp = StartRun.NewFolder();
            var log = Run(tmp, 3400, new[] { "+45-90:tap:FreeSpaceContainer - Container", "+20:tap:FreeSpaceContainer - Container", "+1-900:wait:" + Events + "ActionButton", "+30:click:" + Events + "ActionButton" }
                .Concat(FightRaiders.Select(a => a.Replace("Raiders  [200]", "Boss  [622]"))).Concat(new[] { "+1-1500:wait:UI Root/UI Camera/LevelUpWindowUI(Clone)/OKButton",
                "+30:click:UI Root/UI Camera/LevelUpWindowUI(Clone)/OKButton", "+1-600:wait:" + Events + "ActionButton", "+30:click:" + Events + "ActionButton" }).ToArray());
            Assert.InRange(log.IndexOf("StartTransition False: EventsWindow"), 0, log.IndexOf("Phase changed: BattleEnd"));
            Assert.Contains("StartTransition True: EventsWindow", log.Substring(log.IndexOf("StartTransition False: LevelUpWindow")));
            var save = Economy.EconomyTests.Save(tmp);
            Assert.Equal(2, save["level"].Value<int>());
            Assert.Equal(1000 + 2 * 10 + 100 + 100, save["gameMoney"].Value<int>());
        }

        // The raiders destroyed, the adventure's contract is offered and the chronicle event starts: its adventure window
        // opens, and its button opens the tasks window on the adventure, whose start button takes the contract. The
        // container opened meets the contract's task: the contract and with it the chronicle are done, and the chronicle's
        // completion window lists its reward's ship, whose button opens the ship's info (its OK button closes it), and
        // claims its reward: the save holds the credits with the raiders' and the contract's, and the ship in the hangar.
        [Fact]
        public void ExecuteChronicleEventOpensItsAdventureAndTheChronicleDoneGivesItsReward()
        {
            var tmp = StartRun.NewFolder();
            const string adventure = "UI Root/UI Camera/AdventureActionWindow(Clone)/", tasks = "UI Root/UI Camera/TasksWindow(Clone)/";
            const string done = "UI Root/UI Camera/ChronicleCompletionWindow(Clone)/", ship = "UI Root/UI Camera/ShipInfoWindow(Clone)/OKButton";
            var log = Run(tmp, 4200, FightRaiders.Concat(new[] { "+1-1500:wait:" + adventure + "ActionButton", "+30:click:" + adventure + "ActionButton",
                "+1-200:wait:" + tasks + "StartButton", "+30:click:" + tasks + "StartButton", "+30:click:" + tasks + "CloseButton",
                "+45-90:tap:FreeSpaceContainer - Container", "+20:tap:FreeSpaceContainer - Container",
                "+1-1200:wait:" + done + "OkButton", "+30:click:" + done + "RewardsTable/B. ItemReward02", "+1-240:wait:" + ship, "+30:click:" + ship,
                "+1-240:wait:" + done + "OkButton", "+30:click:" + done + "OkButton" }).ToArray());
            Assert.InRange(log.IndexOf("Phase changed: BattleEnd"), 0, log.IndexOf("StartTransition True: AdventureActionWindow"));
            Assert.Contains("Launching event: Adventure [624]", log);
            Assert.Contains("StartTransition True: ChronicleCompletionWindow", log.Substring(log.IndexOf("Completing event: Adventure [624]")));
            Assert.InRange(log.IndexOf("StartTransition True: ShipInfoWindow"), log.IndexOf("StartTransition True: ChronicleCompletionWindow"), log.IndexOf("StartTransition False: ShipInfoWindow"));
            var save = Economy.EconomyTests.Save(tmp);
            Assert.Equal(1000 + 10 + 70 + 100, save["gameMoney"].Value<int>());
            Assert.Contains(400, save["HangarShips"].Select(a => a["ShipTemplateID"].Value<int>()));
        }
    }
}
