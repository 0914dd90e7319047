using Xunit;

namespace Game.Tests.InfoWindows
{
    /// <summary>
    /// The small windows that tell the player of something, opened by their own openers through the start program.
    /// </summary>
    public class InfoWindowsTests
    {
        static string Run(int frames, params string[] taps)
        {
            var args = new System.Collections.Generic.List<string> { frames.ToString(), "init" };
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.ChoosePlayer);
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.CloseOffer);
            args.AddRange(taps);
            return StartRun.Run(StartRun.NewFolder(), args.ToArray());
        }

        // The tasks window's adventures tab is locked while the player has no adventure: its tap shows the warning
        // message box, whose OK button closes it.
        [Fact]
        public void LockedTabShowsWarningThatOkCloses()
        {
            const string Tab = "UI Root/UI Camera/TasksWindow(Clone)/CategoriesTable/CategoryButton(Clone)#3", Box = "UI Root/UI Camera/MessageBox(Clone)";
            var log = Run(1300, "+20:click:TasksButton", "+1-240:wait:" + Tab, "+30:click:" + Tab, "+1-240:wait:" + Box, "+30:click:" + Box + "/OKButton");
            var box = log.Substring(log.IndexOf("StartTransition True: MessageBox"));
            Assert.Contains("MessageBox(Clone)/OKButton OnClickCallback", box);
            Assert.Contains("UITransitionManager onAnimationEnd MessageBox", box.Substring(box.IndexOf("StartTransition False: MessageBox")));
            Assert.DoesNotContain("at MessageBox.", log);
        }

        // The persona window's level icon opens the item info window on the level, whose OK button closes it.
        [Fact]
        public void PersonaLevelIconOpensItemInfoThatOkCloses()
        {
            const string Icon = "UI Root/UI Camera/PersonaUI(Clone)/LevelIconCollision", Info = "UI Root/UI Camera/ItemInfoWindow(Clone)";
            var log = Run(1300, "+20:click:PersonaButton", "+1-240:wait:" + Icon, "+30:click:" + Icon, "+1-240:wait:" + Info, "+30:click:" + Info + "/OKButton");
            var info = log.Substring(log.IndexOf("StartTransition True: ItemInfoWindow"));
            Assert.Contains("ItemInfoWindow(Clone)/OKButton OnClickCallback", info);
            Assert.Contains("UITransitionManager onAnimationEnd ItemInfoWindow", info.Substring(info.IndexOf("StartTransition False: ItemInfoWindow")));
            Assert.DoesNotContain("at ItemInfoWindow.", log);
        }
    }
}
