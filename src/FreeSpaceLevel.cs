/*
 * Builds and runs one free-space area as a scene singleton reachable through S. Start reads the
 * area's binary grid file for its bounds, pathing areas and placement points, then creates the
 * static objects, asteroids, containers, player ship and fleets that editor data assigns to the
 * current area id. These are collected in per-kind lists and in AllFreeSpaceObjects. Each frame
 * Update refreshes the quest arrows on a timer, and the minimap methods swap the main camera for a
 * tracking view. The transition methods hand control to a battle or mining component on the same
 * GameObject and later restore the area. LoadEditorFile has to run before any object setup,
 * because setup reads the position tables and borderline it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Data;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewards;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// With opt-in serialization, only members marked JsonProperty are written by Json.NET; in this
/// class that is borderline alone.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class FreeSpaceLevel : MonoBehaviour
{
    public static int NumTimesLoaded  = 0;
    /// <summary>
    /// Fleets and the other object lists are created in Start, not by initializers, so they stay
    /// null until Start runs; OnDestroy sets them back to null.
    /// </summary>
    public List<NewFreeSpaceFleet> Fleets { get; private set; }
    public List<FreeSpaceStaticObject> SpaceObjects { get; private set; }
    public List<FreeSpaceAsteroid> Asteroids { get; private set; }
    public List<FreeSpaceContainer> Containers { get; private set; }
    public List<FreeSpaceBattleLoot> Loot { get; private set; }
    /// <summary>
    /// Holds every fleet, asteroid, container and static object whose setup reached the add step.
    /// The phase-out and phase-in methods pick battle-relevant entries from it by Type.
    /// </summary>
    public List<FreeSpaceObject> AllFreeSpaceObjects { get; private set; }
    /// <summary>
    /// Keyed by pathing name and filled by LoadEditorFile; since Dictionary.Add is used, a second
    /// pathing with the same name throws and ends loading.
    /// </summary>
    public Dictionary<string, FreeSpacePathing> Pathings { get; private set; }
    public Dictionary<int, float> SpawnGroupTime { get; private set; }
    /// <summary>
    /// GridWidth and GridHeight are borderline's size divided by GridCellSize and floored; see
    /// LoadEditorFile for a worked case.
    /// </summary>
    public int GridWidth { get; private set; }
    public int GridHeight { get; private set; }
    public float GridCellSize { get; private set; }
    /// <summary>
    /// Taken from the grid file's PlayerSpawn point; Start uses it only when no saved player state
    /// loads.
    /// </summary>
    public Vector2 PlayerSpawnPoint { get; private set; }
    /// <summary>
    /// Position tables for stations, planets and space objects, keyed by template id and filled
    /// from the grid file. SetupSpaceObject uses them for objects that have no position of their
    /// own.
    /// </summary>
    private Dictionary<int, Vector2> stationPositions;
    private Dictionary<int, Vector2> planetPositions;
    private Dictionary<int, Vector2> objectPositions;
    /// <summary>
    /// A plane with an upward normal through the origin, so it is the horizontal plane y = 0.
    /// </summary>
    public Plane GamePlane { get; private set; }
    public Rect Borderline { get { return borderline; } }
    /// <summary>
    /// Holds the area bounds read as xMin, xMax, yMin, yMax from the grid file; its center is the
    /// fallback spot for unplaced static objects.
    /// </summary>
    [JsonProperty]
    private Rect borderline;

    /// <summary>
    /// Arrows are refreshed at most once per 0.3 seconds of SpaceTime, not every frame.
    /// </summary>
    private const float intervalUpdateArrow = 0.3f;
    /// <summary>
    /// Starts at zero, so the first unpaused, non-loading Update on the free-space screen refreshes
    /// the arrows at once.
    /// </summary>
    private float nextTimeUpdateArrow;

    public string EnvironmentPrefabName;
    public GameObject Sun;
    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy.
    /// </summary>
    public static FreeSpaceLevel S { get; set; }
    /// <summary>
    /// Set in Awake to the first direct child whose name matches "background" in any letter case;
    /// it stays null if no child matches.
    /// </summary>
    private Transform background;
    public GameObject freeSpaceObjects;
    public GameObject areaObjsRoot;
    /// <summary>
    /// Reused buffer that collects the shown task's arrows on each updateArrows call; Clear empties
    /// it first, so no arrows carry over between calls.
    /// </summary>
    private BetterList<FreeSpaceArrowed> tempList = new BetterList<FreeSpaceArrowed>(8);
    private Texture minimapPointTexture;
    /// <summary>
    /// Saved by EnableMinimap before the main camera's culling mask is zeroed, and put back by
    /// EndDisableMinimap; it only means something between those two calls.
    /// </summary>
    private int prevCullingMask;
    /// <summary>
    /// Becomes true in EnableMinimap and false only in EndDisableMinimap, so it stays true while
    /// the retract animation started by DisableMinimap plays.
    /// </summary>
    public bool IsInMinimapMode { get; private set; }
    /// <summary>
    /// One-shot request set after battle, mining and PvP. updateArrows clears it only when a quest
    /// arrow exists, so it waits across refreshes until an arrow appears.
    /// </summary>
    public bool ShouldSelectOnUpdateArrows { get; set; }
    /// <summary>
    /// Only read inside the ShouldSelectOnUpdateArrows branch, so setting it alone starts no
    /// flight.
    /// </summary>
    public bool ShouldFlyToTargetOnUpdateArrows { get; set; }
    /// <summary>
    /// The first station in SpaceObjects, or null when the area has none.
    /// </summary>
    public FreeSpaceStaticObject DockingObject { get; private set; }
    /// <summary>
    /// Empty when DockingObject is null, because the filter's first test then fails for every NPC.
    /// </summary>
    public NPCStaticInfo[] StationNPCs { get; private set; }

    void Awake()
    {
        // Note: when loading level via 'Loading' scene, we get two calls to Awake and OnDestroy.
        // To avoid glitches set IsLoading = true and IsPaused = true here if PlayerContext already exists.
        if (PlayerContext.S != null)
        {
            PlayerContext.S.IsLoading = true;
            PlayerContext.S.IsPaused = true;
        }

        S = this;

        // Find background gameobject. It must be a child of FreeSpaceLevel (this gameObject) and its name should be 'Background'.
        foreach (Transform tr in transform)
            if (tr.name.ToLower().Equals("background"))
            {
                // Lowercasing before the compare makes the match ignore case, and break keeps the
                // first matching child.
                background = tr;
                break;
            }
    }

    /// <summary>
    /// Loads the level one part a frame, stepping the loading bar after each: grid, scenery and
    /// effects, then the area's stations, planets, objects, asteroids and containers, then the UI,
    /// then the player ship, which the camera follows, and the area's fleets; the summary ends with the ship's position.
    /// The ship's Init ends IsLoading; StopLoading ends the pause once the UI is up. Without a
    /// player context the scene was opened on its own and becomes the grid editor.
    /// </summary>
    IEnumerator Start()
    {
        if (PlayerContext.S == null)
        {
            LoadEditor();
            yield break;
        }

        // Times the whole staged load; the elapsed milliseconds go into the final log line.
        Stopwatch sw = Stopwatch.StartNew();
        // Unsubscribed in OnDestroy; the handler hides the quest arrow when another screen opens.
        PlayerContext.S.CurrentScreenChanged += onCurrentScreenChange;

        Fleets = new List<NewFreeSpaceFleet>();
        SpaceObjects = new List<FreeSpaceStaticObject>();
        Asteroids = new List<FreeSpaceAsteroid>();
        Containers = new List<FreeSpaceContainer>();
        Loot = new List<FreeSpaceBattleLoot>();
        AllFreeSpaceObjects = new List<FreeSpaceObject>();
        // Replaced on each load, so it always points at the current area's y = 0 plane.
        GamePlane = new Plane(Vector3.up, Vector3.zero);

        // Must come first: the setup calls below read borderline and the station, planet and
        // object position tables that this fills.
        LoadEditorFile();
        LoadVisualSoundPart();
        PreloadResources();
        PlayerContext.S.IncStatusLoad();
        yield return null;

        // Static objects are set up per type in this order, and all of them share one duplicate
        // check against SpaceObjects.
        SetupNewObjects(EditorParsedData.S.Stations, FreeSpaceStaticObject.SpaceObjectType.Station);
        SetupNewObjects(EditorParsedData.S.Planets, FreeSpaceStaticObject.SpaceObjectType.Planet);
        SetupNewObjects(EditorParsedData.S.SpaceObjects, FreeSpaceStaticObject.SpaceObjectType.SpaceObject);
        SetupNewObjects<FreeSpaceAsteroid>(EditorParsedData.S.Asteroids, SetupAsteroid);
        SetupNewObjects<FreeSpaceContainer>(EditorParsedData.S.Containers, SetupContainer);
        // Chosen only after all static objects exist, so the first station created above becomes
        // the docking object.
        DockingObject = SpaceObjects.FirstOrDefault(a => a.ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station);
        // Keeps NPCs that have any location of type Station whose template id list contains the
        // docking station's template id.
        StationNPCs = EditorParsedData.S.NPCs.Values.Where(a => DockingObject != null &&
            a.Locations.Any(b => b.Type == ObjectTypes.Station && b.TemplateIDs.Contains(DockingObject.TemplateID))).ToArray();
        PlayerContext.S.IncStatusLoad();
        yield return null;

        LoadUI(sw);
        PlayerContext.S.IncStatusLoad();
        yield return null;

        // A spawn jump has deleted the saved ship, so it starts at the level's spawn point.
        FreeSpacePlayer player = new GameObject("FreeSpacePlayer").AddShimComponent<FreeSpacePlayer>();
        // Parenting under freeSpaceObjects keeps the ship with the other area objects.
        player.transform.parent = freeSpaceObjects.transform;
        PlayerContext.S.FreeSpacePlayer = player;
        // Uses the same "freespaceplayer" key that SaveState writes; when Load returns false, the
        // ship starts at the grid file's spawn point.
        if (!SaveManager.S.Load("freespaceplayer", player))
            player.Position = PlayerSpawnPoint;
        player.Init(PlayerContext.S.bSpawn);
        // The camera gets the ship as target before its Init, so it starts out following the ship.
        ActionScreenCamera.S.Target = player;
        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObject;
        ActionScreenCamera.S.Init();

        // The area's fleets come after the ship, whose selection their behaviours read.
        foreach (int id in EditorParsedData.S.Areas[PlayerContext.S.CurrentFreeSpaceID].FleetIDs ?? new int[0])
            for (int i = 0; i < EditorParsedData.S.NewFleets[id].CountInArea; i++)
            {
                // Each fleet template is spawned CountInArea times; every copy gets its index and
                // the total, e.g. a count of 3 gives indices 0, 1 and 2 with a count of 3.
                NewFreeSpaceFleet fleet = new GameObject().AddShimComponent<NewFreeSpaceFleet>();
                fleet.transform.parent = freeSpaceObjects.transform;
                fleet.TemplateID = id;
                fleet.UIDAmongObjectsOfSameTemplate = i;
                fleet.CountObjectsOfSameTemplate = EditorParsedData.S.NewFleets[id].CountInArea;
                // A fleet whose Init returns false is kept out of Fleets and AllFreeSpaceObjects.
                if (!fleet.Init())
                    continue;
                Fleets.Add(fleet);
                AllFreeSpaceObjects.Add(fleet);
            }

        // Lists the name of each collected object and the final ship position for load
        // diagnostics.
        Log.Print("FreeSpaceLevel loaded in " + sw.ElapsedMilliseconds + " ms: " + string.Join(", ", AllFreeSpaceObjects.Select(a => a.name).ToArray()) + "; player at " + player.Position);
        PlayerContext.S.StopLoading();
    }

    /// <summary>
    /// Warms up the flying numbers and the effect types before play, so their first use does not
    /// load resources mid-game.
    /// </summary>
    void PreloadResources()
    {
        FlyingNumbers.Instance.Preload();
        ChainLightingEffect.Preload();
        BurnoutEffect.Preload();
        TelekinesisEffect.Preload();

        FireDotEffect.Preload();
        RadiationDotEffect.Preload();
        CavitationDotEffect.Preload();
        DestabilizationDotEffect.Preload();
        DisruptionDotEffect.Preload();
        OverheatDotEffect.Preload();
    }

    /// <summary>
    /// Called from OnDestroy. It deletes any flying numbers, releases the chain lighting effect and
    /// empties PrefabCache.
    /// </summary>
    void ReleaseResources()
    {
        if (FlyingNumbers.Instance != null)
            FlyingNumbers.Instance.DeleteAll(false);

        ChainLightingEffect.Release();

        PrefabCache.Clear();
    }

    /// <summary>
    /// When no FreeSpaceModeController exists, this blocks UI input and adds the free-space UI
    /// prefab under the main UI camera. Otherwise the existing controller is told that the location
    /// changed.
    /// </summary>
    void LoadUI(Stopwatch sw)
    {
        bool load = true;
        if ( (load = (FreeSpaceModeController.Instance == null)) )
        {
            UIGlobal.BlockInput = true;
            GameObject newWindow = Resources.Load("Prefabs/UI/FreeSpace/FreeSpaceUI") as GameObject;
            NGUITools.AddChild(WindowManager.MainUICamera.gameObject, newWindow);
        }
        else
        {
            FreeSpaceModeController.Instance.OnLocationChange();
        }
    }

    /// <summary>
    /// Leaving the FreeSpace screen hides the current quest arrow; updateArrows enables an arrow
    /// again on its next run.
    /// </summary>
    void onCurrentScreenChange(GameScreen screen)
    {
        if (screen != GameScreen.FreeSpace && currentQuestArrow != null)
            currentQuestArrow.EnableArrow(false);
    }

    /// <summary>
    /// Creates one object per matching entry in a station, planet or space object table: an entry
    /// matches when its "area" value equals the current area id.
    /// </summary>
    private void SetupNewObjects(JObject items, FreeSpaceStaticObject.SpaceObjectType cType)
    {
        foreach (var data in items.Values().Where(a => JsonExtensions.ValueDefaultIfNull<int>(a["area"]) == PlayerContext.S.CurrentFreeSpaceID))
        {
            // Skips a template id already in SpaceObjects, so a second entry with the same id
            // creates nothing.
            if (SpaceObjects.FirstOrDefault(a => a.TemplateID == data["id"].Value<int>()) != null)
                continue;

            GameObject newST = new GameObject("SpaceObject");
            FreeSpaceStaticObject s = newST.AddShimComponent<FreeSpaceStaticObject>();
            SetupSpaceObject(s, data, cType, true);
            // These are set only after SetupSpaceObject has run, and mark the object as the single
            // copy of its template.
            s.UIDAmongObjectsOfSameTemplate = 0;
            s.CountObjectsOfSameTemplate = 1;
        }
    }

    /// <summary>
    /// Creates the asteroids or containers of a table that are placed in the current area: each
    /// value of an entry's "area" is the area id, or [area id, "names of its pathing areas"], and
    /// the entry's "minCount" copies are made. A new object starts dead; its Update shows it.
    /// </summary>
    private void SetupNewObjects<T>(JObject items, Action<T, JToken, string, bool> setup) where T : FreeSpaceObject, new()
    {
        // Every property of "area" whose id equals the current area produces its own batch, e.g.
        // minCount 3 with two matching properties gives six objects, indexed 0 to 2 twice.
        foreach (var data in items.Values())
            foreach (var area in ((JObject)data["area"]).PropertyValues().Where(a => (a.Type == JTokenType.Array ? a[0] : a).Value<int>() == PlayerContext.S.CurrentFreeSpaceID))
                for (int i = 0; i < data["minCount"].Value<int>(); i++)
                {
                    T obj = new GameObject().AddShimComponent<T>();
                    obj.UIDAmongObjectsOfSameTemplate = i;
                    obj.CountObjectsOfSameTemplate = data["minCount"].Value<int>();
                    // An array value passes its second element as the pathing area names; a plain
                    // id passes null.
                    setup(obj, data, area.Type == JTokenType.Array ? area[1].Value<string>() : null, true);
                }
    }

    /// <summary>
    /// Used as the setup callback for asteroid tables: loads the editor entry and its area names,
    /// then runs Init. With creatingNew, the asteroid is also added to Asteroids and parented under
    /// freeSpaceObjects.
    /// </summary>
    private void SetupAsteroid(FreeSpaceAsteroid ast, JToken t, string areas, bool creatingNew)
    {
        ast.LoadFromEditorData(t, areas);

        ast.Init(creatingNew);

        if (creatingNew)
        {
            Asteroids.Add(ast);
            ast.gameObject.transform.parent = freeSpaceObjects.transform;
        }

        // only COMPLETE objects get into the list:
        AllFreeSpaceObjects.Add(ast);
    }

    /// <summary>
    /// Loads a static object from its editor entry and runs Init. It then picks the position table
    /// for its kind and places it if it has no position yet.
    /// </summary>
    private void SetupSpaceObject(FreeSpaceStaticObject spaceObj, JToken data, FreeSpaceStaticObject.SpaceObjectType cType, bool creatingNew)
    {
        if (creatingNew)
        {
            // A new object is reparented under freeSpaceObjects and zeroed locally before loading,
            // so the position it sets later is measured from that parent.
            spaceObj.gameObject.transform.parent = freeSpaceObjects.transform;
            spaceObj.gameObject.transform.localPosition = Vector3.zero;
        }

        spaceObj.ObjectType = cType;
        spaceObj.LoadFromEditorData(data);
        spaceObj.Init(creatingNew);

        Dictionary<int, Vector2> positions = null;
        switch(cType)
        {
            case FreeSpaceStaticObject.SpaceObjectType.Planet:
                positions = planetPositions;
                break;
            case FreeSpaceStaticObject.SpaceObjectType.Station:
                positions = stationPositions;
                break;
            case FreeSpaceStaticObject.SpaceObjectType.SpaceObject:
                positions = objectPositions;
                break;
            default:
                // An unknown type logs an error and returns before the object is added to
                // SpaceObjects or AllFreeSpaceObjects.
                Log.PrintError("Unknown space object type: " + cType + " for " + spaceObj.Title);
                return;
        }

        if (creatingNew)
        {
            SpaceObjects.Add(spaceObj);
        }
        // only COMPLETE objects get into the list:
        AllFreeSpaceObjects.Add(spaceObj);

        // Placement falls back in two steps: the grid file point for this template id, else the
        // area center. For example, bounds -100..100 by -50..50 give (0, 0).
        if ( !spaceObj.IsPosition() )
        {
            Vector2 pos;
            if (!positions.TryGetValue(spaceObj.TemplateID, out pos))
                pos = borderline.center;
            spaceObj.SetPosition(pos.x, pos.y);
        }
    }

    /// <summary>
    /// Container counterpart of SetupAsteroid: loads the entry with its area names and runs Init.
    /// With creatingNew it adds the container to Containers and parents it under freeSpaceObjects.
    /// </summary>
    private void SetupContainer(FreeSpaceContainer c, JToken t, string areas, bool creatingNew)
    {
        c.LoadFromEditorData(t, areas);

        c.Init(creatingNew);

        if (creatingNew)
        {
            Containers.Add(c);
            c.gameObject.transform.parent = freeSpaceObjects.transform;
        }
        // only COMPLETE objects get into the list:
        AllFreeSpaceObjects.Add(c);
    }

    void Update()
    {
        // While paused, nothing below runs, including the arrow center and the starfield target.
        if ( PlayerContext.S.IsPaused )
            return;
        
        // The arrow center follows the camera's look-at point every unpaused frame, on any screen.
        UIArrows.Instance.Center = Useful.FromGamePlane(ActionScreenCamera.S.LookAtPoint);
        
        if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
        {
            // The main camera is looked up each frame, and a starfield on it is set to follow the
            // ship's transform.
            Starfield sf = UnityEngine.Camera.main.GetComponent<Starfield>();
            if ( sf != null )
                sf.Target = PlayerContext.S.FreeSpacePlayer.Transform;

            // Update arrows for quests, map targets and minimap POI's. 
            // We do it class-scope nonrandomly because there are events that use WaitFor or RunActionFor where player inputs are blocked, but they don't actually block free space level. 
            // * If we block level, quests that use these events cannot be completed, and arrows in 4x galaxy view of event points do not appear. In result player is stuck, and our UI is misleading.
            // * If we block arrows update inside events, there is a bug of arrows dissapearing from 4x galaxy view when target is quest (due to arrows with multiple objects confusion, we need to know player's target).
            if ( !PlayerContext.S.IsLoading && nextTimeUpdateArrow < SpaceTime.time )
            {
                // The next refresh time is set before updateArrows runs, so the 0.3 s interval
                // counts from each refresh's start.
                nextTimeUpdateArrow = SpaceTime.time + intervalUpdateArrow;
                updateArrows();
            }
        }
    }

    /// <summary>
    /// The quest arrow currently enabled; updateArrows replaces it, and onCurrentScreenChange
    /// disables it.
    /// </summary>
    public FreeSpaceArrowed currentQuestArrow { get; private set; }
    /// <summary>
    /// Picks one quest arrow from the shown task's arrows: the arrow of the player's selected
    /// object if the task lists it, else the one nearest the arrow center. It enables only that
    /// arrow and may then auto-select its owner.
    /// </summary>
    public void updateArrows()
    {
        if (UIArrows.Instance == null)
            return;

        FreeSpaceArrowed temp = null;

        // When player clicks on object create arrows as a response.
        // Don't use it as current quest arrow for now, since there might be target switching for button release.
        if (PlayerContext.S.FreeSpacePlayer.Selected is FreeSpaceObject)
        {
            // The selected object's Interactable is compared with the task's arrows below and
            // decides which object UIArrows selects.
            temp = ((FreeSpaceObject)PlayerContext.S.FreeSpacePlayer.Selected).Interactable;
        }
        
        tempList.Clear();
        // Without a shown task the buffer stays empty, so newArrow stays null and the old quest
        // arrow is switched off.
        if (EventsManager.S.CurrentShownTask != null)
            EventsManager.S.CurrentShownTask.AddArrows(tempList);

        FreeSpaceArrowed newArrow = null;

        int n = tempList.size;
        if ( n > 0 )
        {
            int index = 0;
            float minDistance = float.MaxValue;
            // A match with the selection ends the search at once. Otherwise the smallest squared
            // distance wins, e.g. arrows at 400 and 100 pick the second.
            for ( int i = 0; i < n; i++ )
            {
                newArrow = tempList[i];

                // if we found target
                if ((object)newArrow == temp)
                {
                    index = i;
                    break;
                }

                // Squared distance keeps the same ordering as true distance without a square root.
                float distanceToArrow = (UIArrows.Instance.Center - tempList[i].Owner.transform.position).sqrMagnitude;
                if ( distanceToArrow < minDistance ) {
                    index = i;
                    minDistance = distanceToArrow;
                }
            }
            // The loop variable held the last arrow checked, so the chosen index is read again
            // here.
            newArrow = tempList[index];
        }

        // Only a changed arrow is disabled, so one that stays chosen is not switched off and back
        // on.
        if ( currentQuestArrow != null && currentQuestArrow != newArrow )
            currentQuestArrow.EnableArrow(false);

        // Update target arrow, unless the player has a checked arrow button selected.
        if (temp != null && (UIArrows.Instance.selectedArrowButton == null || !UIArrows.Instance.selectedArrowButton.Checked))
        {
            // The selection goes to UIArrows even when that arrow is not among the task's arrows.
            UIArrows.Instance.Select(temp.Owner);
        }

        currentQuestArrow = newArrow;
        if (currentQuestArrow != null)
            currentQuestArrow.EnableArrow(true);

        // The one-shot flags are cleared only after a quest arrow exists to select, so they
        // survive refreshes with no arrow.
        if (ShouldSelectOnUpdateArrows && currentQuestArrow != null)
        {
            ShouldSelectOnUpdateArrows = false;
            PlayerContext.S.FreeSpacePlayer.SelectTarget(currentQuestArrow.Owner, false);

            if (ShouldFlyToTargetOnUpdateArrows)
            {
                ShouldFlyToTargetOnUpdateArrows = false;
                // Turning ActionActivated on after selecting the target is what sends the ship
                // toward it.
                PlayerContext.S.FreeSpacePlayer.ActionActivated = true;
            }
        }
    }

    void OnDestroy()
    {
        UnityEngine.Debug.Log("FreeSpaceLevel destroy");
        // We should remove us from listener we were added in Start
        if ( UIMinimapObjects.Instance != null )
            UIMinimapObjects.Instance.OnFreeSpaceLevelUnload();

        if ( PlayerContext.S != null )
        {
            // The null check matters when the scene was opened as the editor, because then Start
            // never subscribed and no player context exists.
            PlayerContext.S.CurrentScreenChanged -= onCurrentScreenChange;
        }
        // Releases the preloaded effects and prefab cache before the references below are dropped.
        ReleaseResources();
        // Nulling these drops this component's references to the area's objects and data.
        Fleets = null;
        SpaceObjects = null;
        Asteroids = null;
        Containers = null;
        Loot = null;
        AllFreeSpaceObjects = null;
        tempList = null;
        Pathings = null;
        SpawnGroupTime = null;
        EnvironmentPrefabName = null;
        Sun = null;
        freeSpaceObjects = null;
        areaObjsRoot = null;
        minimapPointTexture = null;
        DockingObject = null;
        StationNPCs = null;
        stationPositions = null;
        planetPositions = null;
        objectPositions = null;
        // Cleared last, so S reads null once the level is gone.
        S = null;
    }

    /// <summary>
    /// Opens the galaxy view: a pending default destination is preselected and cleared, and the
    /// transition starts.
    /// </summary>
    public void ExitToGalaxy()
    {
        if ( PlayerContext.S.DefaultDestIDOnGalaxyOpen != null )
        {
            GalaxyView.S.RequestedSelection = GalaxyView.S.FindObject(PlayerContext.S.DefaultDestIDOnGalaxyOpen.Value);
            PlayerContext.S.DefaultDestIDOnGalaxyOpen = null;
        }

        UITransitionManager.Instance.StartTransition<GalaxyWindow>(true);

        // Hide markers on objects in minimap
        foreach (FreeSpaceStaticObject obj in SpaceObjects)
        {
            if (!obj.IsAlive)
                continue;

            if (!IsInMinimapMode)
            {
                Transform flareMinimapHide = Useful.findChildByName(obj.transform, "FlareMinimapHide");
                if (flareMinimapHide != null)
                    flareMinimapHide.gameObject.SetActiveRecursively(false);
            }
            else
            {
                Transform flareMinimapShow = Useful.findChildByName(obj.transform, "FlareMinimapShow");
                if (flareMinimapShow != null)
                    flareMinimapShow.gameObject.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Removes the galaxy view and waits for the UI transition to finish. It then shows again the
    /// flare set that matches the minimap mode at that moment.
    /// </summary>
    public void ReturnFromGalaxy()
    {
        GalaxyModeController.RemoveFromScene();

        new Async().Wait(() => !UITransitionManager.IsAnimationInProgress).Do(() =>
        {
            // Show markers on objects in minimap
            foreach (FreeSpaceStaticObject obj in SpaceObjects)
            {
                if (!obj.IsAlive)
                    continue;

                if (!IsInMinimapMode)
                {
                    Transform flareMinimapHide = Useful.findChildByName(obj.transform, "FlareMinimapHide");
                    if (flareMinimapHide != null)
                        flareMinimapHide.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    Transform flareMinimapShow = Useful.findChildByName(obj.transform, "FlareMinimapShow");
                    if (flareMinimapShow != null)
                        flareMinimapShow.gameObject.SetActiveRecursively(true);
                }
            }
        }).Run();
    }

    public void SaveFlyingOutState()
    {
    }

    /// <summary>
    /// Stores the player under the "freespaceplayer" key that Start loads on the next level load.
    /// </summary>
    public void SaveState()
    {
        SaveManager.S.Save("freespaceplayer", PlayerContext.S.FreeSpacePlayer);
    }

    /// <summary>
    /// Each of these starts loading the named scene asynchronously, and the coroutine resumes once
    /// loading completes.
    /// </summary>
    IEnumerator LoadBattleAsync()
    {
        AsyncOperation op = Application.LoadLevelAsync("battle");
        yield return op;
    }

    IEnumerator LoadArenaAsync()
    {
        AsyncOperation op = Application.LoadLevelAsync("arena");
        yield return op;
    }

    IEnumerator LoadMiningAsync()
    {
        AsyncOperation op = Application.LoadLevelAsync("mining");
        yield return op;
    }

    /// <summary>
    /// Dresses the area from its AreaStaticInfo: background and star materials, scatter fields,
    /// then extra prefabs, each parented under this level.
    /// </summary>
    void LoadVisualSoundPart()
    {
        AreaStaticInfo areainfo = Data.EditorParsedData.S.Areas[PlayerContext.S.CurrentFreeSpaceID];


        string bg = areainfo.BackgroundTexture;

        // A null or empty background name leaves the Background object's material as it is.
        if (bg != null && bg.Length > 0)
        {
            GameObject backgroundPlane = GameObject.Find("Background");
            backgroundPlane.renderer.material = (Material)Resources.Load("Materials/Freespace/" + (bg ?? "fsp_Daxi_Phoenix"));
        }

        string star = areainfo.StarsTexture;
        // The Stars object is optional; it keeps its material when it is missing or the area gives
        // no star texture.
        GameObject starfield = GameObject.Find("Stars");
        if (starfield != null && star != null && star.Length > 0)
        {
            starfield.renderer.material = (Material)Resources.Load("Materials/Stars/" + (star ?? "Stars"));
        }

        // Загрузка объектов поля
        if (areainfo.Fields != null)
            foreach (string[] f in areainfo.Fields)
            {
                // f[0] names a scatter prefab and f[1] the Fields subfolder that its Asteroids
                // component loads prefabs from.
                GameObject fieldObject = (GameObject) Resources.Load("Prefabs/Environment/Scatter/" + f[0]) as GameObject;

                if (fieldObject != null)
                {
                    fieldObject = (GameObject)(Instantiate(fieldObject));
                    fieldObject.name = "Field";
                    fieldObject.transform.parent = gameObject.transform;
                    Asteroids fieldControl = fieldObject.GetComponent<Asteroids>();
                    fieldControl.PrefabPath = "Prefabs/Environment/Fields/" + f[1] + "/";
                }
                else
                {
                    // A missing scatter prefab is logged and skipped, so the other fields still
                    // load.
                    Log.Print("Object 'Prefabs/Environment/Scatter/" + f[0] + "' not found");
                }
            }

        string[] extraPrefabs = areainfo.AdditionalPrefabs;

        // Загрузка префабов
        if (extraPrefabs != null)
            foreach (string prefab in extraPrefabs)
            {
                // Each entry is a Resources path; the copy is named after that path.
                GameObject prefabObject =
                    (GameObject)Instantiate((GameObject)Resources.Load(prefab));
                prefabObject.name = prefab;
                prefabObject.transform.parent = gameObject.transform;

            }
    }

    /// <summary>
    /// The grid is a binary TextAsset named after the current area id under Data/LevelGrids. This
    /// returns null when no such asset exists.
    /// </summary>
    BinaryReader GetGridFileReader()
    {
        string path = "Data/LevelGrids/" + PlayerContext.S.CurrentFreeSpaceID;
        TextAsset ta = (TextAsset)Resources.Load(path);

        if (ta == null)
            return null;

        return new BinaryReader(new MemoryStream(ta.bytes));
    }

    /// <summary>
    /// Reads the grid file in a fixed order: four bound floats, the cell size, a pathing count with
    /// typed pathings, then a point count with typed points. Each point is a type int, an id int
    /// and two floats.
    /// </summary>
    private void LoadEditorFile()
    {
        BinaryReader reader = GetGridFileReader();

        if(reader == null)
        {
            Log.PrintError("ERROR: Cannot load grid for " + PlayerContext.S.CurrentFreeSpaceID + "!");
            return;
        }

        borderline.xMin = reader.ReadSingle();
        borderline.xMax = reader.ReadSingle();
        borderline.yMin = reader.ReadSingle();
        borderline.yMax = reader.ReadSingle();

        GridCellSize = reader.ReadSingle();

        int count = reader.ReadInt32();

        // Note that these are cropped to int. Actual width/height may be bigger, but never smaller than this.
        GridWidth = (int)Math.Floor(borderline.width / GridCellSize);
        GridHeight = (int)Math.Floor(borderline.height / GridCellSize);

        Pathings = new Dictionary<string, FreeSpacePathing>();

        for (int i = 0; i < count; i++)
        {
            int type = reader.ReadInt32();

            switch (type)
            {
                // Type 0 is an area pathing sized to the grid, and its passable points are
                // computed right after loading.
                case 0:
                    FreeSpaceAreaPathing pathing = new FreeSpaceAreaPathing(GridWidth, GridHeight);
                    pathing.Load(reader);
                    pathing.CalculatePoints();

                    // An area with fewer than two passable cells throws and ends the level load.
                    if (pathing.PassablePoints.Count < 2)
                        throw new Exception("Empty or 1-cell area is not allowed");

                    Pathings.Add(pathing.Name, pathing);
                    break;

                // Type 1 is a patrol pathing, which needs no grid size.
                case 1:
                    FreeSpacePatrolPathing patrolPathing = new FreeSpacePatrolPathing();
                    patrolPathing.Load(reader);
                    Pathings.Add(patrolPathing.Name, patrolPathing);

                    break;
            }
        }

        stationPositions = new Dictionary<int, Vector2>();
        planetPositions = new Dictionary<int, Vector2>();
        objectPositions = new Dictionary<int, Vector2>();

        int numPoints = reader.ReadInt32();
        
        for(int i = 0; i < numPoints; i++)
        {
            // The position is read before the type is handled, so each point takes the same number
            // of bytes whatever its type.
            var type = (FreeSpaceEditorLevelPoint.Types)reader.ReadInt32();
            int id = reader.ReadInt32();
            var position = new Vector2(reader.ReadSingle(), reader.ReadSingle());

            switch (type)
            {
                case FreeSpaceEditorLevelPoint.Types.PlayerSpawn:
                    // If the file has several spawn points, the last one read wins.
                    PlayerSpawnPoint = position;
                    break;
                case FreeSpaceEditorLevelPoint.Types.Station:
                    // Dictionary.Add throws when the same id appears twice for one kind of point.
                    stationPositions.Add(id ,position);
                    break;
                case FreeSpaceEditorLevelPoint.Types.Planet:
                    planetPositions.Add(id, position);
                    break;
                case FreeSpaceEditorLevelPoint.Types.SpaceObject:
                    objectPositions.Add(id, position);
                    break;
                default:
                    // An unknown point type is only logged; its bytes are already read, so the
                    // reads that follow stay in step.
                    Log.PrintWarning("Unknown point type: " + type.ToString());
                    break;
            }
        }
    }

    /// <summary>
    /// Turns the scene into the grid editor: this component is destroyed, field objects are
    /// removed, and a camera is added without its gameplay components.
    /// </summary>
    private void LoadEditor()
    {
        Destroy(this);
        foreach ( Asteroids field in gameObject.GetComponentsInChildren<Asteroids>() )
            Destroy(field.gameObject);

        // Replace camera
        GameObject cam = Instantiate(Resources.Load("Prefabs/FSP_Camera")) as GameObject;
        Destroy(cam.GetComponent<Starfield>());
        Destroy(cam.GetComponent<FreeSpaceCamera>());
        Destroy(cam.GetComponent<ActionScreenCamera>());

        // Attach editors behavior monobehavior
        gameObject.AddComponent(typeof(FreeSpaceEditorsManager));
    }
    
    // Switching to/from Minimap

    public void EnableMinimap()
    {
        // A second call while already in minimap mode does nothing.
        if (IsInMinimapMode)
            return;

        SoundManager.instance.PlayAudioUI(UISoundPreset.S.MiniMapIn);

        IsInMinimapMode = true;
        GameObject minimapCamera = ActionScreenCamera.S.MinimapCamera;
        // 3D space move mode
        minimapCamera.transform.position = new Vector3(0, 0, 0) - UnityEngine.Camera.main.transform.forward*
                                           15000.0f;

        minimapCamera.active = true;
        ActionScreenCamera.S.MinimapGrid.SetActiveRecursively(true);
        prevCullingMask = ActionScreenCamera.S.camera.cullingMask;
        // A culling mask of 0 makes the main camera draw nothing while the minimap is open; the
        // old mask is kept for restoring.
        ActionScreenCamera.S.camera.cullingMask = 0;
        
        ((Behaviour)ActionScreenCamera.S.camera.GetComponent("FlareLayer")).enabled = false;

        UIArrows.Instance.ShowArrows = false;
        FreeSpaceModeController.Instance.MinimapMode = true;
        FreeSpaceArrowed.enableFrames(false);

        //Hide minimap non-inventory objects markers
        foreach (FreeSpaceBattleLoot obj in Loot)
        {
            // Frames on battle loot are hidden in minimap mode; EndDisableMinimap shows them
            // again.
            FrameSystem.Instance.Hide(obj.gameObject);
        }

        UIMinimapObjects.Instance.TrackPlayer();

        // Track actual stuff

        foreach (FreeSpaceAsteroid obj in Asteroids)
        {
            if (!obj.IsAlive)
                continue;

            UIMinimapObjects.Instance.Track(obj);
        }
        
        foreach (FreeSpaceContainer obj in Containers)
        {
            if (!obj.IsAlive)
                continue;

            UIMinimapObjects.Instance.Track(obj);
        }

        // Every living static object gets its minimap flare, but only active ones get a tracked
        // marker.
        foreach (FreeSpaceStaticObject obj in SpaceObjects)
        {
            if (!obj.IsAlive)
                continue;

            // Replace simple flare with retractible beacons
            Transform flareMinimapHide = Useful.findChildByName(obj.transform, "FlareMinimapHide");
            if (flareMinimapHide != null)
                flareMinimapHide.gameObject.SetActiveRecursively(false);

            Transform flareMinimapShow = Useful.findChildByName(obj.transform, "FlareMinimapShow");
            if (flareMinimapShow != null)
                flareMinimapShow.gameObject.SetActiveRecursively(true);

            // Filter markers for spaceobjects by activity (capturing moments, scenarios, etc.)
            if (!obj.IsActive)      
                continue;

            UIMinimapObjects.Instance.Track(obj);
        }

        // Fleets are tracked only when alive and not flying to or from a station.
        foreach (NewFreeSpaceFleet fleet in Fleets)
        {
            if (!fleet.IsAlive)
                continue;

            // We don't track minimap objects for fleet which are flying out of station.
            if (fleet.IsFlyingToOrFromStation)
                continue;

            UIMinimapObjects.Instance.Track(fleet);
        }

        UIMinimapObjects.Instance.UpdatePanels(IsInMinimapMode);

        // If something was selected before, it must be selected now.
        var previous = PlayerContext.S.FreeSpacePlayer.Selected;
        // A selected object is marked as selected again in the minimap; selections that are not
        // FreeSpaceObjects are ignored.
        if (previous != null)
        {
            if (previous is FreeSpaceObject)
                UIMinimapObjects.Instance.SelectTrackedObject((FreeSpaceObject)previous, true);
        }

        var dockingObject = DockingObject;
        // The docking station is tracked whenever it exists, with no alive or active check.
        if (dockingObject != null)
            UIMinimapObjects.Instance.Track(dockingObject);

        minimapCamera.GetComponent<MinimapCamera>().StartAnim(true);
    }

    /// <summary>
    /// Only starts the retract animation; EndDisableMinimap does the actual restore.
    /// </summary>
    public void DisableMinimap()
    {
        if (!IsInMinimapMode)
            return;

        SoundManager.instance.PlayAudioUI(UISoundPreset.S.MiniMapOut);

        // Animate retraction
        GameObject minimapCamera = ActionScreenCamera.S.MinimapCamera;

        minimapCamera.GetComponent<MinimapCamera>().StartAnim(false);
    }
    
    // end of Minimap-related code

    public void EndDisableMinimap()
    {
        IsInMinimapMode = false;

        // Any retract animation still playing is stopped before the minimap camera is turned off.
        ActionScreenCamera.S.MinimapCamera.GetComponent<MinimapCamera>().StopAnimation();
        ActionScreenCamera.S.MinimapCamera.active = false;

        ActionScreenCamera.S.MinimapGrid.SetActiveRecursively(false);


        // Puts back the culling mask saved by EnableMinimap.
        ActionScreenCamera.S.camera.cullingMask = prevCullingMask;
        ((Behaviour) ActionScreenCamera.S.camera.GetComponent("FlareLayer")).enabled = true;

        FreeSpaceModeController.Instance.MiniMapButton.Clickable = true;

        // When the minimap button is still checked, the controller leaves its minimap regime too.
        if (FreeSpaceModeController.Instance.MiniMapButton.Checked)
        {
            FreeSpaceModeController.Instance.DisableMinimapRegime();
        }

        if (UIArrows.Instance.ArrowsPanel != null)
            UIArrows.Instance.ArrowsPanel.DisableUpdates = false;
        UIArrows.Instance.ShowArrows = true;
        FreeSpaceModeController.Instance.MinimapMode = false;
        UIMinimapObjects.Instance.UpdatePanels(IsInMinimapMode);
        // Panels are updated with the mode already false, and every minimap marker is dropped.
        UIMinimapObjects.Instance.StopAllObjectsTracking();

        FreeSpaceArrowed.enableFrames(true);

        //For minimap flare-iconka
        foreach (FreeSpaceStaticObject obj in SpaceObjects)
        {
            if (!obj.IsAlive)
                continue;

            Transform flareMinimapHide = Useful.findChildByName(obj.transform, "FlareMinimapHide");
            if (flareMinimapHide != null)
                flareMinimapHide.gameObject.SetActiveRecursively(true);

            Transform flareMinimapShow = Useful.findChildByName(obj.transform, "FlareMinimapShow");
            if (flareMinimapShow != null)
                flareMinimapShow.gameObject.SetActiveRecursively(false);
        }

        foreach (FreeSpaceBattleLoot obj in Loot)
        {
            FrameSystem.Instance.Show(obj.gameObject);
        }
    }

    /// <summary>
    /// Waits until no windows are open, no UI transition plays and the controller is initialized.
    /// The object is then tracked only if minimap mode is on at that point.
    /// </summary>
    public void RaiseMinimapObjectActivated(FreeSpaceObject obj)
    {

        new Async().Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && FreeSpaceModeController.IsInitialized).Do(() => 
        {
                if (FreeSpaceModeController.Instance.MinimapMode)
                    UIMinimapObjects.Instance.Track(obj);
            }).RunImmediate();
    }

    /// <summary>
    /// Same wait as the activated case, minus the initialization check. It null-checks the
    /// controller and stops tracking only while minimap mode is on.
    /// </summary>
    public void RaiseMinimapObjectDeactivated(FreeSpaceObject obj)
    {
        new Async().Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress).Do(() => 
        {
            if ( FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.MinimapMode )
                UIMinimapObjects.Instance.StopTracking(obj);
    })
            .RunImmediate();

    }

    /// <summary>
    /// Transitions into space battle. Same as space level scene, but assumes that level is still loaded in RAM. It is literally minimal switch: all objects are still exist, merely porting them to battle terrain.
    /// </summary>
    /// <param name="fleet">Opponent Fleet to be fighted.</param>
    public void TransitionIntoBattle(NewFreeSpaceFleet fleet, bool? isPlayerAttacking = null, bool isPvp = false)
    {
        ArrowController.HideArrow();

        // With no explicit value, the player is the attacker unless the fleet moves first.
        if (isPlayerAttacking == null)
            isPlayerAttacking = !fleet.HasFirstMoveInBattle;

        // The ship's progress bar, target, area patrol and object patrols are all cancelled before
        // the fight.
        PlayerContext.S.FreeSpacePlayer.CancelProgressBarOperation();
        PlayerContext.S.FreeSpacePlayer.ClearTarget();
        PlayerContext.S.FreeSpacePlayer.StopPatrollingArea();
        PlayerContext.S.FreeSpacePlayer.CancelPatrolObjectsIfPresent();

        // Belt layouts are saved here and loaded again by the transitions out of battle.
        PlayerContext.S.DefenceBelt.SaveConfig();
        PlayerContext.S.AttackBelt.SaveConfig();

        PlayerContext.S.VisualShip.EnableBoostEffect(false);

        // End minimap to ensure all non-fight objects in scene are hidden from player
        if (S.IsInMinimapMode)
            S.EndDisableMinimap();

        // Install items needed before fight.
        foreach (var action in EventsManager.S.PermanentActions.Where(a => a.Action is Actions.InstallItemBeforeFightAction).Select(a => (Actions.InstallItemBeforeFightAction)a.Action))
            action.Install(fleet.TemplateID);

        // Every other asteroid, fleet and container is phased out, and all fleets pause, the
        // opponent included.
        PhaseOutAllObjectsForBattle(fleet);
        foreach (NewFreeSpaceFleet l in Fleets)
            l.PauseBehavior();

        // This screen change makes onCurrentScreenChange hide the quest arrow.
        PlayerContext.S.CurrentScreen = GameScreen.Battle;

        BattleStats lastBattleStats = new BattleStats();
        lastBattleStats.FleetTemplateID = fleet.TemplateID;
        PlayerContext.S.LastBattleOrMiningStats = lastBattleStats;

        // The battle component lives on the level's own GameObject and starts with the chosen
        // attacker and PvP flag.
        gameObject.AddComponent<BattleInstance>().Init(fleet, isPlayerAttacking.Value, isPvp);

        if (SoundManager.instance)
            SoundManager.instance.playMusic();

        PlayerContext.S.VisualShip.EngineOnStart();

        // Disabling Space player UI from now until in Space level after battle finished.
        PlayerContext.S.FreeSpacePlayer.disableShipPoint(false);

        // Battle updates stay off until the enter transition's callback turns them back on.
        BattleInstance.S.DisableUpdates = true;
        BattleModeController.Instance.StartTransition(true, () => { BattleInstance.S.DisableUpdates = false; });
    }

    public void TransitionOutOfBattle(bool isWon, NewFreeSpaceFleet fleet, Vector2 lastEnemyDiedPosition)
    {
        PlayerContext.S.CurrentScreen = GameScreen.FreeSpace;

        // Puts back the belt layouts saved on entry; belts with purchases in battle are then
        // capped to capacity.
        PlayerContext.S.DefenceBelt.LoadConfig();
        PlayerContext.S.AttackBelt.LoadConfig();

        if ( BattleInstance.S.HaveBoughtToBelt)
        {
            PlayerContext.S.AttackBelt.CapToCapacity();
            PlayerContext.S.DefenceBelt.CapToCapacity();
        }

        PlayerContext.S.LostPreviousBattle = !isWon;

        if (isWon)
        {
            // On a win, the reward is placed at the last enemy's death spot, and the ship
            // approaches that spot within the "approachingRange" setting.
            fleet.GiveReward(lastEnemyDiedPosition);
            PlayerContext.S.Events.KillEnemy(fleet.TemplateID);
            PlayerContext.S.Stats.KillOneEnemy(fleet.TemplateID);

            PlayerContext.S.FreeSpacePlayer.ApproachPointAfterBattle(lastEnemyDiedPosition, Data.EditorParsedData.S.Settings["approachingRange"].Value<float>());
            foreach (var consump in PlayerContext.S.LastBattleOrMiningStats.ItemsConsumed)
            {
                EventsManager.S.ConsumableUsedInBattle(fleet.TemplateID, consump.Key, consump.Value);
            }
        }
        else
        {
            PlayerContext.S.Stats.NumberOfDeaths += 1;
            // The warning appears one second later, and only on the first death.
            if (PlayerContext.S.Stats.NumberOfDeaths == 1)
            {
                new Async().Wait(1.0f).Do(() =>
                {
                    WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                    WarningMessageBox.DescriptionText = Localization.Instance.Get("FreeSpace.FirstDeathMessage");
                    WarningMessageBox.AllowCancelButton = false;
                    WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
                    WarningMessageBox.OkButtonClick = () => { };
                    UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
                }).Run();
            }
            // After a loss, the ship stops and turns invisible for two seconds. Input is then
            // unblocked, and the ship is shown again if the free-space screen is up.
            PlayerContext.S.FreeSpacePlayer.SpeedMagnitude = 0.0f;
            PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath = true;
            new Async().Wait(2.0f).Do(() =>
            {
                UIGlobal.BlockInput = false;

                if (PlayerContext.S.FreeSpacePlayer != null)
                    PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath = false;
                if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
                    PlayerContext.S.VisualShip.IsVisible = true;
            }).Run();
        }
        PlayerContext.S.WasLastBattleWon = isWon;

        // ToArray copies the items first, so removing a slot does not disturb the loop. An item
        // with 1 battle left drops to 0 and is removed.
        foreach (var item in PlayerContext.S.ShipSlots.Items.Where(a => a.BattlesLimitMax > 0).ToArray())
        {
            item.BattlesLimitLeft--;
            item.ClearAllStatsCache();
            if (item.BattlesLimitLeft == 0)
            {
                var slotID = PlayerContext.S.ShipSlots.GetItemInventoryID(item);
                PlayerContext.S.ShipSlots.RemoveItem(slotID);
            }
        }

        // Revert zoom to pre-battle value
        ActionScreenCamera.S.ZoomingAnimation = new Async().Repeat(() => new Async().Do(() =>
        {
            if (ActionScreenCamera.S.Distance < ActionScreenCamera.S.freeSpaceMaxDistance)
                ActionScreenCamera.S.Distance = Mathf.Min(ActionScreenCamera.S.freeSpaceMaxDistance, ActionScreenCamera.S.Distance + SpaceTime.deltaTime * 800);
            else
                ActionScreenCamera.S.Distance = Mathf.Max(ActionScreenCamera.S.freeSpaceMaxDistance, ActionScreenCamera.S.Distance - SpaceTime.deltaTime * 800);

        }), () => !(ActionScreenCamera.S.Distance == ActionScreenCamera.S.freeSpaceMaxDistance));
        ActionScreenCamera.S.ZoomingAnimation.Run();


        // Everything phased out comes back and every fleet resumes, the fought fleet included.
        PhaseInAllObjectsAfterBattle();
        foreach (NewFreeSpaceFleet l in Fleets)
            l.ContinueBehavior();

        PlayerContext.S.VisualShip.EngineOff();
        fleet.EngineOff();

        // play music if not playing already
        if (SoundManager.instance)
            SoundManager.instance.playMusic();

        // The next arrow refresh will select the quest target.
        ShouldSelectOnUpdateArrows = true;

        PlayerContext.S.SaveToDisk();

        SocialStats.S.ReportDataFleetCombat(fleet.TemplateID, fleet.Level, isWon);

        // The race comes from the first ship of the fleet template; the destroyed-ships
        // achievement counts all ships in that template.
        string race = Data.EditorParsedData.S.Ships[Data.EditorParsedData.S.NewFleets[fleet.TemplateID].Ships[0].ShipTemplateID.ToString()][(object)"race"].ToString();
        SocialStats.S.AchievementDestroyShips(race, Data.EditorParsedData.S.NewFleets[fleet.TemplateID].Ships.Length);
        
        // here's normal transition out of battle
        UITransitionManager.Instance.AnimationEndAction = () => { 
            if (PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath)
                UIGlobal.BlockInput = true;
        };
        BattleModeController.Instance.StartTransition(false);
    }

    public void TransitionIntoMining(FreeSpaceAsteroid freeSpaceAsteroid)
    {
        ArrowController.HideArrow();

        PlayerContext.S.FreeSpacePlayer.CancelProgressBarOperation();
        PlayerContext.S.FreeSpacePlayer.ClearTarget();
        PlayerContext.S.FreeSpacePlayer.StopPatrollingArea();

        PlayerContext.S.VisualShip.EnableBoostEffect(false);

        // End minimap to ensure all non-fight objects in scene are hidden from player
        if (S.IsInMinimapMode)
            S.EndDisableMinimap();

        // Switch player state from FreeSpaceState to BattleTerrainState
        PlayerContext.S.CurrentScreen = GameScreen.Mining;

        PlayerContext.S.LastBattleOrMiningStats = new MiningStats();

        // The mining component is added before the other objects are phased out.
        gameObject.AddComponent<MiningInstance>().Init(freeSpaceAsteroid);

        // Only the mined asteroid stays visible.
        PhaseOutAllObjectsForBattle(freeSpaceAsteroid);
        foreach (NewFreeSpaceFleet l in Fleets)
            l.PauseBehavior();

        if (SoundManager.instance)
            SoundManager.instance.playMusic();

        PlayerContext.S.VisualShip.EngineOnStart();

        // Disabling Space player UI from now until in Space level after battle finished.
        PlayerContext.S.FreeSpacePlayer.disableShipPoint(false);

        // Any running zoom is disposed first, so two zooms never fight over the distance.
        if ( ActionScreenCamera.S.ZoomingAnimation != null )
            ActionScreenCamera.S.ZoomingAnimation.Dispose();

        ActionScreenCamera.S.ZoomingAnimation = new Async().Repeat(() => new Async().Do(() =>
        {
            // The sign gives the direction: +1 when the mining distance is farther away, -1 when
            // nearer, 0 when already there.
            int sign = Math.Sign(ActionScreenCamera.S.miningDistance - ActionScreenCamera.S.Distance);

            // Min caps an increase and Max caps a decrease at the target. From 1000 toward 400
            // with a 0.05 s frame, 1000 - 40 = 960.
            Func<float, float, float> amin = sign == +1 ? (Func<float, float, float>) Mathf.Min : Mathf.Max;
            ActionScreenCamera.S.Distance = amin(ActionScreenCamera.S.miningDistance, ActionScreenCamera.S.Distance + sign * SpaceTime.deltaTime * 800);

        }), () => !(ActionScreenCamera.S.Distance == ActionScreenCamera.S.miningDistance));
        ActionScreenCamera.S.ZoomingAnimation.Run();

        BattleModeController.Instance.StartTransition(true, () => 
        { 
            // Runs once the enter transition ends and activates the mining UI.
            MiningInstance.OnMiningUIActivated();
        });
    }

    public void TransitionOutOfMining(MultipleRewards reward)
    {
        PlayerContext.S.CurrentScreen = GameScreen.FreeSpace;

        // The stats, events and kill all rely on CurrentMiningAsteroid, which is cleared only
        // after the reward is claimed.
        PlayerContext.S.Stats.AsteroidMined(PlayerContext.S.CurrentMiningAsteroid.TemplateID);
        PlayerContext.S.Events.ExtractAsteroid(PlayerContext.S.CurrentMiningAsteroid.TemplateID);
        PlayerContext.S.CurrentMiningAsteroid.Kill();

        PlayerContext.S.Ship.RecalcMainParameters(false, true);

        PhaseInAllObjectsAfterBattle();
        foreach (NewFreeSpaceFleet l in Fleets)
            l.ContinueBehavior();

        var items = RewardUtility.GetItems(reward);
        // The mining achievement gets the amount of the first rewarded item only.
        if (items.Count() > 0)
            SocialStats.S.AchievementMining(items.First().Amount);

        reward.Source = "loot";
        // The reward is claimed with source "loot" against the asteroid, before the reference is
        // cleared below.
        reward.Claim(PlayerContext.S.CurrentMiningAsteroid, true);

        PlayerContext.S.CurrentMiningAsteroid = null;


        PlayerContext.S.VisualShip.EngineOff();

        // play music if not playing already
        if (SoundManager.instance)
            SoundManager.instance.playMusic();

        ShouldSelectOnUpdateArrows = true;

        BattleModeController.Instance.StartTransition(false);

        PlayerContext.S.SaveToDisk();
    }

    /// <summary>
    /// Phases out every asteroid, fleet and container except those passed in, and turns off
    /// interaction on static objects and loot.
    /// </summary>
    private void PhaseOutAllObjectsForBattle(params FreeSpaceObject[] except)
    {
        foreach (FreeSpaceObject obj in AllFreeSpaceObjects.Where(a => a.Type == ObjectTypes.Asteroid || a.Type == ObjectTypes.Fleet || a.Type == ObjectTypes.Container).Except(except))
            obj.PhaseOutOfBattle();

        // Cast requires every static object and loot item to be an IHasInteraction; entries
        // without an interaction entry are skipped.
        foreach (IHasInteraction interactive in SpaceObjects.Cast<IHasInteraction>().Concat(Loot.Cast<IHasInteraction>()))
        {
            if (interactive.InteractionEntry != null)
                interactive.InteractionEntry.IsActive = false;
        }
    }

    private void PhaseInAllObjectsAfterBattle()
    {
        // Takes no exception list, so the objects kept out of the phase-out come back in as well.
        foreach (FreeSpaceObject obj in AllFreeSpaceObjects.Where(a => a.Type == ObjectTypes.Asteroid || a.Type == ObjectTypes.Fleet || a.Type == ObjectTypes.Container))
            obj.PhaseInAfterBattle();

        foreach (IHasInteraction interactive in SpaceObjects.Cast<IHasInteraction>().Concat(Loot.Cast<IHasInteraction>()))
        {
            if (interactive.InteractionEntry != null)
                interactive.InteractionEntry.IsActive = true;
        }
    }

    public void TransitionOutOfPvpBattle(bool isWon, bool isInterrupted, NewFreeSpaceFleet fleet)
    {
        // The PvP opponent is removed from Fleets and destroyed before the other fleets resume.
        Fleets.Remove(fleet);
        Destroy(fleet.gameObject);

        PlayerContext.S.CurrentScreen = GameScreen.FreeSpace;

        PlayerContext.S.DefenceBelt.LoadConfig();
        PlayerContext.S.AttackBelt.LoadConfig();
        PlayerContext.S.Ship.ResetPools();

        // Read before the transition starts, so the count reported later is this battle's turn
        // count.
        int numTurns = BattleInstance.S.CurrentTurn;

        if (BattleInstance.S.HaveBoughtToBelt)
        {
            PlayerContext.S.AttackBelt.CapToCapacity();
            PlayerContext.S.DefenceBelt.CapToCapacity();
        }

        PlayerContext.S.LostPreviousBattle = !isWon;

        // A PvP loss hides and stops the ship for two seconds, as in a normal battle, but does not
        // count a death.
        if (!isWon)
        {
            PlayerContext.S.FreeSpacePlayer.SpeedMagnitude = 0.0f;
            PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath = true;
            new Async().Wait(2.0f).Do(() =>
            {
                UIGlobal.BlockInput = false;

                if (PlayerContext.S.FreeSpacePlayer != null)
                    PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath = false;
                if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
                    PlayerContext.S.VisualShip.IsVisible = true;
            }).Run();
        }

        // Revert zoom to pre-battle value
        ActionScreenCamera.S.ZoomingAnimation = new Async().Repeat(() => new Async().Do(() =>
        {
            if (ActionScreenCamera.S.Distance < ActionScreenCamera.S.freeSpaceMaxDistance)
                ActionScreenCamera.S.Distance = Mathf.Min(ActionScreenCamera.S.freeSpaceMaxDistance, ActionScreenCamera.S.Distance + SpaceTime.deltaTime * 800);
            else
                ActionScreenCamera.S.Distance = Mathf.Max(ActionScreenCamera.S.freeSpaceMaxDistance, ActionScreenCamera.S.Distance - SpaceTime.deltaTime * 800);

        }), () => !(ActionScreenCamera.S.Distance == ActionScreenCamera.S.freeSpaceMaxDistance));
        ActionScreenCamera.S.ZoomingAnimation.Run();

        PhaseInAllObjectsAfterBattle();
        foreach (NewFreeSpaceFleet l in Fleets)
            l.ContinueBehavior();

        PlayerContext.S.VisualShip.EngineOff();

        // play music if not playing already
        if (SoundManager.instance)
            SoundManager.instance.playMusic();

        ShouldSelectOnUpdateArrows = true;

        PlayerContext.S.SaveToDisk();

        UITransitionManager.Instance.AnimationEndAction = () => {
            if (PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath)
                UIGlobal.BlockInput = true;
        };
        BattleModeController.Instance.StartTransition(false);

        foreach (var item in PlayerContext.S.ShipSlots.Items.Where(a => a.BattlesLimitMax > 0).ToArray())
        {
            item.BattlesLimitLeft--;
            item.ClearAllStatsCache();
            if (item.BattlesLimitLeft == 0)
            {
                var slotID = PlayerContext.S.ShipSlots.GetItemInventoryID(item);
                PlayerContext.S.ShipSlots.RemoveItem(slotID);
            }
        }

        // An interrupted battle is never reported; otherwise the result is reported once the
        // battle transition animation has finished.
        if (!isInterrupted)
        {
            new Async().Wait(() => !BattleModeController.Instance.IsAnimationInProgress).Do(() =>
            {
                PlayerContext.S.Pvp.BattleIsFinished(isWon, numTurns);
            }).Run();
        }
    }
}
