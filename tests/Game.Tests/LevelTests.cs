using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Level
{
    /// <summary>
    /// FreeSpaceLevel's Start loads the level the way the fsp_base scene does: Awake, then the load
    /// coroutine in the frame loop.
    /// </summary>
    public class LevelTests : IDisposable
    {
        const int AreaId = 7;
        readonly string resources = Path.Combine(Path.GetTempPath(), "level-" + Guid.NewGuid().ToString("N"));
        readonly string oldResources = EngineHost.ResourcesPath;
        readonly List<GameObject> objects = new List<GameObject>();

        public void Dispose()
        {
            foreach (var go in objects)
                UnityEngine.Object.DestroyImmediate(go);
            EngineHost.ResourcesPath = oldResources;
            Directory.Delete(resources, true);
            typeof(PlayerContext).GetProperty("S").SetValue(null, null);
            FreeSpaceLevel.S = null;
            Data.EditorParsedData.S = null;
            SaveManager.S = null;
            UIGlobal.BlockInput = false;
        }

        /// <summary>Puts a prefab the scene's assets would hold where Resources.Load finds it.</summary>
        void Prefab(string path, params Type[] components)
        {
            var go = Track(new GameObject(Path.GetFileName(path)));
            foreach (var t in components)
                go.AddComponent(t);
            go.SetActive(false);
            var cache = (Dictionary<string, UnityEngine.Object>)typeof(Resources).GetField("s_cache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            cache[path + "|" + typeof(GameObject).FullName] = go;
        }

        GameObject Track(GameObject go) { objects.Add(go); return go; }

        static void Set(object o, string name, object value)
        {
            o.GetType().GetProperty(name).SetValue(o, value);
        }

        /// <summary>The grid file as FreeSpaceEditor.Save writes it: one area pathing and a spawn point.</summary>
        void WriteGrid()
        {
            Directory.CreateDirectory(Path.Combine(resources, "Data", "LevelGrids"));
            using (var w = new BinaryWriter(File.Create(Path.Combine(resources, "Data", "LevelGrids", AreaId + ".bytes"))))
            {
                foreach (float f in new[] { -500f, 500f, -300f, 300f, 100f }) // xMin xMax yMin yMax cell
                    w.Write(f);
                w.Write(1);              // pathings
                w.Write(0); w.Write("field"); w.Write(2); w.Write(1); w.Write(1); w.Write(2); w.Write(1); // area: cells (1,1), (2,1)
                w.Write(1);              // points
                w.Write(0); w.Write(0); w.Write(120f); w.Write(-40f); // PlayerSpawn at (120, -40)
            }
        }

        [Fact]
        public void StartLoadsTheGridAndPutsTheShipAtItsSpawnPoint()
        {
            WriteGrid();
            EngineHost.ResourcesPath = resources;

            var data = (Data.EditorParsedData)RuntimeHelpers.GetUninitializedObject(typeof(Data.EditorParsedData));
            Set(data, "Areas", new Dictionary<int, AreaStaticInfo> { { AreaId, JsonConvert.DeserializeObject<AreaStaticInfo>("{id:" + AreaId + "}") } });
            Set(data, "Stations", new JObject());
            Set(data, "Planets", new JObject());
            Set(data, "SpaceObjects", new JObject());
            Set(data, "Asteroids", new JObject());
            Set(data, "Containers", new JObject());
            Set(data, "NPCs", new Dictionary<int, NPCStaticInfo>());
            Data.EditorParsedData.S = data;
            Set(new SaveManager(), "SavedState", new JObject()); // no saved ship: it starts at the spawn point

            var pc = Track(new GameObject("context")).AddComponent<PlayerContext>();
            pc.enabled = false; // Awake made it PlayerContext.S; its own loading Start must not run
            pc.CurrentFreeSpaceID = AreaId;
            var ui = new GameObject("UI Camera"); // the effects and the UI are made under the UI root
            ui.transform.parent = Track(new GameObject("UI Root")).transform;
            ui.AddComponent<Camera>();
            ui.AddComponent<UICamera>();
            Prefab("Prefabs/FX/Interface/FX_UIFlyingNumber", typeof(UIFlyingNumber));

            var level = Track(new GameObject("FreeSpaceLevel")).AddComponent<FreeSpaceLevel>();
            level.freeSpaceObjects = new GameObject("FreeSpaceObjects"); // set in the scene
            level.freeSpaceObjects.transform.parent = level.transform;

            EngineHost.RunFrames(10);

            Assert.Equal(new Rect(-500, -300, 1000, 600), level.Borderline);
            Assert.Equal(2, ((FreeSpaceAreaPathing)level.Pathings["field"]).PassablePoints.Count);
            Assert.Equal(new Vector2(120, -40), level.PlayerSpawnPoint);
            // The ship starts at the spawn point; its Init, which ends IsLoading, needs the ship's
            // model, items and the free-space UI prefab, which are assets the stand-in lacks.
            var ship = PlayerContext.S.FreeSpacePlayer;
            Assert.Equal(new Vector2(120, -40), new Vector2(ship.transform.position.x, ship.transform.position.z));
            Assert.Same(level.freeSpaceObjects.transform, ship.transform.parent);
        }
    }
}
