using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Chain
{
	public class ChainTests
	{
		// From a clean folder: start, the intro's two frames, init with the start save, the jump into the saved area as on
		// game load, loading, fsp_base with the area's scene, StopLoading with the player selection asked for. A second run
		// starts from the save written on the first, skips the intro and reaches free space again.
		[Fact]
		public void FirstRunReachesFreeSpaceAndSecondRunStartsFromTheSave()
		{
			var folder = StartRun.NewFolder();
			var first = StartRun.Run(folder, "200");
			var order = new[] { "level VizIntro", "level init", "PlayerContext.FlyIntoFreeSpace", "*** Start.StopLoading", "level loading", "level fsp_base", "level area_1", "*** StopLoading:", "*** StopLoading.inAsync", "StartTransition True: PlayerSelectionWindow" };
			var at = 0;
			foreach (var line in order)
			{
				Assert.True(first.IndexOf(line, at, StringComparison.Ordinal) >= 0, line + " missing after: " + first.Substring(0, Math.Min(first.Length, 3000)));
				at = first.IndexOf(line, at, StringComparison.Ordinal);
			}
			// The intro plays its blocks without a fault.
			Assert.DoesNotContain("IntroModeController", first);
			Assert.True(File.Exists(Path.Combine(folder, "unity-standin", "persistent", "save.txt")));

			var second = StartRun.Run(folder, "120");
			Assert.Contains("Signature check: True", second);
			Assert.DoesNotContain("Creating fake data", second);
			Assert.Contains("*** StopLoading.inAsync", second);
		}

		// A save that holds a player's name is of a chosen player: autosave goes on after the first session.
		[Fact]
		public void SavedPlayerIsChosenOnLoad()
		{
			var pc = new GameObject("pc").AddComponent<PlayerContext>();
			try
			{
				foreach (var (data, chosen) in new[] { ("{'Reputation':{}}", false), ("{'PlayerName':'Ann','Reputation':{}}", true) })
				{
					LoadAsset("{'playercontext':{'version':146,'data':" + data + "}}");
					Assert.True(SaveManager.S.ExperimentalPlayerContextLoad());
					Assert.Equal(chosen, pc.IsPlayerChosen);
				}
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(pc.gameObject);
			}
		}

		// The start save is written to disk right after it loads and is then read on from memory: the numbers that the
		// file holds obfuscated stay readable there.
		[Fact]
		public void StateStaysReadableAfterItIsWrittenToDisk()
		{
			var save = LoadAsset("{'playercontext':{'version':146,'data':{'level':3,'gameMoney':20}}}");
			save.SaveToDisk();
			var data = save.SavedState["playercontext"]["data"];
			Assert.Equal(3, data["level"].Value<int>());
			Assert.Equal(20, data["gameMoney"].Value<int>());
			Assert.Null(data["colour4"]);
		}

		// Loads a save as the start loads its bundled start save (SaveManager.LoadFromAsset).
		static SaveManager LoadAsset(string json)
		{
			var old = EngineHost.ResourcesPath;
			var res = Path.Combine(Path.GetTempPath(), "chain" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(res, "Data"));
			var name = "s" + Guid.NewGuid().ToString("N");
			File.WriteAllText(Path.Combine(res, "Data", name + ".txt"), json);
			EngineHost.ResourcesPath = res;
			try
			{
				var save = new SaveManager();
				save.LoadFromAsset("Data/" + name);
				return save;
			}
			finally
			{
				EngineHost.ResourcesPath = old;
			}
		}
	}
}
