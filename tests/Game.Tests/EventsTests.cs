using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests.EventWindows
{
    /// <summary>
    /// Quests, contracts, the tutorial, cinematics, the persona and other windows, and the free-space editor, through
    /// the start program.
    /// </summary>
    public class EventsTests
    {
        // The sale offer that opens on a wall-clock timer after the first session's player choice and tutorial step is
        // closed when it is there, and the first quest's dialogue answered.
        static readonly string[] Tutorial = Game.Tests.FreeSpace.FreeSpaceTests.CloseOffer;

        // The store from the menu, a tap on its first row's buy button, and the install offered after the purchase.
        static readonly string[] BuyAndInstall = { "tutorial", "+20:click:ShopButton", "+35:tap:562,334", "+5:click:ItemsList",
            "+40:click:UI Root/UI Camera/ItemConfirmationWindow(Clone)/ActionButton" };

        static string Run(string tmp, int frames, params string[] taps)
        {
            var args = new System.Collections.Generic.List<string> { frames.ToString(), "init" };
            args.AddRange(Game.Tests.FreeSpace.FreeSpaceTests.ChoosePlayer);
            args.AddRange(taps.Length > 0 && taps[0] == "tutorial" ? Tutorial.Concat(taps.Skip(1)) : taps);
            return StartRun.Run(tmp, args.ToArray());
        }

        // The first session opens the player selection; the chosen player goes on to the name window, and once both
        // close the player is chosen: the event that waits for it launches (the scene that ends the naming's cinematic).
        // The run ends before the tutorial step's button is tapped.
        [Fact]
        public void FirstSessionChoosesAndNamesThePlayer()
        {
            var log = Run(StartRun.NewFolder(), 360);
            Assert.Contains("StartTransition True: PlayerSelectionWindow", log);
            Assert.Contains("StartTransition True: PersonaNameChangeWindow", log);
            Assert.Contains("StartTransition False: PlayerSelectionWindow", log);
            Assert.Contains("Launching event:  [502]", log);
        }

        // Once the player is chosen, the tutorial step points its arrow at the tasks button and locks the interface; the
        // tap on it finishes the step, unlocks the interface and opens the tasks window from the menu, and the quest that
        // waits for the step launches by its condition.
        [Fact]
        public void TutorialStepLocksTheInterfaceAndItsButtonUnlocksIt()
        {
            var log = Run(StartRun.NewFolder(), 460);
            Assert.Contains("Tutorial button registered: TasksButton", log);
            Assert.Contains("[501] TutorialInterfaceActionDone", log);
            Assert.Contains("Tutorial interface state: None", log);
            Assert.Contains("StartTransition True: TasksWindow", log);
            Assert.True(log.IndexOf("Launching event: Quest [500]") > log.IndexOf("Completing event:  [501]"));
        }

        // The quest launched for the chosen player asks for the armour fitted: bought in the store and installed, its task
        // is met, the quest completes and its reward is given.
        [Fact]
        public void QuestTaskIsMetByTheBoughtItemAndItsRewardIsGiven()
        {
            var log = Run(StartRun.NewFolder(), 800, BuyAndInstall);
            Assert.Contains("Completing event: Quest [500]", log);
            Assert.Contains("Experience changed: 50", log);
        }

        // The voting action waits for the quest: once it is done, the chronicle's completion window (the quest was its
        // last) closed and the store closed, the rating window opens, and its vote button closes it.
        [Fact]
        public void RatingWindowOpensOnceTheQuestIsDone()
        {
            var log = Run(StartRun.NewFolder(), 1000, BuyAndInstall.Concat(new[] { "+1-60:click:UI Root/UI Camera/ChronicleCompletionWindow(Clone)/OkButton",
                "+20:click:ReturnButton", "+1-300:click:UI Root/UI Camera/RatingWindow(Clone)/ActionButton" }).ToArray());
            Assert.Contains("StartTransition True: RatingWindow", log);
            Assert.Contains("RatingWindow(Clone)/ActionButton OnClickCallback, Clickable: True, Disabled: False, onClick: True", log);
            Assert.Contains("StartTransition False: RatingWindow", log);
        }

        // The generated contract is offered from contractBase's list settings, and the contracts window opens from the
        // menu once the tutorial has let go of the interface and the sale offer is closed. Its action button takes the
        // contract; mining the contract's asteroid meets its task, and the button then claims its reward.
        [Fact]
        public void ContractIsTakenAndCompletedByMiningItsAsteroid()
        {
            var taps = new System.Collections.Generic.List<string> { "tutorial", "+20:click:ContractsButton", "+20:click:ContractActionButton",
                "+10:click:CloseButton", "+20:tap:FreeSpaceAsteroid - Asteroid", "+20:tap:FreeSpaceAsteroid - Asteroid" };
            // The flight to the asteroid takes a varying share of the mining button's taps (the drilling began after 1 to 14
            // of them); each hit drops fragments, and a tap on a fragment pulls it in (BattleTests).
            for (int i = 0; i < 30; i++)
                taps.AddRange(new[] { "+20:click:MiningButton", "+2:tap:Ore asteroid fragment/Ore(Clone)" });
            taps.AddRange(Enumerable.Repeat("+10:tap:Ore asteroid fragment/Ore(Clone)", 15));
            taps.AddRange(new[] { "+30:click:ContractsButton", "+20:click:ContractActionButton" });
            var log = Run(StartRun.NewFolder(), 1800, taps.ToArray());
            Assert.Contains("Contracts generated", log);
            Assert.Contains("StartTransition True: ContractsController", log);
            Assert.Contains("Launching event: Contract [", log);
            Assert.Contains("PlayerContext.CurrentScreen = Mining", log);
            Assert.Contains("Completing event: Contract [", log);
            Assert.True(log.IndexOf("Completing event: Contract [") > log.IndexOf("PlayerContext.CurrentScreen = Mining"));
        }

        // The menu's persona button opens the persona window with the player's reputations and abilities (the new game's
        // start save and the reputation table) without a fault, and its close button closes it.
        [Fact]
        public void PersonaWindowOpensFromTheMenu()
        {
            var log = Run(StartRun.NewFolder(), 740, "tutorial", "+20:click:PersonaButton", "+20:click:CloseButton");
            Assert.Contains("StartTransition True: PersonaWindow", log);
            Assert.Contains("StartTransition False: PersonaWindow", log);
            Assert.DoesNotContain("at PersonaWindow.", log);
        }

        // The status bar's options button opens the settings; a checkbox changed there and confirmed is kept in the
        // settings file that the next start reads. The settings' privacy link opens the legal window with its text.
        [Fact]
        public void SettingsChangeIsKeptAndTheLegalWindowOpens()
        {
            var tmp = StartRun.NewFolder();
            var log = Run(tmp, 790, "tutorial", "+10:click:OptionsButton", "530-750:click:AutoSpeedUp",
                "+20:click:OKButton", "+30:click:OptionsButton", "+30:click:PrivacyPollicyCollision");
            Assert.Contains("StartTransition False: SettingsWindow", log);
            Assert.Contains("\"autoSpeedUp\":true", File.ReadAllText(Path.Combine(tmp, "unity-standin", "persistent", "settings.txt")));
            Assert.Contains("StartTransition True: LegalWindow", log);
            Assert.DoesNotContain("LegalWindow.Start", log);
        }

        // The status bar's screenshot button takes the shot and opens the screenshot window; its post button reaches the
        // social plug-in's stand-in, which posts nothing here, and the window closes.
        [Fact]
        public void ScreenshotWindowOpensAndItsPostCloses()
        {
            var log = Run(StartRun.NewFolder(), 720, "tutorial", "+10:click:TakeSceenshotButton", "530-700:click:FacebookButton");
            Assert.Contains("StartTransition True: ScreenShotWindow", log);
            Assert.Contains("ScreenShotWindow(Clone)/FacebookButton OnClickCallback", log);
            Assert.Contains("StartTransition False: ScreenShotWindow", log);
        }

        // The quest's launch is reported for the analytics: queued as the game server's event, kept across the quit, and
        // sent once the next start has signed in, where the server's stand-in records it.
        [Fact]
        public void QuestReportReachesTheGameServerOnTheNextStart()
        {
            var tmp = StartRun.NewFolder();
            Run(tmp, 460);
            StartRun.Run(tmp, "300", "init");
            Assert.Contains("cmd=event c=3 a=0 l=1 i=500", File.ReadAllText(Path.Combine(tmp, "unity-standin", "server", "records.txt")));
        }

        // fsp_base with no player context is the free-space editor: the editor window (the host) picks the level, the
        // spawn point and an area is set by clicks, two brush clicks paint the area, and the save writes the grid.
        [Fact]
        public void EditorOpensTheLevelAndSavesABrushEdit()
        {
            var tmp = StartRun.NewFolder();
            var log = StartRun.Run(tmp, "20", "fsp_base", "3:editor:level 0", "4:editor:brush 1", "5:editor:point 0", "6:tap:400,300",
                "8:editor:area walk", "10:tap:400,300", "12:tap:420,300", "14:editor:save");
            Assert.Contains("editor: saved level 500", log);
            Assert.True(File.Exists(Path.Combine(tmp, "unity-standin", "project", "Assets/Resources/Data/LevelGrids/500.bytes")));
        }

        [Fact]
        public void EditorReadsTheRecordsAfterAPointOfARemovedStation()
        {
            // A grid with no areas whose first point is a station no longer in the data (id 999), then the spawn point.
            var tmp = StartRun.NewFolder();
            var grid = Path.Combine(tmp, "unity-standin", "project", "Assets/Resources/Data/LevelGrids/500.bytes");
            Directory.CreateDirectory(Path.GetDirectoryName(grid));
            using (var wr = new BinaryWriter(File.Create(grid)))
            {
                foreach (var bound in new[] { -1000f, 1000f, -1000f, 1000f, 100f })
                    wr.Write(bound);
                wr.Write(0);
                wr.Write(2);
                wr.Write(1); wr.Write(999); wr.Write(1f); wr.Write(2f);
                wr.Write(0); wr.Write(0); wr.Write(400f); wr.Write(300f);
            }
            var log = StartRun.Run(tmp, "20", "fsp_base", "3:editor:level 0", "5:editor:save");
            Assert.Contains("editor: saved level 500", log);
        }
    }
}
