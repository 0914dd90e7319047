using System;
using System.IO;

// The engine stand-in keeps one world (scene, time, objects): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    static class TestRun
    {
        // Application.persistentDataPath (saves, PlayerPrefs, downloaded data) lies under the temp folder:
        // each run gets a new one, so no run sees what another left.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            var dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("TMPDIR", dir);
        }
    }
}
