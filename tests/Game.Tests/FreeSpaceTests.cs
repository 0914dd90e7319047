using System.Linq;
using Newtonsoft.Json.Linq;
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
        internal static readonly string[] ChoosePlayer = { "245:tap:512,384", "250:click:PersonasList", "280:click:OkButton", "330:click:OKButton", "420:click:TasksButton", "480:click:TasksButton" };

        // The first quest's dialogue (launched once the tutorial step is done) and the sale offer that open after them,
        // in either order: the dialogue is answered by its button once it has opened, the offer closed when it is there.
        // The offer's check runs once a second of wall-clock time, so now and then it opens first; the dialogue then opens
        // behind it, and its closing clip (31 frames, which take no tap) is waited out before the steps that follow.
        internal static readonly string[] CloseOffer = { "+20-60:wait:" + Dialogue, "+30:click:" + Dialogue + "/DialogPanel(Clone)/DefaultButton", "+1-300:click:CloseButton",
            "+10-40:wait:" + Dialogue, "+30:click:" + Dialogue + "/DialogPanel(Clone)/DefaultButton", "+32:wait:" + Dialogue };
        const string Dialogue = "UI Root/UI Camera/DialogWindow(Clone)";

        // A run from init into the saved area: the level holds what the area's data places there (the station, the
        // asteroid and the container of its tables, the fleet of its npcFleets list), the camera follows the ship and the
        // fleet, placed, patrols. Once the naming's cinematic has ended and the sale offer that opens then (on a wall-clock timer) is closed, a tap on empty space flies the ship to that point,
        // where it stops; the player's tap where the camera shows the station selects it, and a second tap docks there.
        [Fact]
        public void EnteredAreaHoldsItsObjectsAndTapsSteerAndDock()
        {
            var args = new System.Collections.Generic.List<string> { "1400", "init" };
            args.AddRange(ChoosePlayer);
            args.AddRange(CloseOffer);
            // The objects lie about the drifting ship where the level placed them at random: three points of the screen
            // are tapped in turn, each once it is empty space (or beside it where an object stays), and the last flight has the time to end.
            args.AddRange(new[] { "+45-60:tap:512,440", "+10-30:tap:430,360", "+10-30:tap:600,330", "+240:tap:FreeSpaceStaticObject - Station", "+20:tap:FreeSpaceStaticObject - Station" });
            var log = StartRun.Run(StartRun.NewFolder(), args.ToArray());
            var loaded = log.Substring(log.IndexOf("FreeSpaceLevel loaded in"));
            loaded = loaded.Substring(0, loaded.IndexOf('\n'));
            Assert.Contains("FreeSpaceStaticObject - Station", loaded);
            Assert.Contains("FreeSpaceAsteroid - Asteroid", loaded);
            Assert.Contains("FreeSpaceContainer - Container", loaded);
            Assert.Contains("Patrol  [100]", loaded);
            Assert.Contains("ActionScreenCamera.Mode: TargetObject", log);
            Assert.Contains("Beh start PatrollingArea: Patrol", log);
            var steer = log.Substring(log.IndexOf(" 512,440"));
            // The ship stops at its point within the log's rounding (a tenth).
            var points = Points(steer, "flies to").Where(point => point != UnityEngine.Vector2.zero).ToList();
            var stops = Points(steer, "stopped at");
            Assert.Contains(points, point => stops.Any(stop => (stop - point).magnitude < 0.2f));
            Assert.Contains("FlyAndDockToStation", log.Substring(log.IndexOf("player: tap FreeSpaceStaticObject - Station")));
        }

        static System.Collections.Generic.List<UnityEngine.Vector2> Points(string log, string what)
        {
            return System.Text.RegularExpressions.Regex.Matches(log, "FreeSpacePlayer " + what + @" \((\S+), (\S+)\)")
                .Select(m => new UnityEngine.Vector2(float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture))).ToList();
        }

        // The menu's galaxy button opens the galaxy map (the tasks window left open is closed first); a tap where the
        // map's camera shows the second area's planet selects it as the destination, with its route from the current
        // area, and the fly button starts the jump there: the ship's hyper steps, then area 2 is loaded with the ship at
        // the spawn point of its level grid. The jump costs the route's fuel (the new game's tank holds 10).
        [Fact]
        public void GalaxyMapSelectsTheSecondAreaAndItsFlyButtonJumpsThere()
        {
            var args = new System.Collections.Generic.List<string> { "1100", "init" };
            args.AddRange(ChoosePlayer);
            args.AddRange(CloseOffer);
            args.AddRange(new[] { "+30:click:GalaxyButton", "+60:tap:578,384", "+60:click:FlyButton" });
            var tmp = StartRun.NewFolder();
            var log = StartRun.Run(tmp, args.ToArray());
            var map = log.Substring(log.IndexOf("player: click GalaxyButton"));
            Assert.Contains("StartTransition True: GalaxyWindow", map);
            var fly = map.Substring(map.IndexOf("player: click FlyButton"));
            Assert.Contains("GalaxyWindowUI(Clone)/FlyButton OnClickCallback", fly);
            Assert.Contains("PlayerContext.FlyIntoFreeSpace", fly);
            Assert.Contains("StartTransition False: GalaxyWindow", fly);
            var jump = fly.Substring(fly.IndexOf("Hyper, step 7"));
            Assert.Contains("level area_2", jump);
            Assert.Contains("FreeSpaceLevel loaded in", jump);
            Assert.Contains("Market; player at (300.0, 200.0)", jump);
            Assert.True(Economy.EconomyTests.Save(tmp)["FuelLevel"].Value<float>() < 10);
        }
    }
}
