using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests.Battle
{
    /// <summary>
    /// The battle and mining screen inside fsp_base: added with the free-space screen, its panel and mining indicator
    /// ending their transitions when their clips have played.
    /// </summary>
    public class BattleTests : IDisposable
    {
        readonly GameObject uiRoot = new GameObject("UI Root");

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(uiRoot);
        }

        // The first session's choice of player and the tutorial step, the offer's window that opens after them on a
        // wall-clock timer closed when it is there and a late quest dialogue answered (FreeSpaceTests), then the player's taps.
        static string Run(string tmp, int frames, params string[] taps)
        {
            var args = new System.Collections.Generic.List<string> { frames.ToString(), "start" };
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.ChoosePlayer);
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.CloseOffer);
            args.AddRange(taps);
            return StartRun.Run(tmp, args.ToArray());
        }

        internal static void InOrder(string log, params string[] lines)
        {
            var at = 0;
            foreach (var line in lines)
            {
                var next = log.IndexOf(line, at, StringComparison.Ordinal);
                Assert.True(next >= 0, line + " missing after: " + log.Substring(at, Math.Min(log.Length - at, 3000)));
                at = next;
            }
        }

        // From the start, once the last dialogue has closed: taps on the hostile fleet (sought where it patrols) select it
        // and fly the ship at it (a tap that seeks it clears the selection, so a third tap follows; the mini store that
        // opens on the way blocks that tap and is closed); within reach the battle starts, the player's turns (defaultAttack on time-out) and the
        // raider's alternate until the raider dies, its loot drops, the experience is given and free space returns; the
        // save then holds the experience. Once the first hit's number has shown, the battle screen's store button opens
        // the battle console, and its close button closes it.
        [Fact]
        public void TappingTheHostileFleetFightsItsBattleToTheEnd()
        {
            var tmp = StartRun.NewFolder();
            var log = Run(tmp, 2400, "+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:CloseButton",
                "+1-1300:click:FX_UIFlyingNumber(Clone)", "+10:click:StoreButton", "+30:click:UI Root/UI Camera/BattleConsole(Clone)/CloseButton");
            InOrder(log, "Fleet selected: Raiders", "PlayerContext.CurrentScreen = Battle", "Phase changed: Player", "[Player] used ability",
                "Phase changed: Enemy", "Raider [200] used ability", "Phase changed: Player", "Phase changed: BattleEnd",
                "PlayerContext.CurrentScreen = FreeSpace", "Dropped item:  Ore [201]", "Experience changed: 50");
            InOrder(log, "[Player] used ability", "StartTransition True: BattleConsoleWindow", "StartTransition False: BattleConsoleWindow",
                "Phase changed: BattleEnd");
            Assert.Equal(50, (int)Game.Tests.Economy.EconomyTests.Save(tmp)["experience"]);
        }

        // The raiders' fight with the battle screen's second ability button tapped every 20 frames: the player's first
        // attack is a salvo, which begins its combo (Barrage) with no fault, and the battle runs to its end.
        [Fact]
        public void ASalvoFirstBeginsItsComboAndTheBattleEnds()
        {
            var taps = new System.Collections.Generic.List<string> { "+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:CloseButton" };
            taps.AddRange(Enumerable.Repeat("+20:click:AttackAbility(Clone)#1", 50));
            var log = Run(StartRun.NewFolder(), 2400, taps.ToArray());
            InOrder(log, "PlayerContext.CurrentScreen = Battle", "[Player] used ability Salvo [201]", "Phase changed: BattleEnd");
            Assert.DoesNotContain("[Player] used ability Volley", log);
            Assert.DoesNotContain("GenerateCombo", log);
        }

        // A returning player: the next start in the first session's folder loads its save and opens the persona selection,
        // whose OK button closes it and brings back the menus that the start hid; the raiders' taps then fight the battle to its end.
        [Fact]
        public void ReturningPlayersBattleRunsToItsEnd()
        {
            var tmp = StartRun.NewFolder();
            Run(tmp, 1100);
            var log = StartRun.Run(tmp, "2000", "init", "1-400:wait:UI Root/UI Camera/PlayerSelectionWindow(Clone)", "+30:click:OkButton",
                "+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:CloseButton");
            InOrder(log, "Signature check: True", "StartTransition False: PlayerSelectionWindow", "PlayerContext.CurrentScreen = Battle", "Phase changed: BattleEnd");
        }

        // From the start, once the last dialogue has closed: two taps on the asteroid fly the ship to it and mining starts
        // (the drill fitted, room in the hold) after a flight of up to half the mining button's taps; its taps drill until the zone has shrunk, each hit drops fragments of the asteroid's
        // mineral, and a tap on a fragment pulls it to the ship; when the last is in, free space returns and the save
        // holds the mined ore.
        [Fact]
        public void TappingTheAsteroidMinesIt()
        {
            var tmp = StartRun.NewFolder();
            var taps = new System.Collections.Generic.List<string> { "+45:tap:FreeSpaceAsteroid - Asteroid", "+20:tap:FreeSpaceAsteroid - Asteroid" };
            for (int i = 0; i < 30; i++)
                taps.AddRange(new[] { "+20:click:MiningButton", "+2:tap:Ore asteroid fragment/Ore(Clone)" });
            for (int i = 0; i < 15; i++)
                taps.Add("+10:tap:Ore asteroid fragment/Ore(Clone)");
            var log = Run(tmp, 1700, taps.ToArray());
            InOrder(log, "PlayerContext.CurrentScreen = Mining", "Dropped item:  Ore [201]", "MiningButton OnClickCallback, Clickable: True, Disabled: False, onClick: True",
                "PlayerContext.CurrentScreen = FreeSpace");
            var ore = Game.Tests.Economy.EconomyTests.Save(tmp)["Inventory"]["Bags"].Single(a => (int)a["id"] == 201);
            Assert.True((int)ore["amount"] > 0, ore.ToString());
        }

        // The prefab as the start program's table builds it (start/Tables.Battle.cs), under a UI camera.
        T Instance<T>(string path) where T : Component
        {
            var line = Array.Find((string[])typeof(Program).GetField("BattlePrefabs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), a => a.StartsWith(path + ":"));
            var prefab = (GameObject)typeof(Program).GetMethod("Build", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { line, true, null });
            var camera = new GameObject("UI Camera");
            camera.transform.parent = uiRoot.transform;
            return NGUITools.AddChild(camera, prefab).GetComponent<T>();
        }

        static int FramesUntil(Func<bool> done, int max)
        {
            for (int i = 1; i <= max; i++)
            {
                EngineHost.RunFrames(1);
                if (done())
                    return i;
            }
            return -1;
        }

        // Entering a battle waits for the battle panel's transition (UIBasePanel.onAnimationEnd), which ends when its
        // clip has played: a second at 30 frames a second, not at once.
        [Fact]
        public void TheBattlePanelEndsItsTransitionWhenItsClipHasPlayed()
        {
            var panel = Instance<UIVisiblePanel>("Prefabs/UI/Battle/BattleUI");
            panel.Visible = false;
            panel.SkipAnimation();
            var ended = false;
            panel.onAnimationEnd = p => ended = true;

            panel.Visible = true;

            Assert.True(panel.IsAnimating);
            var frames = FramesUntil(() => ended, 60);
            Assert.InRange(frames, 25, 35);
            Assert.False(panel.IsAnimating);
        }

        // A drill's hit plays on the mining indicator and calls back when it has played; while the indicator is
        // hidden the hit is not played and the callback is dropped (UIMiningIndicator.playAnimation).
        [Fact]
        public void TheMiningIndicatorCallsBackAfterItsHitOnlyWhenShown()
        {
            var indicator = Instance<BattleUIView>("Prefabs/UI/Battle/BattleUI").MiningIndicator;
            var hits = 0;
            indicator.Visible = true;
            indicator.HideIndicator = true;
            indicator.PlayHitAnimation(() => hits++);
            Assert.Equal(-1, FramesUntil(() => hits > 0, 45));

            indicator.HideIndicator = false;
            indicator.PlayHitAnimation(() => hits++);
            Assert.InRange(FramesUntil(() => hits > 0, 45), 25, 35);
            Assert.Equal(1, hits);
        }
    }
}
