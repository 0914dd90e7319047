/*
 * Sets up a static free-space body (planet, station or other object) from editor JSON, builds its
 * visual model under a child holder, and handles the player's interaction with it.
 * LoadFromEditorData reads flags, conditions, icon and background, then calls the base loader.
 * Init uses the icon set during loading. It picks arrow and frame types by ObjectType,
 * instantiates a randomly chosen model prefab, collects docking hooks from the spawned hierarchy,
 * places the object on the game plane and gathers its owned events. OnPlayerContact runs a
 * progress-bar action. When the action completes, it records the visit, launches at most one
 * pending owned event and returns the camera to the player.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class FreeSpaceStaticObject : FreeSpaceObject
{
    /// <summary>
    /// Docking hooks are looked up by this prefix together with an index from 0 up to
    /// DOCK_POINT_MAX_COUNT - 1.
    /// </summary>
    public const string DOCK_POINT_NAME_PREFIX = "H_Landing_";
    public const int DOCK_POINT_MAX_COUNT = 10;

    public enum SpaceObjectType
    {
        Planet,
        Station,
        SpaceObject
    }

    public bool Interactive { get; private set; }

    [JsonProperty] public SpaceObjectType ObjectType { get; set; }

    /// <summary>
    /// Game-plane distance for InDockingArea, which compares it squared: 300 means anything within
    /// 300 units counts.
    /// </summary>
    public float StartDockingRadius = 300f;
	
    /// <summary>
    /// InitDockPoint fills this after a model loads, and then it holds at least one entry.
    /// </summary>
    public Transform[] DockingPoints;

    public Vector3 DockingWorldRandomPosition
    {
        // Picks a new random docking point on every read, so two reads may return different
        // positions.
        get { return Useful.Random(DockingPoints).position; }
    }

    public Vector3 DockingWorldDirection
    {
        get { return new Vector3(1f,0,1f); }
    }

    public Vector3 DockingWorldUp
    {
        get { return new Vector3(0,0,1f); }
    }

    private string icon;
    public override string Icon
    {
        get { return this.icon; }
    }

    public string Background;

    public Conditions.Condition CanDockToStationCondition { get; private set; }

    public override void Awake()
    {
    }

    public override void LoadFromEditorData(JToken t)
    {
        Interactive = t["interactive"].ValueDefaultIfNull<bool>();

        // The visibility condition is read for every object type, from the condVisible array.
        ActivationCondition = Conditions.Condition.ParseArrayDefaultsToAnd(
            t["condVisible"].ValueDefaultIfNull<JArray>(),
            true);

        // ObjectType is a JSON property and must already be set here, because only stations read a
        // docking condition; other types leave CanDockToStationCondition unset.
        if (ObjectType == SpaceObjectType.Station)
        {
            CanDockToStationCondition = Conditions.Condition.ParseArrayDefaultsToAnd(
                t["condActivation"].ValueDefaultIfNull<JArray>(),
                true);
        }

        // These fallbacks are used when the key is missing or null in the editor data.
        this.icon = t["icon"].ValueDefaultIfNull("dummy");
        this.Background = t["background"].ValueDefaultIfNull("sbg_Daxi_Phoenix");

        // The base loader runs after this class has read its own keys.
        base.LoadFromEditorData(t);
    }


    /// <summary>
    /// Plain (x, z) position on the game plane, written only by SetPosition. GamePosition returns
    /// this instead of the 3D transform position, which is pushed along the camera direction.
    /// </summary>
    private Vector2 _gamePlaneProj;
    public override Vector2 GamePosition
    {
        get { return _gamePlaneProj; }
    }

    protected override void OnSpawn()
    {

    }

    private float rotationSpeed;

    protected override void OnUpdate()
    {
        // rotationSpeed is in degrees per unit of SpaceTime.deltaTime and stays 0 until Init
        // copies rotSpeed.
        Visual.transform.Rotate(rotAxis, rotationSpeed * SpaceTime.deltaTime);
    }

    public void Init(bool creatingNew)
    {
        ArrowIconName = icon;
        gameObject.name = ObjectType.ToString() + " - " + Title;

        // SpaceObject types become interactive whatever the editor's interactive flag says.
        if (ObjectType == SpaceObjectType.SpaceObject)
            Interactive = true;

        switch (ObjectType)
        {
            case SpaceObjectType.Planet:
                UIArrowType = ArrowType.PLANET_OR_STATION;
                FrameType = FramePrefabController.FrameType.Friendly;
                FrameTypeNew = FrameManager.FrameManagerType.FrendlyDocking;
                FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFriendly;
                break;
            case SpaceObjectType.SpaceObject:
                UIArrowType = ArrowType.SPACE_OBJECT;
                FrameType = FramePrefabController.FrameType.Static;
                FrameTypeNew = FrameManager.FrameManagerType.Frendly;
                FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFriendly;
                break;
            case SpaceObjectType.Station:
                UIArrowType = ArrowType.PLANET_OR_STATION;
                FrameType = FramePrefabController.FrameType.Friendly;
                FrameTypeNew = FrameManager.FrameManagerType.FrendlyDocking;
                FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFriendly;
                break;
            default:
                // Any other enum value aborts Init before the holder or model is created.
                throw new System.Exception("Unknown type: " + ObjectType + " in " + Title);
        }

        // The holder sits at the object's local origin with no rotation, so the model's zero local
        // offset puts it exactly on the object. The holder is passed to the base Init below.
        GameObject holder = new GameObject("Model");
        holder.transform.parent = gameObject.transform;
        holder.transform.localPosition = Vector3.zero;
        holder.transform.localRotation = Quaternion.identity;

        // Prefabs carrying ShipParams go through the ship factory; any other prefab is
        // instantiated directly.
        GameObject prefab = Useful.loadResourcesAndCheck(Useful.Random(Model));
        if (prefab != null)
        {
            GameObject obj = null;
            if (prefab.GetComponent<ShipParams>() != null)
            {
                obj = VisualFactory.createShip(prefab, null, VisualFactory.CreateMode.FreeSpace, false, string.Empty);
            }
            else
            {
                obj = Instantiate(prefab) as GameObject;
            }
            // создает новую модель прям в пространстве
            obj.transform.parent = holder.transform;
            if (ObjectType == SpaceObjectType.Station)
            {
                // Stations get twice the scale factor, e.g. scale1 of 1.5 gives 3.0.
                obj.transform.localScale = Useful.Scale(obj.transform.localScale, scale1 * 2.0f);
            }
            else
            {
                obj.transform.localScale = Useful.Scale(obj.transform.localScale, scale1);
            }
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            // Hooks are searched only after the model is parented, so hooks inside the model can
            // be found. This step is skipped when the prefab fails to load.
            InitDockPoint();
        }
        else
        {
            Log.PrintError("Cannot load model '" + Model + "' for object '" + Title + "'");
        }


        // Positioning and rotation speed are applied even when the model failed to load.
        SetPosition(position.x, position.y);
        rotationSpeed = rotSpeed.Value;

        if (ObjectType == SpaceObjectType.SpaceObject)
        {
            // Keeps launch infos whose owners include a SpaceObject entry listing this TemplateID
            // and whose ID is not among completed events, each wrapped with its own launch status.
            OwnedEvents = Data.EditorParsedData.S.GameEventLaunchInfos.Values
                .Where(a => a.Owners != null && 
                    a.Owners.Any(b => b.Type == ObjectTypes.SpaceObject && b.TemplateIDs.Contains(TemplateID)) && 
                    !EventsManager.S.Opt.CompletedEventIDs.Contains(a.ID))
                .Select(a => new OwnedEventWithStatus(a))
                .ToList();
        }
        Init(holder, creatingNew);

        // This checks the base Type (ObjectTypes), not ObjectType.
        if (Type == ObjectTypes.Planet || Type == ObjectTypes.Unknown)
        {
            IsSelectable = false;
        }
    }

    private void InitDockPoint()
    {
        var list = new Transform[DOCK_POINT_MAX_COUNT];
        var count = 0;

        Log.Debug("dock positions");
        
        for (var i = 0; i < DOCK_POINT_MAX_COUNT; i++)
        {
            var dock = Useful.getHookObject(transform, DOCK_POINT_NAME_PREFIX, i);
            if (dock != null)
            {
                Log.Debug("  found hook " + dock.position);
                // Found hooks are packed without gaps: hooks at indices 0 and 3 give a two-entry
                // array.
                list[count++] = dock;
            }
    
        }

        if (count > 0)
        {
            DockingPoints = list.Take(count).ToArray();
        }
        else
        {
            // With no hooks, the object's own transform is the only docking point.
            DockingPoints = new[] {transform};
        }

        Log.Debug("whole docking list ");
        foreach (var dock in DockingPoints)
        {
            Log.Debug("  dock pos = " + dock.position);
        }

    }

    public bool IsPosition()
    {
        // A zero position is read as "not placed", so an object placed exactly at the origin
        // reports false.
        return this.position != Vector2.zero;
    }

    public void SetPosition(float x, float z)
    {
        Vector3 cameraForward = Camera.main.transform.forward;
        // The 3D position is offset along the main camera's forward direction by zdepth, while the
        // game-plane projection keeps the plain (x, z).
        transform.position = Useful.Scale(cameraForward, this.zdepth) + new Vector3(x, 0, z);
        _gamePlaneProj = new Vector2(x, z);
    }

    protected override bool OnPlayerContact()
    {
        if (FreeSpaceLevel.S.IsInMinimapMode)
            FreeSpaceLevel.S.EndDisableMinimap();
        PlayerContext.S.VisualShip.EnableBoostEffect(false);

        // The action camera moves to this object only for timed actions; the callback always moves
        // it back to the player.
        if (ActionTime > 0f)
        {
            ActionScreenCamera.S.Target = this;
            ActionScreenCamera.S.OnTargetSwitch();
        }

        PlayerContext.S.FreeSpacePlayer.LaunchProgressBarOperation(this, true, true, ActionText, ActionTime, () =>
        {
            if (ObjectType == SpaceObjectType.SpaceObject && !PlayerContext.S.Stats.VisitedObjects.Contains(TemplateID))
                PlayerContext.S.Stats.VisitedObjects.Add(TemplateID);

            PlayerContext.S.Events.VisitObject(this);

            // Only the first launchable event runs per completion, and it is flagged so later
            // contacts skip it.
            var currentEvent = OwnedEvents.FirstOrDefault(a => a.CanBeLaunched);
            if (currentEvent != null)
            {
                currentEvent.CanBeLaunched = false;
                EventsManager.S.LaunchEvent(currentEvent.Event.ID, this);
            }

            // Single-activation objects deactivate after their first completed action.
            if (ActivationType == ObjectActivation.SingleActivation)
                IsActive = false;

            ActionScreenCamera.S.Target = PlayerContext.S.FreeSpacePlayer;
            ActionScreenCamera.S.OnTargetSwitch();
        });
        return true;
    }

    public bool InDockingArea(Vector2 pos)
    {
        // The boundary is inclusive: a squared distance equal to the squared radius still counts.
        return (pos - GamePosition).SqrMagnitude() <= StartDockingRadius*StartDockingRadius;
    }
}
