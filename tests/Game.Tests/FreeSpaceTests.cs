using Xunit;

namespace Game.Tests.FreeSpace
{
    /// <summary>
    /// Free space as the start program builds it from its tables and data and the game enters it.
    /// </summary>
    public class FreeSpaceTests
    {
        // The first session's player choice (the player list, the selection's OK, the name window's OK) and the
        // tutorial step's tasks button, after which the interface is free; the tasks button again closes the window.
        static readonly string[] ChoosePlayer = { "245:tap:512,384", "250:click:PersonasList", "280:click:OkButton", "330:click:OKButton", "420:click:TasksButton", "480:click:TasksButton" };

        // A run from init into the saved area: the level holds what the area's data places there (the station, the
        // asteroid and the container of its tables, the fleet of its npcFleets list), the camera follows the ship and the
        // fleet, placed, patrols. The player's taps where the camera shows the fleet and the station select them, and a
        // second tap on the selected station docks there.
        [Fact]
        public void EnteredAreaHoldsItsObjectsAndTapsSelectAndDock()
        {
            var args = new System.Collections.Generic.List<string> { "680", "init" };
            args.AddRange(ChoosePlayer);
            args.AddRange(new[] { "560:tap:Patrol  [100] {0}", "640:tap:FreeSpaceStaticObject - Station", "660:tap:FreeSpaceStaticObject - Station" });
            var log = StartRun.Run(StartRun.NewFolder(), args.ToArray());
            var loaded = log.Substring(log.IndexOf("FreeSpaceLevel loaded in"));
            loaded = loaded.Substring(0, loaded.IndexOf('\n'));
            Assert.Contains("FreeSpaceStaticObject - Station", loaded);
            Assert.Contains("FreeSpaceAsteroid - Asteroid", loaded);
            Assert.Contains("FreeSpaceContainer - Container", loaded);
            Assert.Contains("Patrol  [100]", loaded);
            Assert.Contains("ActionScreenCamera.Mode: TargetObject", log);
            Assert.Contains("Beh start PatrollingArea: Patrol", log);
            Assert.Contains("Fleet selected: Patrol", log);
            Assert.Contains("FlyAndDockToStation", log.Substring(log.IndexOf("player: tap FreeSpaceStaticObject - Station")));
        }

        // The menu's galaxy button opens the galaxy map (the tasks window left open is closed first); a tap where the
        // map's camera shows the second area's planet selects it as the destination, with its route from the current
        // area, and the fly button starts the jump there.
        [Fact]
        public void GalaxyMapSelectsTheSecondAreaAndItsFlyButtonJumps()
        {
            var args = new System.Collections.Generic.List<string> { "700", "init" };
            args.AddRange(ChoosePlayer);
            args.AddRange(new[] { "540:click:GalaxyButton", "620:tap:578,384", "680:click:FlyButton" });
            var log = StartRun.Run(StartRun.NewFolder(), args.ToArray());
            var map = log.Substring(log.IndexOf("player: click GalaxyButton"));
            Assert.Contains("StartTransition True: GalaxyWindow", map);
            var fly = map.Substring(map.IndexOf("player: click FlyButton"));
            Assert.Contains("GalaxyWindowUI(Clone)/FlyButton OnClickCallback", fly);
            Assert.Contains("PlayerContext.FlyIntoFreeSpace", fly);
            Assert.Contains("StartTransition False: GalaxyWindow", fly);
        }
    }
}
