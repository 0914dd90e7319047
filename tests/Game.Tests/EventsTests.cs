using System.IO;
using Xunit;

namespace Game.Tests.EventWindows
{
    /// <summary>
    /// Quests, contracts, the tutorial, cinematics, the persona and other windows, and the free-space editor, through
    /// the start program.
    /// </summary>
    public class EventsTests
    {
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
    }
}
