/*
 * Base for objects placed in free space (asteroids, containers, fleets, planets, stations and
 * other static objects) that loads shared settings from editor data, keeps them alive, visible,
 * clickable and framed, and handles their respawn and quest giving. Subclasses call
 * LoadFromEditorData, then Init with their visual; Start waits for loading to end before enabling
 * Update through isStarted. Each Update checks the spawn schedule, shows or hides the object by
 * its activation condition, runs the subclass OnUpdate and re-rates owned events about once per
 * second. IsAlive, IsActive, isPhasedOutOfBattle and the station flights together decide frame
 * tracking in _UpdateFramesState, which every state change calls again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

using Action = System.Action;
using Object = UnityEngine.Object;

[JsonObject(MemberSerialization.OptIn)]
public abstract class FreeSpaceObject : NavigationBase, UIFrameIndicator.IDataProvider, ICanBeLoadedFromEditorData, IHasTrait<FreeSpaceArrowed>, IHasInteraction, ISelectable
{
    #region Fields
    /// <summary>
    /// Serialized; when set, a dead object is never shown again by Update.
    /// </summary>
    [JsonProperty]
    protected bool DisableRespawn = false;

    protected float zdepth;

    /// <summary>
    /// Seconds between re-rating OwnedEvents in Update.
    /// </summary>
    protected float ownedEventsCheckInterval = 1f;
    protected FramePrefabController.FrameType FrameType = FramePrefabController.FrameType.Static;
    protected FrameManager.FrameManagerType FrameTypeNew = FrameManager.FrameManagerType.Frendly;
    public FrameManager.FrameManagerType FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFriendly;

    public ArrowType UIArrowType = ArrowType.SPACE_OBJECT;

    protected string ArrowIconName = "dummy";
    /// <summary>
    /// Starts at 0, so the first Update that gets past the spawn and activation checks rates the
    /// owned events at once.
    /// </summary>
    protected float ownedEventsCheckTimer;
    protected int[] refEvents;
    protected float scale1, scale2;
    protected RandomRange rotSpeed;
    protected Vector3 rotAxis;
    protected Vector2 position;
    protected bool isStarted;
    private Async progressBarOperation;

    public string ActionText;
    public float ActionTime;
    public Actions.ScanningAction ScanningAction = null;
    public bool LastScannedActionLaunched = false;

    protected MeshRenderer render;
    protected bool isPhasedOutOfBattle;

    /// <summary>
    /// One instance refilled every frame by Update and used only as the key for looking up a
    /// pending spawn.
    /// </summary>
    private FreeSpaceSpawnsManager.ObjectSpawnInfo spawnSearchInfo = new FreeSpaceSpawnsManager.ObjectSpawnInfo();
    #endregion

    #region Computed fields
    [JsonProperty]
    public int TemplateID { get; set; }

    [JsonProperty]
    public bool IsAlive { get; set; }

    public bool IsFlyingToOrFromStation { get { return IsFlyingToStation || IsFlyingFromStation; } }

    [JsonProperty]
    public bool IsFlyingToStation { get; set; }

    [JsonProperty]
    public bool IsFlyingFromStation { get; set; }

    [JsonProperty("docking_pos")]
    public Vector3 DockingPos { get; set; }

    [JsonProperty("docking_vector")]
    public Vector3 DockingVector { get; set; }

    protected float RespawnDelay { get; private set; }

    [JsonProperty]
    public bool IsNotSpawningAtAllDueToAmountRandomization { get; set; }


    FreeSpaceArrowed IHasTrait<FreeSpaceArrowed>.Trait { get { return Interactable; } }

    public string Title { get; protected set; }

    public string Description { get; private set; }

    public string[] Model { get; protected set; }

    public GameObject Visual { get; protected set; }

    public virtual string Icon { get { return "dummy"; } }

    public InteractionSize InteractionSize { get; protected set; }

    public InteractionManager.Entry InteractionEntry { get; private set; }

    public ObjectActivation ActivationType { get; protected set; }

    public List<OwnedEventWithStatus> OwnedEvents { get; protected set; }

    /// <summary>
    /// Reads the CanBeLaunched flags that Update refreshes each check interval, so it can lag by up
    /// to that interval.
    /// </summary>
    public bool HasActiveOwnedEvent { get { return OwnedEvents.Any(a => a.CanBeLaunched); } }

    protected Conditions.Condition ActivationCondition { get; set; }

    public FreeSpaceArrowed Interactable { get; protected set; }

    public List<int> DropTables { get; private set; }

    public int UIDAmongObjectsOfSameTemplate { get; set; }

    public int CountObjectsOfSameTemplate { get; set; }

    protected virtual bool OnPlayerContact() { return true; }

    public bool IsSelectable { get; protected set; }

    public abstract Vector2 GamePosition { get; }

    #endregion

    #region Methods

    protected FreeSpaceObject() : base() { }

    /// <summary>
    /// Reads what every free-space object shares from its editor entry. Subclasses read their own
    /// keys, and ActivationCondition, around this call. "model" is a list or a comma-separated
    /// string of prefab paths; "scale" and "rotationSpeed" are a number or a [min, max] pair;
    /// "position" is an [x, y] pair, absent for objects placed by the level; "drops" and "events"
    /// are id lists like NumberedArrayJsonConverterInt reads; "respawn" is in minutes.
    /// </summary>
    public virtual void LoadFromEditorData(JToken t)
    {
        TemplateID = t["id"].Value<int>();
        // The short name wins over the full title when both are present.
        Title = t["shortName"].ValueDefaultIfNull<string>() ?? t["title"].ValueDefaultIfNull<string>();
        Description = t["description"].ValueDefaultIfNull<string>();

        var model = t["model"];
        // A missing "model" yields an empty list, and a string such as "a.prefab, b" is split on
        // commas with empty pieces dropped.
        var models = model == null ? new string[0]
            : model.Type == JTokenType.Array ? model.Values<string>().ToArray()
            : model.Value<string>().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        // Each entry is trimmed and then passed through removeStringPostfix with ".prefab".
        Model = models.Select(a => Useful.removeStringPostfix(a.Trim(), ".prefab")).ToArray();

        zdepth = t["depth"].ValueDefaultIfNull<float>();
        // Absent scale gives 1..1 and absent rotation speed gives 0..0; see ReadRange.
        var scale = ReadRange(t["scale"], 1f);
        scale1 = scale.Min;
        scale2 = scale.Max;
        rotSpeed = ReadRange(t["rotationSpeed"], 0f);
        // Random unit axis per object, built from three components in -0.5..0.5 and then
        // normalized.
        rotAxis = new Vector3(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f).normalized;
        var pos = t["position"] as JArray;
        // Objects without "position" get (0, 0) here.
        position = pos == null ? Vector2.zero : new Vector2(pos[0].Value<float>(), pos[1].Value<float>());

        RespawnDelay = t["respawn"].ValueDefaultIfNull<float>();
        DropTables = ReadIds(t["drops"]).ToList();
        refEvents = ReadIds(t["events"]);
        ActionText = t["actionText"].ValueDefaultIfNull<string>();
        ActionTime = t["actionTime"].ValueDefaultIfNull<float>();
        // Reset here; Show makes an object with this value active as soon as it spawns.
        ActivationType = ObjectActivation.ConstantActivation;

        // Events that name this object among their owners and are not completed yet.
        OwnedEvents = EditorParsedData.S.GameEventLaunchInfos.Values
            .Where(a => a.Owners != null &&
                a.Owners.Any(b => b.Type == Type && b.TemplateIDs.Contains(TemplateID)) &&
                !EventsManager.S.Opt.CompletedEventIDs.Contains(a.ID))
            .Select(a => new OwnedEventWithStatus(a))
            .ToList();
    }

    /// <summary>
    /// A null token gives def..def, an array goes to RandomRange's JArray constructor, and a single
    /// number n gives n..n, e.g. "scale": 2 gives scale1 = scale2 = 2.
    /// </summary>
    private static RandomRange ReadRange(JToken t, float def)
    {
        if (t == null)
            return new RandomRange(def, def);
        if (t.Type == JTokenType.Array)
            return new RandomRange((JArray)t);
        return new RandomRange(t.Value<float>(), t.Value<float>());
    }

    /// <summary>
    /// Accepts an array or an object, taking an object's property values in order; an entry that is
    /// itself an array contributes its first element, so [[5, 1], 9] gives {5, 9}. A null token
    /// gives an empty array.
    /// </summary>
    private static int[] ReadIds(JToken t)
    {
        if (t == null)
            return new int[0];
        var items = t.Type == JTokenType.Object ? ((JObject)t).PropertyValues() : t.Children();
        return items.Select(a => (a.Type == JTokenType.Array ? a[0] : a).Value<int>()).ToArray();
    }

    protected abstract void OnSpawn();

    protected abstract void OnUpdate();

    /// <summary>
    /// Maps the concrete subclass to ObjectTypes. A static object gets its type from its own
    /// ObjectType, and any other class or unhandled static type throws.
    /// </summary>
    public ObjectTypes Type
    {
        get
        {
            if (this is FreeSpaceAsteroid) return ObjectTypes.Asteroid;
            else if (this is FreeSpaceContainer) return ObjectTypes.Container;
            else if (this is NewFreeSpaceFleet) return ObjectTypes.Fleet;
            else if (this is FreeSpaceStaticObject)
            {
                switch (((FreeSpaceStaticObject)this).ObjectType)
                {
                    case FreeSpaceStaticObject.SpaceObjectType.Planet:
                        return ObjectTypes.Planet;
                    case FreeSpaceStaticObject.SpaceObjectType.SpaceObject:
                        return ObjectTypes.SpaceObject;
                    case FreeSpaceStaticObject.SpaceObjectType.Station:
                        return ObjectTypes.Station;
                }
            }
            throw new Exception("WTF");
        }
    }

    /// <summary>
    /// Requires both IsAlive and IsActive.
    /// </summary>
    public virtual bool TrackingEnabled
    {
        get { return IsAlive && IsActive; }
    }
    [JsonProperty]
    protected bool _isActive;
    /// <summary>
    /// Every set, even to the same value, re-runs _UpdateFramesState, so setting it is the usual
    /// way to refresh frame tracking.
    /// </summary>
    public bool IsActive
    {
        get { return _isActive; }
        set
        {
            _isActive = value;
            _UpdateFramesState();
        }
    }

    /// <summary>
    /// Stations get the station button; everything else, planets included, gets the generic
    /// space-object one.
    /// </summary>
    public virtual UIMinimapButton.Types MinimapButtonType
    {
        get
        {
            if (this is FreeSpaceStaticObject)
                if (((FreeSpaceStaticObject)this).ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station)
                    return UIMinimapButton.Types.STATION;
            return UIMinimapButton.Types.SPACE_OBJECT;
        }
    }

    /// <summary>
    /// Tracks the object only while it is active, alive, not phased out of battle and not flying to
    /// or from a station; any other state stops tracking. FrameManager is used when enabled,
    /// otherwise FrameSystem, whose stop call is skipped while a level is loading or when it has no
    /// instance.
    /// </summary>
    public virtual void _UpdateFramesState()
    {
        if (_isActive && IsAlive && !isPhasedOutOfBattle && !IsFlyingToOrFromStation)
        {
            if (FrameManager.Enable)
            {
                FrameManager.Instance.Track(InteractionEntry, FrameTypeNew, this);
            }
            else
            {
                FrameSystem.Instance.Track(gameObject, FrameType, this);
            }
            // Frames are tracked in minimap mode but only shown outside it.
            if (!FreeSpaceLevel.S.IsInMinimapMode)
            {
                FrameSystem.Instance.Show(gameObject);
                if (Interactable != null)
                {
                    Interactable.ForceVisibilityUpdate();
                }
            }
        }
        else
        {
            if (FrameManager.Enable)
            {
                FrameManager.Instance.StopTrack(InteractionEntry);
            }
            else if (!Application.isLoadingLevel && (FrameSystem.Instance != null))
            {
                FrameSystem.Instance.StopTracking(gameObject);
            }
        }
    }

    /// <summary>
    /// Called by subclasses once the visual exists, since render and Interactable come from it.
    /// When creatingNew is false, _isActive keeps its deserialized value.
    /// </summary>
    protected void Init(GameObject visual, bool creatingNew)
    {
        gameObject.name = GetType().Name + " - " + Title;

        Visual = visual;
        render = Visual.transform.GetComponentInChildren<MeshRenderer>();

        Interactable = new FreeSpaceArrowed(gameObject, UIArrowType, false, ArrowIconName);
        Interactable.Init(Visual);

        if (creatingNew)
        {
            _isActive = (ActivationType != ObjectActivation.ForbidActivation);
        }
        // Sets the field rather than IsVisible so the visual is not toggled before Start decides
        // visibility.
        isVisible = true;

        InteractionSize = new InteractionSize(new Vector2(125f, 125f), new Vector2(250f, 250f), 500f, 1000f);
        IsSelectable = true;
    }

    public override void Start()
    {
        // Waits for the player context to finish loading. The Unity null check skips work when the
        // component was destroyed meanwhile.
        new Async()
            .Wait(() => !PlayerContext.S.IsLoading)
            .Do(delegate
                {
                    if (this == null) return;

                    IsVisible = IsAlive;
                    IsClickable = IsVisible;
                    _UpdateFramesState();
                    // Until this is set, IsDisableUpdate makes Update return at once.
                    isStarted = true;
                }).Run();
    }

    public virtual void Dispose()
    {
        // Going through the property stops frame tracking.
        IsActive = false;
        CancelProgressBar();
    }

    public override void Update()
    {
        if (IsDisableUpdate)
        {
            return;
        }

        // Objects dropped by amount randomization are hidden once and never updated further.
        if (IsNotSpawningAtAllDueToAmountRandomization)
        {
            if (IsAlive)
            {
                Hide();
            }
            return;
        }

        if (gameObject == null || render == null)
        {
            return;
        }

        // Hide without isImmediate leaves the visual on; it is switched off here once the dead
        // object's renderer is no longer visible.
        if (!IsAlive && !render.isVisible)
        {
            IsVisible = false;
        }

        // Ticks the arrow before the pause and spawn checks, so it runs even when the object is
        // waiting to spawn.
        Interactable.tick();

        if (PlayerContext.S.IsPaused)
        {
            return;
        }

        spawnSearchInfo.FreeSpaceID = PlayerContext.S.CurrentFreeSpaceID;
        spawnSearchInfo.TemplateID = TemplateID;
        spawnSearchInfo.UIDSameTemplate = UIDAmongObjectsOfSameTemplate;
        FreeSpaceSpawnsManager.ObjectSpawnInfo objectSpawnInfo;
        // A scheduled spawn in the future holds the whole update; once its time has passed the
        // entry is removed and the object may respawn below.
        if (FreeSpaceSpawnsManager.S.ObjectSpawnsMapping.TryGetValue(spawnSearchInfo, out objectSpawnInfo))
        {
            if (objectSpawnInfo.SpawnTime > DateTime.UtcNow)
            {
                return;
            }
            FreeSpaceSpawnsManager.S.RemoveObjectSpawn(this);
        }

        if (!IsAlive)
        {
            // Dead objects respawn only when respawn is allowed and ActivationCondition holds; a
            // live object whose condition fails is hidden and skips this frame.
            if (DisableRespawn || (!ActivationCondition))
            {
                return;
            }
            Show();
        }
        else if (!ActivationCondition)
        {
            Hide();
            return;
        }
        base.Update();

        OnUpdate();

        // Countdown on SpaceTime.deltaTime; each time it reaches zero it resets to
        // ownedEventsCheckInterval and every owned event is re-rated.
        ownedEventsCheckTimer -= SpaceTime.deltaTime;
        if (ownedEventsCheckTimer <= 0)
        {
            ownedEventsCheckTimer = ownedEventsCheckInterval;
            foreach (var evnt in OwnedEvents)
            {
                // An event can launch only when this object is its chosen giver (CanGiveQuest),
                // its previous event, if any, is completed, it is not already active, it is not
                // completed, the repeat rule allows it and its own activation condition holds.
                evnt.CanBeLaunched =
                    CanGiveQuest(evnt.Event)
                         &&
                    (!evnt.Event.PreviousEventID.HasValue || EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.Event.PreviousEventID.Value))
                        &&
                    (!EventsManager.S.ActiveEvents.Any(a => a.TemplateID == evnt.Event.ID)
                        &&
                     EventsManager.S.RepeatedEventCanBeLaunched(evnt.Event.ID)
                        &&
                     !EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.Event.ID))
                        &&
                     evnt.Event.ActivationCondition;
            }
        }
    }

    /// <summary>
    /// True while there is no level, while paused or loading, and before Start's deferred setup has
    /// run.
    /// </summary>
    protected bool IsDisableUpdate { get { return FreeSpaceLevel.S == null || PlayerContext.S.IsPaused || PlayerContext.S.IsLoading || !isStarted; } }

    /// <summary>
    /// No effect while phased out of battle or already alive. Otherwise runs the subclass OnSpawn
    /// first, then turns on visibility, life and clicks.
    /// </summary>
    public virtual void Show()
    {
        if (isPhasedOutOfBattle)
        {
            return;
        }
        if (!IsAlive)
        {
            OnSpawn();
            IsVisible = true;
            IsAlive = true;
            IsClickable = true;

            // Constant activation turns the object active; other activation types keep their
            // current _isActive and only refresh frames.
            if (ActivationType == ObjectActivation.ConstantActivation)
            {
                IsActive = true;
            }
            else
            {
                _UpdateFramesState();
            }
            
            FreeSpaceLevel.S.RaiseMinimapObjectActivated(this);
        }
    }

    /// <summary>
    /// No effect on an object that is already dead. Clearing IsActive first stops frame tracking;
    /// clicks are unregistered through IsClickable.
    /// </summary>
    public virtual void Hide(bool isImmediate = false)
    {
        if (IsAlive)
        {
            IsActive = false;
            IsAlive = false;
            IsClickable = false;
            if (isImmediate) IsVisible = false;
            FreeSpaceLevel.S.RaiseMinimapObjectDeactivated(this);
        }
    }

    /// <summary>
    /// The flag is set before _UpdateFramesState so that call stops tracking; a live object also
    /// stops being clickable and visible.
    /// </summary>
    public virtual void PhaseOutOfBattle()
    {
        isPhasedOutOfBattle = true;
        _UpdateFramesState();
        if (IsAlive)
        {
            IsClickable = false;
            IsVisible = false;
        }
    }
    /// <summary>
    /// Does nothing unless phased out. Clicks and visibility return only for live objects, and the
    /// flag is cleared before frames are refreshed so tracking can resume.
    /// </summary>
    public virtual void PhaseInAfterBattle()
    {
        if (!isPhasedOutOfBattle)
        {
            return;
        }
        if (IsAlive)
        {
            IsClickable = true;
            IsVisible = true;
        }
        isPhasedOutOfBattle = false;

        _UpdateFramesState();
    }

    /// <summary>
    /// Ignored unless the object is active, alive and the game is not paused; the subclass result
    /// is discarded.
    /// </summary>
    public void DoContact()
    {
        if (!IsActive || !IsAlive || PlayerContext.S.IsPaused) return;

        OnPlayerContact();
    }

    /// <summary>
    /// Spreads an event's quest over candidate givers. iter counts every (owner, template) pair and
    /// satisfiedOwnersCount keeps the flat index of the last pair matching this object. For event
    /// ID 7 with owner lists of 3 and 2 templates, iter = 5 and the pair at index 7 % 5 = 2 must
    /// match; with CountObjectsOfSameTemplate = 3 the object's UID must be 7 % 3 = 1. Both divisors
    /// must be nonzero.
    /// </summary>
    public bool CanGiveQuest(GameEventLaunchInfo info)
    {
        int iter = 0;
        int satisfiedOwnersCount = 0;
        for (int ownerId = 0; ownerId < info.Owners.Length; ownerId++)
        {
            ObjectTypeAndId owner = info.Owners[ownerId];

            for (int templateIndex = 0; templateIndex < owner.TemplateIDs.Length; templateIndex++)
            {
                if (owner.Type == Type && owner.TemplateIDs[templateIndex] == TemplateID)
                {
                    satisfiedOwnersCount = iter;
                }
                ++iter;
            }
        }

        return UIDAmongObjectsOfSameTemplate == (info.ID % CountObjectsOfSameTemplate)
            &&
               satisfiedOwnersCount == (info.ID % iter);
    }

    public UIFrameIndicator.ViewType ViewType { get { return UIFrameIndicator.ViewType.FreeSpace; } }

    public virtual string ObjectName { get { return Title; } }

    public virtual int Level { get { return 0; } }

    /// <summary>
    /// Free-space objects report no health; both values are fixed at 0.
    /// </summary>
    public float MaxHealth { get { return 0; } }

    public float Health { get { return 0; } }

    public virtual float MaxActionProgress { get; set; }

    public virtual float ActionProgress { get; set; }

    public virtual bool IsActionProgressVisible { get; set; }

    public virtual string ActionLabel { get; set; }

    /// <summary>
    /// The setter acts only on a change. Fleets forward the flag to their visual ship, and every
    /// other object switches its whole Visual hierarchy on or off.
    /// </summary>
    public virtual bool IsVisible
    {
        get
        {
            return isVisible;
        }
        set
        {
            if (isVisible != value)
            {
                isVisible = value;
                if (this is NewFreeSpaceFleet)
                {
                    ((NewFreeSpaceFleet)this).Context.VisualShip.IsVisible = isVisible;
                }
                else
                {
                    Visual.SetActiveRecursively(isVisible);
                }
            }
        }
    }

    protected bool isVisible;

    private bool isClickable;
    /// <summary>
    /// Setting true registers the object with InteractionManager, with OnClick as the callback, and
    /// stores the entry; setting false stops frame tracking on that entry before unregistering and
    /// clearing it.
    /// </summary>
    public bool IsClickable
    {
        get
        {
            return isClickable;
        }
        set
        {
            if (isClickable != value)
            {
                // Planets never become clickable
                if (value &&
                    (this is FreeSpaceStaticObject) &&
                    ((FreeSpaceStaticObject)this).ObjectType == FreeSpaceStaticObject.SpaceObjectType.Planet)
                {
                    return;
                }

                isClickable = value;
                if (isClickable)
                {
                    InteractionEntry = InteractionManager.Register(gameObject, ActionScreenCamera.S.camera, InteractionSize.AreaProvider, OnClick);
                }
                else
                {
                    if (FrameManager.Enable)
                    {
                        FrameManager.Instance.StopTrack(InteractionEntry);
                    }
                    InteractionManager.Unregister(gameObject);
                    InteractionEntry = null;
                }
            }
        }
    }

    /// <summary>
    /// Ignores taps while a window is open or a UI transition runs, and passes them to the player
    /// only in the tutorial states listed; all others return false.
    /// </summary>
    protected virtual bool OnClick()
    {
        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress) return false;

        if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.NoConstraints ||
            PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanSelectFleet ||
            PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanGatherContainers ||
            PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanDoAnythingExceptInterface)
            return PlayerContext.S.FreeSpacePlayer.OnFrameTap(gameObject, false);

        return false;
    }

    /// <summary>
    /// Replaces any running bar. With SkipSecondExecution set, ScanningCheck runs on every other
    /// launch: false runs the check and flips to true, the next launch skips it and flips back.
    /// Without it the check runs every time and the flag is left alone.
    /// </summary>
    public void LaunchProgressBar(string label, float time)
    {
        if (progressBarOperation != null && !progressBarOperation.IsDisposed)
        {
            CancelProgressBar();
        }
        if (ScanningAction != null)
        {
            if (!LastScannedActionLaunched || !ScanningAction.SkipSecondExecution)
            {
                ScanningAction.ScanningCheck();
            }
            if (ScanningAction.SkipSecondExecution)
            {
                LastScannedActionLaunched = !LastScannedActionLaunched;
            }
        }
        float startTime = SpaceTime.time;
        IsActionProgressVisible = true;
        MaxActionProgress = 1f;
        ActionLabel = label;
        // Repeats while elapsed time is below time, setting ActionProgress to elapsed / time, so
        // after 1 s of a 4 s bar it reads 0.25 against MaxActionProgress 1; then the bar is
        // hidden.
        progressBarOperation = new Async()
            .Repeat(() => new Async()
                .Do(() =>
                {
                    ActionProgress = (SpaceTime.time - startTime) / time;
                }), () => SpaceTime.time - startTime < time)
            .Do(() =>
            {
                IsActionProgressVisible = false;
            })
            .Run();
    }

    /// <summary>
    /// Hides the bar only when a running operation was actually disposed.
    /// </summary>
    public void CancelProgressBar()
    {
        if (progressBarOperation != null && !progressBarOperation.IsDisposed)
        {
            progressBarOperation.Dispose();
            IsActionProgressVisible = false;
        }
    }

    public override string ToString()
    {
        return Title + " [" + TemplateID + "] {" + UIDAmongObjectsOfSameTemplate + "}";
    }

    /// <summary>
    /// Clears references after the base cleanup so the destroyed component holds no more objects.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        Title = null;
        Description = null;
        Model = null;
        Visual = null;
        InteractionSize = null;
        InteractionEntry = null;
        OwnedEvents = null;

        ActivationCondition = null;
        Interactable = null;
        DropTables = null;

        refEvents = null;
        progressBarOperation = null;
        ActionText = null;

        ScanningAction = null;

        render = null;
    }
    #endregion
}
