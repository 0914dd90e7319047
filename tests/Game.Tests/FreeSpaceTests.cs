using Xunit;

namespace Game.Tests.FreeSpace
{
    /// <summary>
    /// Free space as the start program builds it from its tables and data and the game enters it.
    /// </summary>
    public class FreeSpaceTests
    {
        // A run from init into the saved area: the level holds what the area's data places there (the station, the
        // asteroid and the container of its tables, the fleet of its npcFleets list), the fleet takes its starting
        // behaviour and the camera follows the ship.
        [Fact]
        public void EnteredAreaHoldsItsObjectsAndItsFleetPatrols()
        {
            var log = StartRun.Run(StartRun.NewFolder(), "200", "init");
            var loaded = log.Substring(log.IndexOf("FreeSpaceLevel loaded in"));
            loaded = loaded.Substring(0, loaded.IndexOf('\n'));
            Assert.Contains("FreeSpaceStaticObject - Station", loaded);
            Assert.Contains("FreeSpaceAsteroid - Asteroid", loaded);
            Assert.Contains("FreeSpaceContainer - Container", loaded);
            Assert.Contains("Patrol  [100]", loaded);
            Assert.Contains("Beh start LocatedInArea: Patrol", log);
            Assert.Contains("ActionScreenCamera.Mode: TargetObject", log);
        }
    }
}
