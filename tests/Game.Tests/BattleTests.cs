using System;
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

        // From the start: the free-space screen adds the battle screen under the UI camera as it starts (the load
        // waits for it), so the battle screen's own buttons are there in free space.
        [Fact]
        public void TheBattleScreenIsAddedWithTheFreeSpaceScreen()
        {
            var log = StartRun.Run(StartRun.NewFolder(), "420", "start", "400:click:MiningButton");
            Assert.Contains("*** StopLoading.inAsync", log);
            Assert.Contains("BattleUI(Clone)/MiningButton OnClickCallback", log);
            Assert.DoesNotContain("at BattleModeController", log);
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
