using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests.FreeSpace;
using Xunit;

namespace Game.Tests.Abilities
{
    /// <summary>
    /// The persona's abilities, the returning player's daily bonus and the battle's modules, each opened from the start by
    /// the player's taps as the game opens them.
    /// </summary>
    public class AbilitiesBonusTests
    {
        const string Root = "UI Root/UI Camera/";

        // After the new game's first session (the player chosen, the quest's dialogue answered, the offer closed), the persona
        // window's abilities tab closes it and opens the abilities window; a tap on the flame list's first row (the ability
        // of the data) opens the ability's info, whose OK closes it, and the abilities window's OK closes it too.
        [Fact]
        public void AbilitiesTabListsTheAbilityAndItsRowShowsItsInfo()
        {
            var log = StartRun.Run(StartRun.NewFolder(), new[] { "1000", "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).Concat(new[] {
                "+20:click:PersonaButton", "+1-240:wait:" + Root + "PersonaUI(Clone)", "+30:click:" + Root + "PersonaUI(Clone)/CategoriesTable/CategoryButton(Clone)#1",
                "+1-240:wait:" + Root + "AbilitiesUI(Clone)", "+30:tap:562,334", "+5:click:" + Root + "AbilitiesUI(Clone)/FlameAbilitiesList",
                "+1-240:wait:" + Root + "AbilityInfoWindow(Clone)", "+30:click:" + Root + "AbilityInfoWindow(Clone)/OKButton", "+30:click:" + Root + "AbilitiesUI(Clone)/OkButton" }).ToArray());
            var tab = log.Substring(log.IndexOf("player: click " + Root + "PersonaUI(Clone)/CategoriesTable"));
            Assert.Contains("StartTransition True: AbilityInfoWindow", tab);
            Assert.Contains("StartTransition False: AbilityInfoWindow", tab);
            Assert.Contains("StartTransition False: AbilitiesController", tab);
            Assert.DoesNotContain("at AbilitiesController.", tab);
            Assert.DoesNotContain("at AbilityInfoWindow.", tab);
        }

        // A returning player: the first session's save, dated the day before as a player's save of yesterday is, and written
        // as the game writes it (with its signature); the next start signs in, the daily bonus gives the first day and opens
        // its window, and the window's button claims the day's reward, which the save then holds.
        [Fact]
        public void ReturningPlayersDailyBonusIsClaimedByItsButton()
        {
            var tmp = StartRun.NewFolder();
            StartRun.Run(tmp, new[] { "1000", "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).ToArray());
            var persistent = Path.Combine(tmp, "unity-standin", "persistent");
            var save = new SaveManager();
            Assert.True((bool)typeof(SaveManager).GetMethod("loadStream", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(save, new object[] { Path.Combine(persistent, "save.txt") }));
            var credits = (int)save.SavedState["playercontext"]["data"]["gameMoney"];
            save.SavedState["playercontext"]["data"]["LastAltTabIntoGameDate"] = DateTime.UtcNow.Date.AddDays(-1).Ticks;
            // The game signs what it writes beside the save in its documents folder; the signature goes with the save.
            save.SaveToDisk(Path.Combine(persistent, "save.txt"));
            File.Move(Useful.GetSavePath() + "tmp", Path.Combine(persistent, "tmp"), true);

            var log = StartRun.Run(tmp, "800", "init", "1-400:wait:" + Root + "PlayerSelectionWindow(Clone)", "+30:click:OkButton",
                "+1-240:wait:" + Root + "BonusWindow(Clone)", "+30:click:" + Root + "BonusWindow(Clone)/CloseButton");
            Assert.Contains("Signature check: True", log);
            Assert.Contains("StartTransition True: BonusWindow", log);
            Assert.Contains("StartTransition False: BonusWindow", log);
            var data = Game.Tests.Economy.EconomyTests.Save(tmp);
            Assert.Equal(credits + 100, (int)data["gameMoney"]);
            Assert.Equal(1, (int)data["DailyBonus"]["CompletedDays"]);
        }

        // After the new game's first session, taps on the raiders start the battle (BattleTests); once its first hit's
        // number has shown, the battle screen's module button opens the modules window over the battle, and the window's
        // close button closes it while the battle goes on.
        [Fact]
        public void BattlesModuleButtonOpensTheModulesAndItsCloseButtonClosesThem()
        {
            var log = StartRun.Run(StartRun.NewFolder(), new[] { "2000", "init" }.Concat(FreeSpaceTests.ChoosePlayer).Concat(FreeSpaceTests.CloseOffer).Concat(new[] {
                "+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:CloseButton", "+1-1300:click:FX_UIFlyingNumber(Clone)",
                "+10:click:ModuleSelectButton", "+1-240:wait:" + Root + "ModulesUI(Clone)", "+30:click:" + Root + "ModulesUI(Clone)/CloseButton" }).ToArray());
            var battle = log.IndexOf("PlayerContext.CurrentScreen = Battle");
            var open = log.IndexOf("StartTransition True: ModulesController");
            Assert.True(battle >= 0 && open > battle && open < log.IndexOf("Phase changed: BattleEnd"));
            Assert.True(log.IndexOf("StartTransition False: ModulesController") > open);
            Assert.DoesNotContain("at ModulesController.", log);
        }
    }
}
