/*
 * Drives the player's ship in free space: it turns taps, drags and the action button into
 * navigation orders, target selection and contact with fleets, asteroids, containers, static
 * objects and the docking station. Init must run first; it subscribes to gestures, UI transitions
 * and the action button, builds the navigator and starts a once-per-second auto-gather loop, and
 * OnDestroy undoes each of these. Every frame Update checks the current Selected target against a
 * distance rule and, once close enough, starts a battle, mining, contact or pickup. Long tasks
 * such as docking, undocking, patrols and progress bars run as Async chains held in fields, so
 * ClearTarget, the Cancel methods and OnDestroy can dispose them.
 */
using System;
using System.Linq;
using AIFreeSpace.Navigators;
using Navigators;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Player ship that is both a navigating body and a selectable object, so other objects can target
/// it the same way it targets them.
/// </summary>
public class FreeSpacePlayer : NavigationBase, ISelectable
{
    /// <summary>
    /// The target the player picked; set by SelectTarget and reset to null by ClearTarget. The
    /// ActionActivated setter and the per-frame checks in Update both read it.
    /// </summary>
    public ISelectable Selected { get; private set; }
    /// <summary>
    /// Whether the player confirmed the action for Selected; it can only become true while a target
    /// exists, and setting it true starts the action itself.
    /// </summary>
    public bool ActionActivated
    {
        get { return actionActivated; }
        set
        {
            // Turning the action on with nothing selected is ignored, so the flag stays false;
            // setting it false is always accepted.
            if (value && Selected == null)
                return;
            actionActivated = value;
            if (actionActivated)
            {
                // Stations are handled by the full fly-and-dock sequence instead of the plain
                // approach used for every other target.
                if (Selected != null && Selected is FreeSpaceStaticObject && ((FreeSpaceStaticObject)Selected).ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station)
                    FlyAndDockToStation();
                else
                {
                    // For all other targets the camera follows the ship forward and the navigator
                    // steers toward Selected; the actual battle, mining or contact is started
                    // later by Update once the ship is in range.
                    ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;
                    Navigator.TargetObject = Selected;

                    // changeTragetPoint flips isSecondPoint before starting a marker, so this
                    // expression picks the marker started last; it is stopped because the ship now
                    // heads for an object, not a point.
                    var p = isSecondPoint ? pointMap1 : pointMap2;
                    if (p != null)
                        p.Stop(false);

                    // Attacking a hostile fleet or mining an asteroid may first open the fuel
                    // window in its store mode, but only when FuelWindow says it is needed for
                    // that mode.
                    if (Selected != null && Selected is NewFreeSpaceFleet && ((NewFreeSpaceFleet)Selected).I.IsHostile)
                    {
                        if (FuelWindow.IsFuelWindowNeeded(FuelWindow.Modes.MINI_STORE_FREESPACE))
                        {
                            // Inventory references are fixed up before the store window opens.
                            PlayerContext.S.FixInventoryBagsAndReferences();
                            FuelWindow.Mode = FuelWindow.Modes.MINI_STORE_FREESPACE;
                            UITransitionManager.Instance.StartTransition<FuelWindow>();
                        }
                    }
                    else if (Selected != null && Selected is FreeSpaceAsteroid)
                    {
                        if (FuelWindow.IsFuelWindowNeeded(FuelWindow.Modes.LENS_STORE_FREESPACE))
                        {
                            PlayerContext.S.FixInventoryBagsAndReferences();
                            FuelWindow.Mode = FuelWindow.Modes.LENS_STORE_FREESPACE;
                            UITransitionManager.Instance.StartTransition<FuelWindow>();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The main navigator, created in InitNavigation and used for drifting, flying to points and
    /// approaching target objects.
    /// </summary>
    public Navigators.PlayerFreeSpaceNavigator Navigator { get; private set; }
    /// <summary>
    /// Set privately; nothing in this class writes it.
    /// </summary>
    public float OverdriveStarted { get; private set; }
    public int SecondsOverdrivenFor { get; set; }
    /// <summary>
    /// Tracks whether the ship was outside the level's border rectangle at the last check, so
    /// Update only reacts at the moment the ship crosses out.
    /// </summary>
    public bool IsOutsideBorderline { get; private set; }
    public bool IsInvisibleAfterDeath { get; set; }
    public bool IsControlled { get { return isControlled; } }
    /// <summary>
    /// True while a SplineMover carries the ship into or out of the station; AutoGather pauses
    /// during that time.
    /// </summary>
    public bool IsFlyingToOrFromStation { get; private set; }
    /// <summary>
    /// One-shot switch that makes the next FlyTo call do nothing and then resets itself.
    /// </summary>
    public bool DisableNextFlyToPoint { get; set; }

    private FlyingNumberList _numbers = new FlyingNumberList();
    /// <summary>
    /// Re-arm flag for the manoeuvre engine sound; see the roll band in Update.
    /// </summary>
    private bool newRoll = true;

    /// <summary>
    /// Fixed height of the ship; tap rays are intersected with a horizontal plane at this height
    /// and undock end points are placed on it.
    /// </summary>
    public const float PositionY = 10f;
    /// <summary>
    /// Compared against squared distance, so an enemy fleet must be within 50 units before a battle
    /// starts.
    /// </summary>
    private const float StartBattleNeutralRadius = 50;
    /// <summary>
    /// Compared against squared distance, so the ship must be within 50 units of a selected
    /// asteroid before mining starts.
    /// </summary>
    private const float StartMiningRadius = 50;
    private const float ClickNearIgnoreRadius = 10;
    private const float DockingRadius = 10;
    /// <summary>
    /// Used both as a true radius for friendly fleets and as a bound on squared distance for static
    /// objects and for FlyTo.
    /// </summary>
    private const float TalkRadius = 100;
    private const float QuestObjectCheckRadius = 10;
    /// <summary>
    /// Loot and containers inside 120 units can be auto-gathered, and a selected container opens
    /// once the ship is within this distance.
    /// </summary>
    private const float ContainerStartPullingDistance = 120;

    /// <summary>
    /// Minimum drag in screen units, scaled per platform, before a drag switches the camera into
    /// free-look.
    /// </summary>
    private const float freeCameraNeededDragDelta = 2;
    /// <summary>
    /// Per-second factor by which the camera's inertia slows after a drag is released.
    /// </summary>
    private const float freeCameraInertionDeceleration = 5;
    /// <summary>
    /// Drags held this long or longer give the full inertia speed when released; see Up.
    /// </summary>
    private const float freeCameraInertionFullSpeedTime = 0.4f;

    /// <summary>
    /// Static, so the prefab is loaded at most once and shared by every instance.
    /// </summary>
    private static GameObject prefabDock;

    /// <summary>
    /// Endless repeating operation that calls AutoGather every game second; only OnDestroy disposes
    /// it.
    /// </summary>
    private Async autoGatherOperation;
    /// <summary>
    /// Either a timed approach to the station or a full docking sequence;
    /// isFlyAndDockToStationForSomeTime tells which of the two is running.
    /// </summary>
    private Async flyAndDockToStationOperation;
    private bool isFlyAndDockToStationForSomeTime;
    private bool isControlled = false;
    private bool actionActivated = false;
    private HyperSpaceEffect hyperEffect;

    /// <summary>
    /// Two destination markers used in turn so one can be stopped while the other starts at the new
    /// point.
    /// </summary>
    private TargetPointStarMap pointMap1;
    private TargetPointStarMap pointMap2;
    private bool isSecondPoint;
    /// <summary>
    /// Marks that a stop was already handled, so Update logs the stop and places a marker only once
    /// per stop.
    /// </summary>
    private bool newMove = false;

    /// <summary>
    /// Only read in Update, as a guard against starting a battle twice; nothing in this class sets
    /// it.
    /// </summary>
    private bool startedTransitionIntoBattle;

    /// <summary>
    /// Disposed by ClearTarget and OnDestroy when still running; nothing in this class assigns it.
    /// </summary>
    private Async boostAsync;

    private Transform parent;
    private GameObject dockObject;

    // cache for self.Navigators.FirstOrDefault(a => a is Navigators.ActionNavigator);
    private Navigators.INavigator actionNavigator;

    /// <summary>
    /// The GameObject behind Selected, kept so its frame, arrow and minimap highlight can be
    /// removed in ClearTarget.
    /// </summary>
    private GameObject selectedObject;
    /// <summary>
    /// Screen-space drag accumulated since the last Down, used to decide when a drag becomes free
    /// camera movement.
    /// </summary>
    private Vector2 dragTotalDelta;
    /// <summary>
    /// Last camera speed measured during a free-look drag, in game units per second.
    /// </summary>
    private Vector2 currentDragSpeed;
    /// <summary>
    /// Time spent in a free-look drag since the last Down, used to scale the release inertia.
    /// </summary>
    private float dragTime;
    /// <summary>
    /// Camera velocity still applied after release; Update slows it down every frame until it
    /// reaches zero.
    /// </summary>
    private Vector2 inertionDragSpeed;
    /// <summary>
    /// Where the ship was when it finished docking; FlyFromStation starts the undock from this
    /// point.
    /// </summary>
    private Vector3 dockedPosition;

    /// <summary>
    /// At most one progress bar action runs at a time; LaunchProgressBarOperation refuses to start
    /// another while this one is alive.
    /// </summary>
    private Async progressBarOperation;
    /// <summary>
    /// Undo steps for the running progress bar, run by CancelProgressBarOperation before it
    /// disposes the operation.
    /// </summary>
    private Action progressBarOperationInterruptionAction;
    private Async patrolObjectsOperation;

    /// <summary>
    /// Sets the ship up when free space is entered; fromHyperSpace chooses between a delayed
    /// hyper-exit arrival and an immediate start.
    /// </summary>
    public void Init(bool fromHyperSpace)
    {
        UITransitionManager.StartedTransition += UITransitionManager_StartedTransition;

        // The visual ship is rebuilt before navigation starts, since later steps such as the hyper
        // effect and engine sounds use PlayerContext.S.VisualShip.
        PlayerContext.S.RecreateVisualShip(this, false);

        EnableGestures();
        InitNavigation(fromHyperSpace);

        // A hyper arrival keeps the player out of control and the ship hidden until the exit
        // effect finishes, and only then releases loading and input.
        if (fromHyperSpace)
        {
            isControlled = false;
            PlayerContext.S.VisualShip.IsVisible = false;
            new Async()
                .WaitGameTime(Data.EditorParsedData.S.Settings["hyperDelay"].Value<float>())
                .Do(()=>
                {
                    // The area can fix the exit heading in degrees; it is converted as (sin, cos),
                    // so 0 degrees gives (0, 1) and 90 degrees gives (1, 0).
                    var course = Data.EditorParsedData.S.Areas[PlayerContext.S.CurrentFreeSpaceID].PlayerHyperOutCourse;
                    if (!course.HasValue)
                        Course = Useful.RandomVector2OnUnitSector(200 * Mathf.Deg2Rad, Mathf.PI * 2f - (20f  * Mathf.Deg2Rad));
                    else
                        Course = new Vector2(Mathf.Sin(course.Value* Mathf.Deg2Rad), Mathf.Cos(course.Value* Mathf.Deg2Rad));

                    // LookRotation points forward along the course and the extra -90 degree turn
                    // about Y swings the local right axis onto the course; FlyFromStation reads
                    // the heading back the same way from transform.right.
                    transform.rotation = Quaternion.LookRotation(new Vector3(Course.x, 0, Course.y), new Vector3(0, 1, 0)) * Quaternion.AngleAxis(-90, new Vector3(0, 1, 0));
                    hyperEffect = gameObject.AddComponent<HyperSpaceEffect>();
                    hyperEffect.StartEffectFromHyper(true);
                    PlayerContext.S.VisualShip.HyperOutSound();
                })
                .Wait(()=>hyperEffect == null)
                .Do(()=>
                {
                    gameObject.transform.localScale = Vector3.one;
                    isControlled = true;
                    Navigator.IsActive = true;
                    PlayerContext.S.IsLoading = false;
                    UIGlobal.BlockInput = false;
                }).Run();
        }
        else
        {
            isControlled = true;
            PlayerContext.S.IsLoading = false;
            UIGlobal.BlockInput = false;
        }

        InitActionButton();

        // The border flag starts from the real position, so a ship spawned outside the border is
        // not steered back at once.
        IsOutsideBorderline = !FreeSpaceLevel.S.Borderline.Contains(Position);
        gameObject.transform.position = new Vector3(gameObject.transform.position.x, PositionY, gameObject.transform.position.z);
        pointMap1 = new TargetPointStarMap();
        pointMap2 = new TargetPointStarMap();
        isSecondPoint = false;

        if(prefabDock==null)
            prefabDock = Resources.Load("Prefabs/FX/FreeSpace/FX_MoorShip_Station") as GameObject;

        // Repeat with an always-true condition runs a one-second wait followed by AutoGather for
        // as long as the operation lives.
        autoGatherOperation = new Async().Repeat(()=>new Async().WaitGameTime(1).Do(AutoGather), ()=>true).Run();
    }

    /// <summary>
    /// Hooks the shared action button to ActionButtonClick and leaves it blank and disabled until a
    /// target is selected.
    /// </summary>
    private void InitActionButton()
    {
        FreeSpaceModeController.Instance.ActionButton.onClick += new UIComplexImageButton.ClickDelegate(this.ActionButtonClick);
        FreeSpaceModeController.Instance.ActionButton.Type = UIActionButton.ActionType.NONE;
        FreeSpaceModeController.Instance.ActionButton.Disabled = true;
        FreeSpaceModeController.Instance.ActionButton.SetText(string.Empty);
    }

    /// <summary>
    /// Shows the destination marker at pos: the previous marker is stopped without the instant flag
    /// and the other one starts. No marker is shown during cinematics or while an object is
    /// selected.
    /// </summary>
    private void changeTragetPoint(Vector3 pos)
    {
        if (CinematicsController.Instance != null)
            return;

        var last = isSecondPoint ? pointMap1 : pointMap2;
        if (last != null)
            last.Stop(false);

        // Toggling before the lookup makes the two markers take turns, so each call starts the one
        // the last call did not.
        isSecondPoint = !isSecondPoint;

        var current = isSecondPoint ? pointMap1 : pointMap2;

        if (selectedObject == null)
            current.Start(pos);
    }

    /// <summary>
    /// Stops both markers; instant is passed straight to each Stop call.
    /// </summary>
    public void disableShipPoint(bool instant = false)
    {
        if (pointMap1 != null)
            pointMap1.Stop(instant);
        if (pointMap2 != null)
            pointMap2.Stop(instant);
    }

    /// <summary>
    /// Runs once per game second: pulls in one loot item or opens one container near the ship when
    /// the ship's auto-gather option is on and free space is idle.
    /// </summary>
    private void AutoGather()
    {
        if (!PlayerContext.S.Ship.AutoGatherFreeSpace)
            return;
        if (PlayerContext.S.CurrentScreen != GameScreen.FreeSpace || !FreeSpaceModeController.IsInitialized || PlayerContext.S.IsPrepareHyper || PlayerContext.S.FreeSpacePlayer.IsFlyingToOrFromStation)
            return;

        if (BattleModeController.Instance != null && BattleModeController.Instance.IsAnimationInProgress)
            return;

        // Out of loot not yet caught within 120 units, the one with the largest squared distance
        // is taken first.
        var loot = FreeSpaceLevel.S.Loot
            .Select(l => new {l, sqrDist = (l.Position - Position).sqrMagnitude})
            .Where(a => a.sqrDist < ContainerStartPullingDistance * ContainerStartPullingDistance && !a.l.WasCatched)
            .OrderByDescending(a => a.sqrDist)
            .Select(a => a.l)
            .FirstOrDefault();

        // Containers qualify only when clickable, needing no keys and within 120 units, again
        // taking the farthest first.
        var cont = FreeSpaceLevel.S.Containers
            .Select(c => new { c, sqrDist = (c.Position - Position).sqrMagnitude })
            .Where(a => a.c.IsClickable && a.c.Keys.Length == 0  &&a.sqrDist < ContainerStartPullingDistance * ContainerStartPullingDistance)
            .OrderByDescending(a => a.sqrDist)
            .Select(a => a.c)
            .FirstOrDefault();

        var contOrLoot = cont != null || loot != null;

        // With a full cargo and no overload allowance nothing is gathered; the warning is shown
        // once, after any top-most window closes, and AutoGatherOverloadNotified stops it from
        // repeating each second.
        if (!PlayerContext.S.Inventory.HasFreeSlots && !PlayerContext.S.IsCargoOverloadingAllowed)
        {
            if (contOrLoot && !PlayerContext.S.AutoGatherOverloadNotified)
            {
                PlayerContext.S.AutoGatherOverloadNotified = true;
                new Async().Wait(() => !UIGlobal.IsTopMostWindowOpened).Do(() => UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "Global.AutoGathererDisabledDueToCargoOverload")).Run();
            }
            return;
        }
        // Resetting the flag lets the warning show again the next time the cargo fills up.
        PlayerContext.S.AutoGatherOverloadNotified = false;

        // Loot wins over a container, so at most one thing is gathered per tick.
        if (loot != null)
        {
            // The loot stops being framed and can no longer be clicked before it starts moving
            // toward the ship, in whichever of the two frame systems is active.
            if (FrameManager.Enable)
                FrameManager.Instance.StopTrack(loot.InteractionEntry);
            else
                FrameSystem.Instance.StopTracking(loot.gameObject);
            InteractionManager.Unregister(loot.gameObject);
            loot.StartPulling();
        }
        else if (cont != null)
        {
            // A container that is also the current target is deselected first, so no stale
            // selection points at it after contact.
            if (Selected == cont)
            {
                ClearTarget();
            }
            cont.DoContact();
        }
    }

    /// <summary>
    /// Subscribes the gesture handlers; DisableGestures removes the same five and OnDestroy calls
    /// it.
    /// </summary>
    public void EnableGestures()
    {
        Gestures.S.Tap += this.Tap;
        Gestures.S.Down += this.Down;
        Gestures.S.Up += this.Up;
        Gestures.S.Move += this.Move;
        Gestures.S.TapTouch += this.TapTouch;
    }

    public void DisableGestures()
    {
        Gestures.S.Tap -= this.Tap;
        Gestures.S.TapTouch -= this.TapTouch;
        Gestures.S.Down -= this.Down;
        Gestures.S.Up -= this.Up;
        Gestures.S.Move -= this.Move;
    }

    /// <summary>
    /// Reapplies ship stats to movement after they change. Linear speed is ship speed times 0.1
    /// times the free-space multiplier, and angular acceleration is speed squared over turn radius:
    /// speed 100 and multiplier 1 give 10, and turn radius 50 gives 10 * 10 / 50 = 2.
    /// </summary>
    private void RespeedNavigation()
    {
        var speed = PlayerContext.S.Ship.Speed * 0.1f * PlayerContext.S.FreeSpaceSpeedMultiplier;
        LinearAcceleration = speed;
        AngularAcceleration = speed * speed / PlayerContext.S.Ship.TurnRadius;
        SustainedSpeed = speed;

        // A roll time of 2 gives a roll speed of 0.5 / 2 = 0.25.
        RollSpeed = 0.5f / PlayerContext.S.Ship.RollTime;
        RollMaxAngle = PlayerContext.S.Ship.RollAngle;

        // The navigator keeps its own speed, so it has to be told as well.
        Navigator.ChangeSpeed(speed);
    }

    /// <summary>
    /// Replaces every navigator with a fresh PlayerFreeSpaceNavigator using the same speed formula
    /// as RespeedNavigation.
    /// </summary>
    private void InitNavigation(bool fromHyperSpace)
    {
        this.Navigators.Clear();

        var speed = PlayerContext.S.Ship.Speed * 0.1f * PlayerContext.S.FreeSpaceSpeedMultiplier;
        LinearAcceleration = speed;
        AngularAcceleration = speed * speed / PlayerContext.S.Ship.TurnRadius;
        SustainedSpeed = speed;

        // A hyper arrival starts at rest with no course until Init picks the exit heading;
        // otherwise a zero course becomes a random unit direction, so the ship always has a
        // heading.
        if (fromHyperSpace)
        {
            SpeedMagnitude = 0;
            Course = Vector2.zero;
        }
        else if(Course.x==0 && Course.y==0)
            Course = Useful.RandomVector2OnUnitCircle();

        RollSpeed = 0.5f/PlayerContext.S.Ship.RollTime;
        RollMaxAngle = PlayerContext.S.Ship.RollAngle;

        Navigator = new Navigators.PlayerFreeSpaceNavigator(this, 0, speed);
        this.Navigators.Add(Navigator);

        // During hyper arrival the navigator stays off; the hyper sequence in Init switches it
        // back on.
        if (fromHyperSpace)
            Navigator.IsActive = false;

        Navigator.SetToDrift();
    }

    public void ShipParametersChanged()
    {
        RespeedNavigation();
    }

    /// <summary>
    /// Per-frame logic: action button reset, stop and roll handling, arrival checks for the
    /// selected target, border handling, camera inertia, and then the base movement update.
    /// </summary>
    public override void Update()
    {
        if (PlayerContext.S.IsPaused || PlayerContext.S.IsLoading)
            return;

        // Unless the cheats window is on top or point-fly mode is on, the action button is blanked
        // and disabled again every frame.
        if (!WindowManager.IsOnTop<CheatsController>() && !PlayerContext.S.IsInPointFlyMode)
        {
            FreeSpaceModeController.Instance.ActionButton.Type = UIActionButton.ActionType.NONE;
            FreeSpaceModeController.Instance.ActionButton.Disabled = true;
            FreeSpaceModeController.Instance.ActionButton.SetText(string.Empty);
        }

        if (isControlled)
        {
            // On the first frame at zero speed the stop is logged and a marker is placed at the
            // ship; newMove stays true until the ship moves again.
            if (SpeedMagnitude == 0)
            {
                if (!newMove)
                {
                    Log.Info(Log.Subsystems.Logic, "FreeSpacePlayer stopped at " + Position);
                    changeTragetPoint(transform.position);
                    newMove = true;
                }
            }
            else
                newMove = false;

            // Roll works as a hysteresis band. Sound plays once above 0.7 or below 0.3, and is
            // re-armed only after roll goes back into the 0.3 to 0.7 range, so it does not repeat
            // every frame at an extreme.
            if ((Roll > 0.7f || Roll < 0.3f) && newRoll)
            {
                PlayerContext.S.VisualShip.EngineOnManoeuvre();
                newRoll = false;
            }
            if (Roll > 0.3f && Roll < 0.7f)
                newRoll = true;
        }

        var pos = Position;

        // A selected space object that has died is dropped before any arrival check uses it.
        if (Selected != null && Selected is FreeSpaceObject && !((FreeSpaceObject)Selected).IsAlive)
            ClearTarget();

        // Arrival checks are skipped in point-fly mode before the action is confirmed, while the
        // ship is hidden after death or not under control, and while a progress bar action runs.
        if (!ActionActivated && PlayerContext.S.IsInPointFlyMode)
            {}
        else
        if (IsInvisibleAfterDeath || !isControlled)
            {}
        else
        if (progressBarOperation != null && !progressBarOperation.IsDisposed) // player can't leave selection while actions is in progress
            {}
        else
        switch (Selected)
        {
            case NewFreeSpaceFleet fleet:
                switch (fleet.FleetType)
                {
                    case FleetTypes.Friendly:
                        // A friendly fleet is reached when it lies within TalkRadius of the
                        // segment from the last step to the current position, so contact is not
                        // missed when the ship moves past it within one frame.
                        if (Useful.IsPointNearSegment((Vector3)pos, LastStepPosition, (Vector3)Selected.GamePosition, TalkRadius))
                        {
                            EventsManager.S.VisitObject(fleet);
                            fleet.DoContact();
                            ClearTarget();
                        }
                        break;
                    default:
                        var d = Selected.GamePosition - pos;
                        // Any other fleet starts a battle within 50 units, unless a battle
                        // transition already started, the fleet is warping out or hidden, or a
                        // hyper jump is being prepared.
                        if (d.sqrMagnitude < StartBattleNeutralRadius*StartBattleNeutralRadius && !startedTransitionIntoBattle && !fleet.StartedWarpingOut && fleet.IsVisible && !PlayerContext.S.IsPrepareHyper)
                        {
                            ClearTarget();
                            // Some fleets need items before they can be attacked; if items are
                            // listed, the event window is shown and the battle starts only from
                            // its attack callback.
                            Action checkItemsNeededAndAttack = () =>
                            {
                                var itemsNeededToSpawnEvent = ComplexEventManager.S.GetCurrentItemsNeededToAttackFleets(fleet.TemplateID);
                                if(itemsNeededToSpawnEvent==null)
                                    FreeSpaceLevel.S.TransitionIntoBattle(fleet);
                                else
                                {
                                    DevourerEventWindow.AttackCallback =() => FreeSpaceLevel.S.TransitionIntoBattle(fleet);
                                    DevourerEventWindow.IsAsteroid = false;
                                    DevourerEventWindow.Info = itemsNeededToSpawnEvent;
                                    UITransitionManager.Instance.StartTransition<DevourerEventWindow>();
                                }
                            };

                            // The setting is a percentage: with 30, a hull below 0.3 of max HP
                            // asks first, where Yes opens the repair window and No attacks anyway.
                            if (PlayerContext.S.Ship.HP / PlayerContext.S.Ship.MaxHP <
                                Data.EditorParsedData.S.Settings["fightWithoutPrevention"].Value<float>() * 0.01f)
                            {
                                UIGlobal.ShowWarningMessageBoxWithYesNoButtons(WarningMessageBox.IconTypes.REPAIRS_NEEDED, "Global.Warning", "Global.NeedHealBeforeFight", () =>
                                {
                                    FuelWindow.Mode = FuelWindow.Modes.REPAIR;
                                    UITransitionManager.Instance.StartTransition<FuelWindow>();
                                }, () => checkItemsNeededAndAttack());
                            }
                            else
                            {
                                checkItemsNeededAndAttack();
                                // Returning skips the border checks and base.Update for this
                                // frame, since the ship is leaving free space for battle.
                                return;
                            }
                        }
                        break;
                }
                break;
            case FreeSpaceAsteroid ast:
            {
                var d = Selected.GamePosition - pos;
                if (d.sqrMagnitude < StartMiningRadius*StartMiningRadius)
                {
                    EventsManager.S.VisitObject(ast);
                    // Mining needs an installed drill whose MaxAsteroidLevel is at least the
                    // asteroid's level; a level 3 asteroid with a level 2 drill counts as needed.
                    var needed = PlayerContext.S.Ship.Drill == null || PlayerContext.S.Ship.Drill.MaxAsteroidLevel < ast.Level;
                    if (needed)
                    {
                        // needToInstall means a suitable drill is already in the cargo;
                        // noNeedToBuy means the main shop sells one. Both lead to the same
                        // install-or-buy offer, and the last case offers only OK.
                        var needToInstall = PlayerContext.S.Inventory.Items.Any(a => a.Type == ItemType.LaserDrill && ((Items.Drill)a).MaxAsteroidLevel >= ast.Level);
                        var noNeedToBuy = TradeManager.S.MainShop.Entries.Keys.Select(a=>ItemUtility.ItemReferences[a]).Any(a => a.Type == ItemType.LaserDrill && ((Items.Drill)a).MaxAsteroidLevel >= ast.Level);
                        if (needToInstall)
                        {
                            MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                            MessageBox.DescriptionText = Localization.Instance.Get("FreeSpace.CantMineDrillInCargo");
                            MessageBox.AllowCancelButton = true;
                            MessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
                            MessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
                            MessageBox.OkButtonClick = () =>
                            {
                                ItemUtility.SuggestInstallingOrBuying(ItemGroup.Subsystems, i => i.Type == ItemType.LaserDrill && ((Items.Drill)i).MaxAsteroidLevel >= ast.Level, true);
                            };
                            ClearTarget();
                            UITransitionManager.Instance.StartTransition<MessageBox>();
                        }
                        else if (noNeedToBuy)
                        {
                            MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                            MessageBox.DescriptionText = Localization.Instance.Get(PlayerContext.S.Ship.Drill == null ? "FreeSpace.CantMine" : "FreeSpace.NotEnoughDrillLevel");
                            MessageBox.AllowCancelButton = true;
                            MessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
                            MessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
                            MessageBox.OkButtonClick = () =>
                            {
                                ItemUtility.SuggestInstallingOrBuying(ItemGroup.Subsystems, i => i.Type == ItemType.LaserDrill && ((Items.Drill)i).MaxAsteroidLevel >= ast.Level, true);
                            };
                            ClearTarget();
                            UITransitionManager.Instance.StartTransition<MessageBox>();
                        }
                        else
                        {
                            MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                            MessageBox.DescriptionText = Localization.Instance.Get(PlayerContext.S.Ship.Drill == null ? "FreeSpace.CantMine" : "FreeSpace.NotEnoughDrillLevel");
                            MessageBox.AllowCancelButton = false;
                            MessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
                            MessageBox.OkButtonClick = () => { };
                            ClearTarget();
                            UITransitionManager.Instance.StartTransition<MessageBox>();
                        }
                    }
                    else
                    {
                        // Mining is refused while the cargo is full and overloading is not
                        // allowed.
                        if (!PlayerContext.S.Inventory.HasFreeSlots && !PlayerContext.S.IsCargoOverloadingAllowed)
                        {
                            ClearTarget();
                            PlayerContext.S.WarnCargoOverload();
                            return;
                        }

                        if (FreeSpaceLevel.S.IsInMinimapMode)
                            FreeSpaceLevel.S.EndDisableMinimap();

                        PlayerContext.S.VisualShip.EnableBoostEffect(false);

                        // The camera only switches to the asteroid when the action takes time;
                        // with zero time the callback runs at once.
                        if (ast.ActionTime > 0)
                        {
                            ActionScreenCamera.S.Target = ast;
                            ActionScreenCamera.S.OnTargetSwitch();
                        }
                        // Mining starts after the progress bar completes, with the ship orbiting
                        // the asteroid meanwhile; asteroids that need event items open the event
                        // window instead.
                        LaunchProgressBarOperation(ast, true, true, ast.ActionText, ast.ActionTime, () =>
                        {
                            var itemsNeededToSpawnEvent = ComplexEventManager.S.GetCurrentItemsNeededToMineAsteroid(ast.TemplateID);
                            if (itemsNeededToSpawnEvent==null)
                                FreeSpaceLevel.S.TransitionIntoMining(ast);
                            else
                            {
                                ClearTarget();

                                DevourerEventWindow.AttackCallback =() => FreeSpaceLevel.S.TransitionIntoMining(ast);
                                DevourerEventWindow.IsAsteroid = true;
                                DevourerEventWindow.Info = itemsNeededToSpawnEvent;
                                UITransitionManager.Instance.StartTransition<DevourerEventWindow>();
                            }
                        });
                    }
                    // Return leaves Update in range whatever the drill outcome, so the border
                    // checks and base.Update do not run this frame.
                    return;
                }
                break;
            }
            // Stations are left out here; they are handled by the docking sequence from the
            // ActionActivated setter.
            case FreeSpaceStaticObject so when so.ObjectType != FreeSpaceStaticObject.SpaceObjectType.Station:
                var d1 = Selected.GamePosition - pos;
                // Squared distance is compared with TalkRadius directly, so contact happens within
                // 10 units.
                if (d1.sqrMagnitude < TalkRadius)
                {
                    var s = (FreeSpaceStaticObject)Selected;
                    ClearTarget();
                    s.DoContact();
                }
                break;
            case FreeSpaceContainer cont:
                var d2 = Selected.GamePosition - pos;
                // A container opens only while it is still active and alive, even when the ship is
                // within pulling distance.
                if (d2.sqrMagnitude < ContainerStartPullingDistance * ContainerStartPullingDistance && cont.IsActive && cont.IsAlive)
                {
                    ClearTarget();
                    cont.DoContact();
                }
                break;
        }

        // Only the crossing out is handled: in point-fly mode a point flight is turned into drift,
        // otherwise the ship turns toward the centre of the border rectangle.
        if (!IsOutsideBorderline && !FreeSpaceLevel.S.Borderline.Contains(pos))
        {
            IsOutsideBorderline = true;

            if (PlayerContext.S.IsInPointFlyMode)
            {
                if(Navigator.Mode == PlayerFreeSpaceNavigator.Modes.ToPoint)
                    Navigator.SetToDrift();
            }
            else
                Navigator.TargetCourse = (FreeSpaceLevel.S.Borderline.center - pos).normalized;
        }

        // Re-entering the rectangle re-arms the check above.
        if (IsOutsideBorderline && FreeSpaceLevel.S.Borderline.Contains(pos))
            IsOutsideBorderline = false;

        UIPlayersInformation.Instance.Player.UpdateInfoShip(PlayerContext.S.Ship, true);

        // Free-look camera inertia: each frame the camera point moves by the speed, then the speed
        // shrinks by the factor decel. With deltaTime 0.02, decel is 0.1, so the speed drops 10
        // percent per frame and becomes zero once its length falls below 0.1.
        if (ActionScreenCamera.S.Mode == ActionScreenCamera.Modes.StayAtPoint && inertionDragSpeed.sqrMagnitude>0)
        {
            ActionScreenCamera.S.StayAtPointPoint += inertionDragSpeed * SpaceTime.deltaTime;
            var decel = freeCameraInertionDeceleration * SpaceTime.deltaTime;
            if (inertionDragSpeed.sqrMagnitude < decel*decel)
                inertionDragSpeed = Vector2.zero;
            else
                inertionDragSpeed -= inertionDragSpeed * decel;
        }

        if (CustomInput.GetKeyDown(KeyCode.C))
        {
            Log.Print(Position);
        }

        base.Update();
    }

    /// <summary>
    /// Starts the docking flight. The navigator is switched off and a SplineMover carries the ship
    /// along the station's docking direction to a random docking point, starting from the current
    /// speed.
    /// </summary>
    private void FlyToStation()
    {
        IsFlyingToOrFromStation = true;
        SoundManager.instance.PlayAudioUI(UISoundPreset.S.Dock);
        if (FreeSpaceLevel.S.IsInMinimapMode)
            FreeSpaceLevel.S.EndDisableMinimap();

        disableShipPoint();

        Navigator.IsActive = false;
        PlayerContext.S.VisualShip.EnableBoostEffect(false);

        var mover = (SplineMover)gameObject.AddComponent(typeof(SplineMover));
        var docking = FreeSpaceLevel.S.DockingObject;
        mover.EndVector = docking.DockingWorldDirection;
        mover.EndUp = docking.DockingWorldUp;
        mover.EndPos = docking.DockingWorldRandomPosition;
        mover.LinearSpeed = SpeedMagnitude;
        mover.LinearAccel = 400f;
        mover.StoppingDistance = 600f;
        mover.MinLinearSpeed = 2f * 100;
        mover.MaxLinearSpeed = 10f * 100;
        // When the spline ends the docked position is stored for FlyFromStation, the visual ship
        // is destroyed and cinematics end; FlyAndDockToStation waits for that last step to open
        // the station window.
        mover.FinishAction = () =>
        {
            dockedPosition = transform.position;
            UnityEngine.Object.Destroy(PlayerContext.S.VisualShip.Model);
            UnityEngine.Object.Destroy(PlayerContext.S.VisualShip);
            CinematicsController.Deactivate(false);
            IsFlyingToOrFromStation = false;
        };

        // The camera slows down until it stops and is then pinned at its last look-at point, so it
        // stays put while the ship goes in.
        var cameraAccelerator = gameObject.AddComponent<CameraMaxSpeedController>();
        cameraAccelerator.Acceleration = -1f * 100;
        cameraAccelerator.MaxSpeed = 3f * 100;
        cameraAccelerator.OnStopAcceleration = () =>
        {
            ActionScreenCamera.S.StayAtPointPoint = ActionScreenCamera.S.LookAtPoint;
            ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.StayAtPoint;
        };
    }

    /// <summary>
    /// Undocks the ship from dockedPosition back into free space and gives control back when the
    /// spline ends.
    /// </summary>
    public void FlyFromStation()
    {
        IsFlyingToOrFromStation = true;
        transform.position = dockedPosition;
        SoundManager.instance.PlayAudioUI(UISoundPreset.S.Dock);
        Navigator.IsActive = false;
        var docking = FreeSpaceLevel.S.DockingObject;
        // The ship's right axis faces opposite the docking direction, and the heading is later
        // read back from that axis.
        transform.right = -docking.DockingWorldDirection;

        var mover = (SplineMover)gameObject.AddComponent(typeof(SplineMover));
        mover.EndUp = new Vector3(0, 1, 0);
        var minDist = 5f * 100;
        var maxDist = 7f * 100;
        var mindAngle = Useful.ToRad(270f);
        var maxAngle = Useful.ToRad(360f);
        var linearSpeed = 10f * 100;
        var stoppingDistance = 10f * 100;

        // The end point lies 500 to 700 units from the camera's fixed point, at an angle between
        // 270 and 360 degrees; with dist 600 and angle 270 degrees it is offset by about (0, -600)
        // on the game plane.
        var dist = UnityEngine.Random.Range(minDist, maxDist);
        var angle = UnityEngine.Random.Range(mindAngle, maxAngle);
        mover.EndVector = new Vector3((float) Math.Cos(angle), 0f, (float) Math.Sin(angle));
        mover.EndPos = new Vector3(ActionScreenCamera.S.StayAtPointPoint.x + (float) (dist * Math.Cos(angle)),
            PositionY, ActionScreenCamera.S.StayAtPointPoint.y + (float) (dist * Math.Sin(angle)));
        Log.Print("mover.EndPos " + mover.EndPos);
        mover.LinearSpeed = linearSpeed;
        mover.LinearAccel = 0f;
        mover.StoppingDistance = stoppingDistance;
        mover.MaxLinearSpeed = mover.LinearSpeed;
        mover.MaxCameraWeight = 1f;

        // The two dummies are weighted inversely and directly by the mover's progress, and the
        // camera tracks their mass centre, which moves from the start point toward the end point.
        var startDummy = Useful.CreateShimGameObject<SplineMoverInverseCameraWeight>("start dummy");
        startDummy.Mover = mover;
        startDummy.transform.position = new Vector3(ActionScreenCamera.S.StayAtPointPoint.x, PositionY, ActionScreenCamera.S.StayAtPointPoint.y);
        var targetDummy = Useful.CreateShimGameObject<SplineMoverCameraWeight>("target dummy");
        targetDummy.Mover = mover;
        targetDummy.transform.position = mover.EndPos;
        ActionScreenCamera.S.TrackObjects.Clear();
        ActionScreenCamera.S.TrackObjects.Add(startDummy);
        ActionScreenCamera.S.TrackObjects.Add(targetDummy);
        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.MassCenter;

        // When the spline ends the camera goes back to following the ship, the heading is taken
        // from transform.right at zero speed, input and navigation are restored, the dummies are
        // removed and the game is saved.
        mover.FinishAction = () =>
        {
            ActionScreenCamera.S.TrackObjects.Clear();

            ActionScreenCamera.S.Target = this;
            ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObject;
            SpeedMagnitude = 0;
            Course = new Vector2(transform.right.x, transform.right.z);
            Navigator.SetToDrift();
            Navigator.IsActive = true;
            CinematicsController.Deactivate(false);
            UIGlobal.BlockInput = false;
            IsFlyingToOrFromStation = false;

            UnityEngine.Object.Destroy(startDummy.gameObject);
            UnityEngine.Object.Destroy(targetDummy.gameObject);

            ClearTarget();

            PlayerContext.S.SaveToDisk(false);
        };
    }

    /// <summary>
    /// Turns a tap into movement: the screen point is cast onto the plane at PositionY and the ship
    /// either flies to that point or, outside point-fly mode, only turns toward it.
    /// </summary>
    private void Tap(Vector2 p)
    {
        // Taps are ignored while windows or UI animations are active, during cinematics, and
        // outside the free space screen.
        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress ||
            CinematicsController.Instance != null || PlayerContext.S.CurrentScreen != GameScreen.FreeSpace)
            return;

        if (IsInvisibleAfterDeath)
            return;
        if (!isControlled)
            return;

        // Only the two tutorial states that allow free movement accept taps.
        if (PlayerContext.S.TutorialInterfaceState.State != TutorialInterfaceState.States.ReadyToGo &&
            PlayerContext.S.TutorialInterfaceState.State != TutorialInterfaceState.States.CanDoAnythingExceptInterface)
            return;
        if (PlayerContext.S.IsPaused)
            return;

        // Any tap ends an ongoing object patrol and clears the current target before the new order
        // is given.
        CancelPatrolObjectsIfPresent();
        if(!FreeSpaceLevel.S.IsInMinimapMode)
        {
            if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.ReadyToGo ||
                PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanDoAnythingExceptInterface)
            {
                ClearTarget();
                var ray = ActionScreenCamera.S.camera.ScreenPointToRay(p);
                var intersection = Useful.RayPlaneIntersection(new Plane(new Vector3(0, 1, 0), new Vector3(0, PositionY, 0)), ray);
                var t = intersection.ToGamePlane();
                if(PlayerContext.S.IsInPointFlyMode)
                    FlyTo(t);
                else
                    Navigator.TargetCourse = (t - Position).normalized;
            }
        }
        else
        if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.ReadyToGo ||
            PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanDoAnythingExceptInterface)
        {
            ClearTarget();
            var ray = ActionScreenCamera.S.MinimapCamera.camera.ScreenPointToRay(p);
            var intersection = Useful.RayPlaneIntersection(new Plane(new Vector3(0, 1, 0), new Vector3(0, PositionY, 0)), ray);
            var t = intersection.ToGamePlane();
            FlyTo(t);
        }
    }

    private void TapTouch(Vector2 p) { }

    /// <summary>
    /// Starts a new drag by zeroing the accumulated drag, inertia and drag time.
    /// </summary>
    private void Down(Vector2 obj)
    {
        if (FreeSpaceLevel.S.IsInMinimapMode || PlayerContext.S.IsCameraLocked)
            return;

        dragTotalDelta = Vector2.zero;
        inertionDragSpeed = Vector2.zero;
        dragTime = 0;
    }

    /// <summary>
    /// On release in free-look mode a camera point outside the border is clamped onto the rectangle
    /// edge without inertia; otherwise inertia is the last drag speed times the drag time capped at
    /// 0.4, so a drag of 0.2 seconds gives 0.2 times that speed.
    /// </summary>
    private void Up(Vector2 p)
    {
        if (FreeSpaceLevel.S.IsInMinimapMode || PlayerContext.S.IsCameraLocked)
            return;

        if (ActionScreenCamera.S.Mode == ActionScreenCamera.Modes.StayAtPoint)
        {
            if (!FreeSpaceLevel.S.Borderline.Contains(ActionScreenCamera.S.StayAtPointPoint))
            {
                ActionScreenCamera.S.StayAtPointPoint = new Vector2(
                    Mathf.Clamp(ActionScreenCamera.S.StayAtPointPoint.x, FreeSpaceLevel.S.Borderline.xMin, FreeSpaceLevel.S.Borderline.xMax),
                    Mathf.Clamp(ActionScreenCamera.S.StayAtPointPoint.y, FreeSpaceLevel.S.Borderline.yMin, FreeSpaceLevel.S.Borderline.yMax));
                ActionScreenCamera.S.OnTargetSwitch();
            }
            else
                inertionDragSpeed = Mathf.Clamp(dragTime, 0, freeCameraInertionFullSpeedTime) * currentDragSpeed;
        }
    }

    /// <summary>
    /// Drags move the camera by the game-plane distance between two projected screen points, so the
    /// world follows the finger.
    /// </summary>
    private void Move(Vector2 p, Vector2 delta)
    {
        if (FreeSpaceLevel.S.IsInMinimapMode || PlayerContext.S.IsCameraLocked || WindowManager.IsOnTop<GalaxyWindow>())
            return;

        if (ActionScreenCamera.S.Mode == ActionScreenCamera.Modes.StayAtPoint)
        {
            var fromP = Useful.RayPlaneIntersection(FreeSpaceLevel.S.GamePlane, ActionScreenCamera.S.camera.ScreenPointToRay(p)).ToGamePlane();
            var toP = Useful.RayPlaneIntersection(FreeSpaceLevel.S.GamePlane, ActionScreenCamera.S.camera.ScreenPointToRay(p+delta)).ToGamePlane();
            var res = fromP - toP;

            // Speed is measured per frame for use by Up as inertia.
            currentDragSpeed = res / SpaceTime.deltaTime;
            dragTime += SpaceTime.deltaTime;

            ActionScreenCamera.S.StayAtPointPoint += res;
        }
        else
        {
            // Before free-look starts the drag is measured from where it began, p minus the whole
            // accumulated delta, and the camera point is set relative to the ship rather than
            // moved step by step.
            dragTotalDelta += delta;
            // Free-look starts once the accumulated drag is longer than the platform-scaled 2
            // units, and only when free camera movement is enabled.
            if (PlayerContext.S.CameraFreeMoveEnabled && dragTotalDelta.sqrMagnitude > UITools.PlatformScale(freeCameraNeededDragDelta) * UITools.PlatformScale(freeCameraNeededDragDelta))
            {
                ActionScreenCamera.S.StayAtPointPoint = Position;
                ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.StayAtPoint;
            }
            var fromP = Useful.RayPlaneIntersection(FreeSpaceLevel.S.GamePlane, ActionScreenCamera.S.camera.ScreenPointToRay(p)).ToGamePlane();
            var toP = Useful.RayPlaneIntersection(FreeSpaceLevel.S.GamePlane, ActionScreenCamera.S.camera.ScreenPointToRay(p-dragTotalDelta)).ToGamePlane();

            ActionScreenCamera.S.StayAtPointPoint = Position - (fromP-toP);
        }
    }

    /// <summary>
    /// Invokes act at once, with no check of its own.
    /// </summary>
    private void CheckToWarnAboutOverload(Action act)
    {
        act();
    }

    /// <summary>
    /// Plays the sound for the button's current type and confirms the action; the click is ignored
    /// while loading.
    /// </summary>
    private void ActionButtonClick(UIComplexImageButton button)
    {
        if (PlayerContext.S.IsLoading)
            return;

        if (FreeSpaceModeController.Instance.ActionButton.Type == UIActionButton.ActionType.ATTACK)
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.Attack);
        else if (FreeSpaceModeController.Instance.ActionButton.Type == UIActionButton.ActionType.MINE)
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.DrilStart);
        CheckToWarnAboutOverload(() => ActionActivated = true);
    }

    /// <summary>
    /// A tap on an object: tapping the current target confirms its action, anything else goes to
    /// SelectTarget. Returns false when the tap is refused.
    /// </summary>
    public bool OnFrameTap(GameObject go, bool bForce = false)
    {
        var s = (ISelectable) go.GetShimComponent(typeof(ISelectable));
        var spaceObject = go.GetShimComponent<FreeSpaceObject>();

        if (Selected == s)
        {
            // Confirmation needs the object to still be selectable, or to be no space object, and
            // the tutorial to be fully open.
            if (spaceObject == null || spaceObject.IsSelectable)
            {
                if (PlayerContext.S.TutorialInterfaceState.State != TutorialInterfaceState.States.ReadyToGo)
                    return false;

                ActionActivated = true;
                return true;
            }
        }

        return SelectTarget(go, bForce);
    }

    /// <summary>
    /// Makes the ISelectable on go the current target, sets up the action button, info panel, frame
    /// and arrow, and points the navigator at it; returns false when the selection is refused.
    /// </summary>
    public bool SelectTarget(GameObject go, bool bForce = false)
    {
        var s = (ISelectable) go.GetShimComponent(typeof(ISelectable));

        // In the tutorial step that allows only fleet selection, only the fleet with the step's
        // template id can be picked.
        if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanSelectFleet && (!(s is NewFreeSpaceFleet) || ((NewFreeSpaceFleet)s).TemplateID != ((TutorialInterfaceStates.CanSelectFleetState)PlayerContext.S.TutorialInterfaceState).FleetTemplateID))
            return false;

        // Fleets warping out or moving to or from a station cannot be selected.
        if (s is NewFreeSpaceFleet && (((NewFreeSpaceFleet)s).StartedWarpingOut || ((NewFreeSpaceFleet)s).IsFlyingToOrFromStation))
            return false;

        CancelPatrolObjectsIfPresent();

        // An object that can't be selected is refused before the old target is cleared.
        if (s is FreeSpaceObject fo && !(s is NewFreeSpaceFleet) && !fo.IsSelectable && !bForce)
            return false;

        // Reselecting the current target keeps its state; only a change of target clears the old
        // one.
        if (Selected != s)
        {
            ClearTarget();
            Selected = s;
        }

        var button = FreeSpaceModeController.Instance.ActionButton;

        // In point-fly mode the button is enabled with no type before the switch below assigns the
        // type for the object.
        if (PlayerContext.S.IsInPointFlyMode)
        {
            button.Type = UIActionButton.ActionType.NONE;
            button.Disabled = false;
        }

        var type = ArrowType.SPACE_OBJECT;
        switch (s)
        {
            case NewFreeSpaceFleet fleet:
                Log.Info(Log.Subsystems.Interface, "Fleet selected: " + fleet.ToString());
                if (fleet.Behavior != null)
                    Log.Print(fleet.UIDAmongObjectsOfSameTemplate + "[" + fleet.TemplateID + "] selected, course: " + fleet.Course + ", beh: " + fleet.Behavior.I.Type);
                // Some behaviours are cancelled when a fleet is selected, unless the fleet runs a
                // cinematic behaviour.
                if (fleet.Behavior != null && NewFreeSpaceFleet.BehaviorTypesForbiddenForSelectedFleet.Contains(fleet.Behavior.I.Type) && !fleet.IsCinematicsBehaviorEnabled)
                    fleet.CancelBehavior();
                var obj = (FreeSpaceObject) s;
                type = obj.UIArrowType;
                UIPlayersInformation.Instance.Target.Type =
                    fleet.FleetType == FleetTypes.Friendly ? TargetPhaseType.FLEET_FRIENDLY : TargetPhaseType.FLEET_ENEMY;
                UIPlayersInformation.Instance.Target.UpdateInfoFleet(fleet);
                // Enemy fleets get Attack; other fleets get Chat when they own an active event,
                // otherwise Fly.
                if (fleet.FleetType == FleetTypes.Enemy)
                {
                    button.Type = UIActionButton.ActionType.ATTACK;
                    button.SetText(Localization.Instance.Get("FreeSpace.Action.Attack"));
                }
                else
                {
                    if (fleet.HasActiveOwnedEvent)
                    {
                        button.Type = UIActionButton.ActionType.CHAT;
                        button.SetText(Localization.Instance.Get("FreeSpace.Action.Chat"));
                    }
                    else
                    {
                        button.Type = UIActionButton.ActionType.BOARD_SHIP;
                        button.SetText(Localization.Instance.Get("FreeSpace.Action.Fly"));
                    }

                }
                EventsManager.S.FreeSpaceFleetSelect(fleet);
                break;
            case FreeSpaceObject o:
                {
                    UIPlayersInformation.Instance.Target.Type = TargetPhaseType.SPACE_OBJECT;
                    UIPlayersInformation.Instance.Target.UpdateInfoObject(o);
                    type = o.UIArrowType;
                    switch (o)
                    {
                        case FreeSpaceAsteroid _:
                            button.Type = UIActionButton.ActionType.MINE;
                            button.SetText(Localization.Instance.Get("FreeSpace.Action.Mine"));
                            break;
                        case FreeSpaceContainer _:
                            button.Type = UIActionButton.ActionType.PICK_UP;
                            button.SetText(Localization.Instance.Get("FreeSpace.Action.Open"));
                            break;
                        case FreeSpaceStaticObject s1:
                            switch (s1.ObjectType)
                            {
                                case FreeSpaceStaticObject.SpaceObjectType.Planet:
                                    button.Type = UIActionButton.ActionType.LAND_ON_PLANET;
                                    button.SetText(Localization.Instance.Get("FreeSpace.Action.Landing"));
                                    break;
                                case FreeSpaceStaticObject.SpaceObjectType.Station:
                                    button.Type = UIActionButton.ActionType.BOARD_STATION;
                                    button.SetText(Localization.Instance.Get("FreeSpace.Action.Dock"));
                                    break;
                                case FreeSpaceStaticObject.SpaceObjectType.SpaceObject:
                                    button.Type = UIActionButton.ActionType.BOARD_SHIP;
                                    button.SetText(Localization.Instance.Get("FreeSpace.Action.Fly"));
                                    break;
                            }
                            break;
                    }
                    break;
                }
            default:
                UIPlayersInformation.Instance.Target.Type = TargetPhaseType.SPACE_OBJECT;
                UIPlayersInformation.Instance.Target.UpdateInfoFleet(null);
                button.SetText(Localization.Instance.Get("FreeSpace.Action.Anything"));
                break;
        }
        selectedObject = go;
        // Framing goes through FrameSystem when FrameManager is disabled and through FrameManager
        // otherwise; ClearTarget and AutoGather make the same choice.
        if (!FrameManager.Enable)
        {
            var withFrame = FrameSystem.Instance.IsVisible(selectedObject);
            ObjectFrame frame = FrameSystem.Instance.Select(selectedObject, withFrame);
            UIArrows.Instance.TrackFrame(frame, type);
        }
        else
        if (s is FreeSpaceObject spaceObject)
        {
            if(FreeSpaceLevel.S.IsInMinimapMode)
                UIMinimapObjects.Instance.SelectTrackedObject(spaceObject, true);
            Log.Print(spaceObject.name);
            FrameManager.Instance.Select(spaceObject.InteractionEntry);
        }

        UIArrows.Instance.Select(selectedObject);

        // In point-fly mode selecting does not steer; the ship only heads for the target once the
        // action is confirmed.
        if(!PlayerContext.S.IsInPointFlyMode)
            Navigator.TargetObject = s;

        SoundManager.instance.PlayAudioUI(UISoundPreset.S.TargetSelect);
        return true;
    }

    public void SetToDrift()
    {
        Navigator.SetToDrift();
    }

    /// <summary>
    /// Passes point and distance straight to the navigator.
    /// </summary>
    public void ApproachPointAfterBattle(Vector2 point, float dist)
    {
        Navigator.ApproachPoint(point, dist);
    }

    /// <summary>
    /// Copies course and speed from another body so movement continues after a battle.
    /// </summary>
    public void SyncNavigationAfterBattle(NavigationBase nav)
    {
        Course = nav.Course;
        SpeedMagnitude = nav.SpeedMagnitude;
    }

    /// <summary>
    /// Adds an orbit navigator around target next to the main one; StopOrbitingObject removes every
    /// orbit navigator.
    /// </summary>
    public void OrbitObject(NavigationBase target, float orbitRadius, float orbitTolerance, float orbitInnerTolerance)
    {
        Navigators.OrbitObjectNavigator n = new Navigators.OrbitObjectNavigator(this, 999, target, orbitRadius,
            orbitTolerance, orbitInnerTolerance);
        n.Init(true);
        this.Navigators.Add(n);
    }

    public void StopOrbitingObject()
    {
        this.Navigators.RemoveAll(a => a is Navigators.OrbitObjectNavigator);
    }

    /// <summary>
    /// Replaces any earlier action navigator and patrol with one that keeps the ship between
    /// minDist and maxDist from obj, and hides the markers.
    /// </summary>
    public void KeepDistanceFrom(FreeSpaceObject obj, float minDist, float maxDist)
    {
        CancelActionNavigatorIfPresent();
        CancelPatrolObjectsIfPresent();
        actionNavigator = new FreeSpaceKeepDistanceNavigator(this, obj, 999, minDist, maxDist);
        this.Navigators.Add(actionNavigator);

        disableShipPoint();
    }

    /// <summary>
    /// Like KeepDistanceFrom, but the new action navigator moves the ship within an area bounded by
    /// the two distances.
    /// </summary>
    public void PatrolArea(float minDist, float maxDist)
    {
        CancelActionNavigatorIfPresent();
        CancelPatrolObjectsIfPresent();
        actionNavigator = new MoveInAreaNavigator(this, 999, minDist, maxDist);
        this.Navigators.Add(actionNavigator);

        disableShipPoint();
    }

    public void StopPatrollingArea()
    {
        this.Navigators.RemoveAll(a => a is MoveInAreaNavigator);
    }

    /// <summary>
    /// Sends the ship to each listed object in turn, forever, waiting until the navigator reports
    /// Standing before the next one; with three entries the order is 0, 1, 2, 0 and so on.
    /// </summary>
    public void PatrolObjects(ObjectTypeAndId[] objects)
    {
        if (patrolObjectsOperation != null && !patrolObjectsOperation.IsDisposed)
            patrolObjectsOperation.Dispose();

        var index = 0;
        patrolObjectsOperation = new Async()
            .Repeat(()=>new Async()
                .Do(()=>
                {
                    // Objects are found by TemplateID, and LINQ First throws when no object in the
                    // level has that id.
                    FreeSpaceObject obj = FreeSpaceLevel.S.AllFreeSpaceObjects.First(a => a.TemplateID == objects[index].TemplateID);
                    Navigator.TargetObject = obj;
                    index++;
                    if (index == objects.Length)
                        index = 0;
                })
                .Wait(()=>Navigator.Mode == PlayerFreeSpaceNavigator.Modes.Standing),
            ()=>true)
            .Run();
    }

    /// <summary>
    /// Removes the stored action navigator from the list; the field keeps its value.
    /// </summary>
    public void CancelActionNavigatorIfPresent()
    {
        if (actionNavigator != null)
            this.Navigators.Remove(actionNavigator);
    }

    public void CancelPatrolObjectsIfPresent()
    {
        if (patrolObjectsOperation != null)
            patrolObjectsOperation.Dispose();
    }

    /// <summary>
    /// Disposes any station operation, timed or docking, and clears the timed flag.
    /// </summary>
    public void CancelFlyAndDockToStation()
    {
        if (flyAndDockToStationOperation != null)
            flyAndDockToStationOperation.Dispose();
        isFlyAndDockToStationForSomeTime = false;
    }

    /// <summary>
    /// Flies toward the station for time seconds without docking, then clears the target; a later
    /// FlyAndDockToStation may replace this operation.
    /// </summary>
    public void FlyToStationForSomeTime(float time)
    {
        CancelActionNavigatorIfPresent();
        if (flyAndDockToStationOperation != null)
            flyAndDockToStationOperation.Dispose();

        if(PlayerContext.S.CurrentScreen==GameScreen.FreeSpace)
            ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;

        Navigator.TargetObject = FreeSpaceLevel.S.DockingObject;

        disableShipPoint();

        isFlyAndDockToStationForSomeTime = true;
        flyAndDockToStationOperation = new Async()
            .Wait(time)
            .Do(() =>
            {
                ClearTarget();
                isFlyAndDockToStationForSomeTime = false;
            }).Run();
    }

    /// <summary>
    /// Flies to the station and docks. A running docking sequence makes this call do nothing, while
    /// a timed approach is replaced.
    /// </summary>
    public void FlyAndDockToStation(bool isTutorial = false)
    {
        Log.Print("FlyAndDockToStation");
        CancelActionNavigatorIfPresent();
        CancelProgressBarOperation();

        CheckToWarnAboutOverload(() =>
        {
            if (flyAndDockToStationOperation != null && !flyAndDockToStationOperation.IsDisposed)
            {
                if (isFlyAndDockToStationForSomeTime)
                {
                    flyAndDockToStationOperation.Dispose();
                    isFlyAndDockToStationForSomeTime = false;
                }
                else
                    return;
            }

            if(PlayerContext.S.CurrentScreen==GameScreen.FreeSpace)
                ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;

            Navigator.TargetObject = FreeSpaceLevel.S.DockingObject;

            disableShipPoint();

            // Whether docking is allowed is read once, here, and not re-checked when the ship
            // arrives.
            var bCanDock = FreeSpaceLevel.S.DockingObject != null && FreeSpaceLevel.S.DockingObject.CanDockToStationCondition;

            // Docking begins when the ship stands still or is inside the docking area, and only
            // with no pause, UI animation or window open.
            flyAndDockToStationOperation = new Async()
                .Wait(() => (Navigator.Mode == PlayerFreeSpaceNavigator.Modes.Standing ||
                             FreeSpaceLevel.S.DockingObject.InDockingArea(Position)) &&
                            !PlayerContext.S.IsPaused &&
                            !UITransitionManager.IsAnimationInProgress &&
                            !WindowManager.HasWindows)
                .Do(() =>
                {
                    if (bCanDock)
                    {
                        UIGlobal.BlockInput = true;
                        ArrowController.HideArrow();
                        if (CinematicsController.Instance == null)
                            CinematicsController.Activate(false);
                        FlyToStation();
                        // The screen becomes Transition while cinematics run; FlyToStation's
                        // finish step deactivates cinematics and releases the next wait.
                        PlayerContext.S.CurrentScreen = GameScreen.Transition;
                    }
                    else
                        UIGlobal.ShowMessageBoxWithOkButton("Global.Warning", "FreeSpace.StationLocked");
                })
                .Wait(() => CinematicsController.Instance == null)
                .Do(() =>
                {
                    // After the flight the ship is placed on the station, the station window opens
                    // and the screen becomes Station.
                    if (bCanDock)
                    {
                        UIGlobal.BlockInput = false;
                        Position = FreeSpaceLevel.S.DockingObject.GamePosition;
                        FreeSpaceModeController.Instance.OpenStationWindow(FreeSpaceLevel.S.DockingObject, isTutorial);
                        PlayerContext.S.CurrentScreen = GameScreen.Station;
                        SoundManager.instance.playMusic();
                    }
                })
                .Run();
        });
    }

    /// <summary>
    /// Drops the current target and everything tied to it: progress bar, station operation, frames,
    /// arrow, info panel and action button. Does nothing while loading.
    /// </summary>
    public void ClearTarget()
    {
        if (PlayerContext.S.IsLoading)
            return;

        CancelProgressBarOperation();

        if (flyAndDockToStationOperation != null)
        {
            flyAndDockToStationOperation.Dispose();
            isFlyAndDockToStationForSomeTime = false;
        }

        if (boostAsync != null && !boostAsync.IsDisposed)
        {
            boostAsync.Dispose();
            boostAsync = null;
        }

        Selected = null;
        if (selectedObject != null)
        {
            var s = (ISelectable)selectedObject.GetShimComponent(typeof(ISelectable));
            if (!FrameManager.Enable)
            {
                ObjectFrame frameForOffscreen = FrameSystem.Instance.Deselect(selectedObject, false);
                UIArrows.Instance.StopFrameTracking(frameForOffscreen);
            }
            else if (s is FreeSpaceObject obj)
                FrameManager.Instance.Deselect(obj.InteractionEntry);
            if (FreeSpaceLevel.S.IsInMinimapMode && s is FreeSpaceObject)
                UIMinimapObjects.Instance.SelectTrackedObject((FreeSpaceObject) s, false);
            selectedObject = null;
        }

        // Selected is already null here, so the setter takes the false path and only clears the
        // flag.
        ActionActivated = false;
        // A flight to a point or an approach to a point is kept; any other mode drifts so the ship
        // stops chasing the old target.
        if (Navigator.Mode != PlayerFreeSpaceNavigator.Modes.ToPoint && Navigator.Mode != PlayerFreeSpaceNavigator.Modes.ApproachPoint)
            Navigator.SetToDrift();
        UIPlayersInformation.Instance.Target.Type = TargetPhaseType.SPACE_OBJECT;
        UIPlayersInformation.Instance.Target.UpdateInfoFleet(null);
        UIArrows.Instance.Select(null);

        if (!WindowManager.IsOnTop<CheatsController>())
        {
            FreeSpaceModeController.Instance.ActionButton.Type = UIActionButton.ActionType.NONE;
            FreeSpaceModeController.Instance.ActionButton.Disabled = true;
            FreeSpaceModeController.Instance.ActionButton.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Starts a flight to the game-plane point t, with a marker, engine sound and click sound.
    /// </summary>
    private void FlyTo(Vector2 t)
    {
        // While outside the border only points inside the border are accepted, so the player can
        // come back but not go further out.
        if (IsOutsideBorderline && !FreeSpaceLevel.S.Borderline.Contains(t))
            return;

        if (DisableNextFlyToPoint)
        {
            DisableNextFlyToPoint = false;
            return;
        }

        CancelProgressBarOperation();

        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;

        // Squared distance is compared with TalkRadius directly, so points within 10 units of the
        // ship are ignored.
        if ((t - Position).sqrMagnitude > TalkRadius)
        {
            Log.Info(Log.Subsystems.Logic, "FreeSpacePlayer flies to " + t);
            Navigator.TargetPoint = t;
            // The marker is shown only while the player controls the ship; otherwise both markers
            // are removed at once.
            if (IsControlled)
                changeTragetPoint(new Vector3(t.x, PositionY, t.y));
            else
                disableShipPoint(true);

            newMove = true;
            PlayerContext.S.VisualShip.EngineOnStart();
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.SpaceClick);
        }
    }

    /// <summary>
    /// Removes every subscription made in Init and InitActionButton and disposes every operation
    /// this object can own.
    /// </summary>
    public override void OnDestroy()
    {
        if (boostAsync != null && !boostAsync.IsDisposed)
            boostAsync.Dispose();

        DisableGestures();
        if(autoGatherOperation!=null)
            autoGatherOperation.Dispose();

        UITransitionManager.StartedTransition -= this.UITransitionManager_StartedTransition;

        CancelProgressBarOperation();
        CancelPatrolObjectsIfPresent();
        CancelFlyAndDockToStation();

        if (FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.ActionButton != null && FreeSpaceModeController.Instance.ActionButton.gameObject != null)
            FreeSpaceModeController.Instance.ActionButton.onClick -= new UIComplexImageButton.ClickDelegate(this.ActionButtonClick);
    }

    public void ShowInScrollCombatText(FlyingNumbers.FlyNumberType type, string msg)
    {
        FlyingNumbers.Instance.Spawn(this, type, msg, _numbers);
    }

    public Vector2 GamePosition => Position;

    /// <summary>
    /// Moves the ship and both markers to one of two layers, one for hiding and one for showing;
    /// trails are cleared only when hiding.
    /// </summary>
    public void HideShowForScreenshoot(bool hide)
    {
        if (hide)
        {
            Useful.SetLayerRecursively(gameObject, 10);
            Useful.SetLayerRecursively(pointMap1.effect, 10);
            Useful.SetLayerRecursively(pointMap2.effect, 10);
            PlayerContext.S.VisualShip.ClearTrails();
        }
        else
        {
            Useful.SetLayerRecursively(gameObject, 8);
            Useful.SetLayerRecursively(pointMap1.effect, 8);
            Useful.SetLayerRecursively(pointMap2.effect, 8);
        }
    }

    /// <summary>
    /// Runs callback after time game seconds while obj shows a progress bar, optionally orbiting
    /// obj at radius 60. A zero time runs callback at once with no bar or orbit, and a call while
    /// another bar runs is ignored.
    /// </summary>
    public void LaunchProgressBarOperation(FreeSpaceObject obj, bool isOrbiting, bool isCameraChanged, string label, float time, Action callback)
    {
        if (progressBarOperation != null && !progressBarOperation.IsDisposed)
            return;

        if (time == 0)
        {
            callback();
            return;
        }

        if (isOrbiting)
            OrbitObject(obj, 60f, 30f, 20f);

        obj.LaunchProgressBar(label, time);
        // After callback the orbit is stopped, so a completed action needs no interruption step.
        progressBarOperation = new Async()
            .WaitGameTime(time)
            .Do(callback)
            .Do(()=>StopOrbitingObject())
            .Run();
        // Stored so a cancel can reset the camera, if this action changed it, remove the bar and
        // stop orbiting.
        progressBarOperationInterruptionAction = () =>
        {
            if(ActionScreenCamera.S!=null && isCameraChanged)
            {
                ActionScreenCamera.S.Target = PlayerContext.S.FreeSpacePlayer;
                ActionScreenCamera.S.OnTargetSwitch();
            }
            obj.CancelProgressBar();
            StopOrbitingObject();
        };
    }

    /// <summary>
    /// Runs the interruption steps before disposing, but only while the operation is alive, so a
    /// completed or already cancelled action is not undone twice.
    /// </summary>
    public void CancelProgressBarOperation()
    {
        if (progressBarOperation != null && !progressBarOperation.IsDisposed)
        {
            progressBarOperationInterruptionAction();
            progressBarOperation.Dispose();
        }
    }

    /// <summary>
    /// Any UI transition that starts during a progress bar action cancels the action and turns off
    /// ActionActivated.
    /// </summary>
    private void UITransitionManager_StartedTransition(Type arg1, bool arg2)
    {
        if (progressBarOperation != null && !progressBarOperation.IsDisposed)
        {
            ActionActivated = false;
            CancelProgressBarOperation();
        }
    }
}
