/*
 * Keeps a top-down camera looking at a point on the y = 0 game plane and glides it toward that
 * point whenever the point changes. Mode chooses where the point comes from: a target object,
 * optionally pushed ahead along its course, the weighted center of TrackObjects, or a clamped
 * fixed point. The OnTargetSwitch variants record how far the camera sits from where it should
 * settle. Each LateUpdate then shrinks that gap at a speed that falls as the gap closes, while
 * gestures and auto zoom change Distance within limits set by the current screen. Init must run
 * first, so that Distance and the starting position are set.
 */
using System;
using UnityEngine;

public class ActionScreenCamera : MonoBehaviour
{
    public float ForwardDistance = 30.0f;

    [SerializeField] private float SpeedK;
    [SerializeField] float MaxSpeed;
    [SerializeField] public float initialDistance;
    [SerializeField] public float freeSpaceMinDistance;
    [SerializeField] public float freeSpaceMaxDistance;
    [SerializeField] public float battleMinDistance;
    [SerializeField] public float battleMaxDistance;
    [SerializeField] public float miningDistance;
    [SerializeField] public float battleMaxHeightSound;
    [SerializeField] public float freespaceMaxHeightSound;
    /// <summary>
    /// Viewport-space rectangle; in MassCenter mode, any tracked object whose viewport point falls
    /// outside it starts an automatic zoom-out.
    /// </summary>
    [SerializeField] private Rect keepObjectsArea;
    [SerializeField] private float autoZoomDelay;
    [SerializeField] private float autoZoomInSpeed; //in distance unit per second
    [SerializeField] private float autoZoomOutSpeed; //in distance unit per second

    /// <summary>
    /// Remaining horizontal gap, as a unit direction and a length, between the camera and its
    /// settled position, captured at a target switch; a length of zero makes _update snap straight
    /// to the target each frame.
    /// </summary>
    private Vector2 horizontalDirToTarget = new Vector2();
    private float horizontalDistToTarget = 0.0f;
    private float actualSpeedK;
    private float actualMaxSpeed;
    /// <summary>
    /// Game time after which auto zoom-in may run; starting at float.MinValue lets zoom-in begin at
    /// once until a gesture or an out-of-bounds frame pushes it autoZoomDelay into the future.
    /// </summary>
    private float nextAutoZoom = float.MinValue;
    public BetterList<MonoBehaviorShimInterface> TrackObjects = new BetterList<MonoBehaviorShimInterface>();

    public event Action OnUpdateFinished;

    public static ActionScreenCamera S { get; private set; }

    /// <summary>
    /// Sets the static instance, so the most recently constructed camera becomes S; OnDestroy
    /// clears it again.
    /// </summary>
    public ActionScreenCamera()
    {
        S = this;
    }

    /// <summary>
    /// The FreeSpace screen uses the free-space limits; every other screen uses the battle limits.
    /// </summary>
    private float minDistance
    {
        get
        {
            return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace ? freeSpaceMinDistance : battleMinDistance;
        }
    }

    private float maxDistance
    {
        get
        {
            return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace ? freeSpaceMaxDistance : battleMaxDistance;
        }
    }

    private float maxHeightSound
    {
        get
        {
            return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace ? freespaceMaxHeightSound : battleMaxHeightSound;
        }
    }
    public float RotationAroundForward { get; set; }

    public bool IsHorizDistGreaterThanZero { get { return horizontalDistToTarget > 0.0f; } }

    public float Distance
    {
        get;
        set;
    }

    public enum Modes
    {
        MassCenter,
        TargetObject,
        TargetObjectForward,
        StayAtPoint
    }

    public Async ZoomingAnimation { get; set; }
    public float ActualMaxSpeed { get { return actualMaxSpeed; } }

    /// <summary>
    /// In either target mode, a missing target or destroyed object drops Mode to MassCenter, which
    /// also starts a glide through the Mode setter, and falls through to the mass-center branch.
    /// TargetObjectForward adds Course times ForwardDistance: a course of (1,0) with the default 30
    /// moves the point 30 units ahead, and it requires Target to be a NavigationBase.
    /// </summary>
    private Vector2 targetLookAtPoint
    {
        get
        {
            if (Mode == Modes.TargetObject || Mode == Modes.TargetObjectForward)
            {
                if (Target == null || Target.gameObject == null)
                    Mode = Modes.MassCenter;
                else
                    return ProjectToGamePlane0(Target.transform.position) + (Mode == Modes.TargetObjectForward ? ((NavigationBase)Target).Course * ForwardDistance : Vector2.zero);
            }

            if (Mode == Modes.MassCenter)
            {
                Vector2 pos = Vector2.zero;
                float weightSum = 0;

                // Null entries are skipped; each other object is weighted by CameraWeight if it is
                // an ICameraTrackObject, else 1: objects at (0,0) with weight 1 and at (9,0) with
                // weight 2 give (18/3, 0) = (6,0).
                for (int i = 0; i < TrackObjects.size; i++)
                {
                    MonoBehaviorShimInterface trackObject = TrackObjects.buffer[i];
                    if (trackObject == null)
                        continue;

                    float weight = trackObject is ICameraTrackObject ?
                        ((ICameraTrackObject)trackObject).CameraWeight : 1.0f;

                    pos += weight * trackObject.transform.position.ToGamePlane();
                    weightSum += weight;
                }

                pos /= weightSum;

                return pos;
            }

            if (Mode == Modes.StayAtPoint)
                return StayAtPointPoint;

            throw new Exception("WTF");
        }
    }

    /// <summary>
    /// Projects a world point onto the y = 0 plane along the ray from the camera through it, i.e.
    /// where it appears on the plane from the camera's view: camera (0,100,0), point (10,50,0)
    /// gives conv (10,-50,0), scale 2, result (20,0).
    /// </summary>
    public Vector2 ProjectToGamePlane0(Vector3 pos)
    {
        Vector3 conv = (pos - transform.position);

        Vector3 imagePos = transform.position + conv * (-transform.position.y / conv.y);

        return imagePos.ToGamePlane();
    }
    private Modes mode;

    public Modes Mode
    {
        get
        {
            return mode;
        }
        // Any assignment, even of the current mode, disposes a running FlyAcrossPoints operation;
        // only a real change starts a new glide through OnTargetSwitch.
        set
        {
            if (acrossPointsFlyOperation != null && !acrossPointsFlyOperation.IsDisposed)
                acrossPointsFlyOperation.Dispose();
            if (mode != value)
            {
                mode = value;
                OnTargetSwitch();
                Log.Info(Log.Subsystems.Logic, "ActionScreenCamera.Mode: " + mode);
            }
        }
    }

    public MonoBehaviorShimInterface Target { get; set; }

    private Vector2 stayAtPointPoint;

    public Vector2 StayAtPointPoint
    {
        get { return stayAtPointPoint; }
        // When a FreeSpaceLevel exists, the point is clamped into its Borderline rectangle, so the
        // camera cannot be sent outside the level.
        set
        {
            if (FreeSpaceLevel.S != null)
                stayAtPointPoint = new Vector2(Mathf.Clamp(value.x, FreeSpaceLevel.S.Borderline.xMin, FreeSpaceLevel.S.Borderline.xMax),
                                                Mathf.Clamp(value.y, FreeSpaceLevel.S.Borderline.yMin, FreeSpaceLevel.S.Borderline.yMax));
            else
                stayAtPointPoint = value;
        }
    }

    /// <summary>
    /// Where the camera's forward ray actually meets the y = 0 plane right now, as opposed to
    /// targetLookAtPoint, where it is heading.
    /// </summary>
    public Vector2 LookAtPoint
    {
        get
        {
            return
                Useful.RayPlaneIntersection(
                    new Plane(new Vector3(0, 1, 0), Vector3.zero),
                    new Ray(transform.position, transform.forward)).ToGamePlane();
        }
    }

    public GameObject MinimapCamera;
    public GameObject MinimapGrid;
    private MinimapCamera cameraMinimap;
    private Async acrossPointsFlyOperation;
    private Transform soundTransform;

    private void Start()
    {
        // The first child is the sound anchor that _update moves under the look-at point each
        // frame.
        soundTransform = transform.GetChild(0);
    }
    /// <summary>
    /// Subscribes to zoom gestures, clears any glide and places the camera Distance back along its
    /// forward axis from the target point, so the first frame starts settled.
    /// </summary>
    public void Init()
    {
        Gestures.S.Zoom += GestureZoom;
        horizontalDistToTarget = 0.0f;
        Distance = initialDistance;

        cameraMinimap = MinimapCamera.GetComponent<MinimapCamera>();

        transform.position = (targetLookAtPoint.FromGamePlane() - transform.forward * Distance);
    }

    void OnDestroy()
    {
        if (Gestures.S != null)
            Gestures.S.Zoom -= GestureZoom;
        if (acrossPointsFlyOperation != null && !acrossPointsFlyOperation.IsDisposed)
            acrossPointsFlyOperation.Dispose();
        if (S.ZoomingAnimation != null)
            S.ZoomingAnimation.Dispose();
        S = null;
    }

    /// <summary>
    /// Ignored while the camera is locked, on the mining screen, or while windows, UI transitions
    /// or minimap animations run; otherwise any running ZoomingAnimation is cancelled first.
    /// </summary>
    private void GestureZoom(float zoom)
    {
        if (PlayerContext.S.IsCameraLocked || PlayerContext.S.CurrentScreen == GameScreen.Mining)
            return;

        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress)
            return;

        if (cameraMinimap != null && cameraMinimap.IsAnimationInProgress)
            return;

        if (ZoomingAnimation != null)
        {
            ZoomingAnimation.Dispose();
            ZoomingAnimation = null;
        }

        // Positive zoom raises Distance, so zooming out further at the maximum outside battle
        // turns the minimap on, and zooming in at the maximum while in the minimap turns it off,
        // without changing Distance.
        bool zoomFromMaxToMinimap = PlayerContext.S.CurrentScreen != GameScreen.Battle
            && Distance == maxDistance && zoom > 0 && !FreeSpaceLevel.S.IsInMinimapMode;

        bool zoomFromMinimapToMax = PlayerContext.S.CurrentScreen != GameScreen.Battle
            && Distance == maxDistance && zoom < 0 && FreeSpaceLevel.S.IsInMinimapMode;

        if (zoomFromMaxToMinimap)
        {
            FreeSpaceModeController.Instance.MiniMapButton.Checked = true;
        }
        else if (zoomFromMinimapToMax)
        {
            FreeSpaceModeController.Instance.MiniMapButton.Checked = false;
        }
        else
            Distance = Mathf.Clamp(Distance + zoom * 400, minDistance, maxDistance);
        nextAutoZoom = SpaceTime.time + autoZoomDelay;
    }

    private void _update()
    {
        // Mass-center auto zoom: one object outside keepObjectsArea zooms out this frame and
        // postpones zoom-in by autoZoomDelay, so both never run in the same frame; after the
        // delay, the camera creeps back in.
        if (TrackObjects.size > 0 && Mode == Modes.MassCenter)
        {
            bool outOfBounds = false;
            for (int i = 0; i < TrackObjects.size; i++)
            {
                MonoBehaviorShimInterface trackObject = TrackObjects.buffer[i];
                if (trackObject == null)
                    continue;

                Vector3 objPos = trackObject.transform.position;
                Vector3 screenPos = Camera.main.WorldToViewportPoint(objPos);
                if (!keepObjectsArea.Contains(screenPos))
                {
                    outOfBounds = true;
                    break;
                }
            }
            if (outOfBounds)
            {
                nextAutoZoom = SpaceTime.time + autoZoomDelay;
                Distance = Mathf.Clamp(Distance + autoZoomOutSpeed * SpaceTime.deltaTime,
                    minDistance, maxDistance);
            }
            if (SpaceTime.time > nextAutoZoom)
            {
                Distance = Mathf.Clamp(Distance - autoZoomInSpeed * SpaceTime.deltaTime,
                    minDistance, maxDistance);
            }
        }

        // Altitude that keeps the camera Distance away along its forward axis: forward.y of -0.8
        // with Distance 500 gives height 400; only the gliding branch uses it.
        float height = -Distance * transform.forward.y;

        if (horizontalDistToTarget == 0.0f)
        {
            // прямое перемещение камеры в точку интереса
            Vector3 cameraLookAt = targetLookAtPoint.FromGamePlane();
            Vector3 newPos = cameraLookAt - transform.forward * Distance;

            // A NaN position is not applied; the camera keeps its last position for this frame.
            if (!Single.IsNaN(newPos.sqrMagnitude))
            {
                transform.position = newPos;
                soundTransform.position = new Vector3(cameraLookAt.x, Mathf.Min(transform.position.y - 340.0f, maxHeightSound), cameraLookAt.z);
            }
        }
        else
        {
            Vector2 cameraSphereCenter = transform.position.ToGamePlane();

            Vector3 cameraLookAt = targetLookAtPoint.FromGamePlane();
            Vector2 newPos = (cameraLookAt - transform.forward * Distance).ToGamePlane();

            Vector2 newPos1;
            float speedLength = CurrentSpeed;
            // Moves CurrentSpeed × deltaTime per frame; once that covers the remaining gap, the
            // glide ends and the camera snaps, otherwise it sits at the settled spot plus the
            // shrinking gap, so it keeps following a moving target while closing in.
            float distToMove = speedLength * SpaceTime.deltaTime;
            if (distToMove >= horizontalDistToTarget)
            {
                horizontalDistToTarget = 0.0f;
                newPos1 = newPos;
            }
            else
            {
                horizontalDistToTarget -= distToMove;
                newPos1 = newPos + horizontalDirToTarget * horizontalDistToTarget;
            }

            if (!Single.IsNaN(newPos1.x))
            {
                transform.position = new Vector3(newPos1.x, height, newPos1.y);
                soundTransform.position = new Vector3(cameraLookAt.x, Mathf.Min(transform.position.y - 340.0f, maxHeightSound), cameraLookAt.z);
            }
        }

        if (OnUpdateFinished != null)
            OnUpdateFinished();
    }

    /// <summary>
    /// Speed grows with the square root of the remaining gap, capped by actualMaxSpeed: gap 400 and
    /// K 2 give 40, so the camera slows as it arrives.
    /// </summary>
    public float CurrentSpeed
    {
        get
        {
            return Mathf.Min(Mathf.Sqrt(horizontalDistToTarget) * actualSpeedK, actualMaxSpeed);
        }
    }

    public void Update()
    {
    }

    /// <summary>
    /// Runs after objects have moved in Update; while windows or UI transitions are active, the
    /// camera freezes and OnUpdateFinished is not raised.
    /// </summary>
    public void LateUpdate()
    {
        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress)
            return;
        _update();
    }

    /// <summary>
    /// The gap is the camera's current plane position minus the position it would settle at for the
    /// new look-at point, so a switch keeps the camera in place and lets _update glide it over.
    /// </summary>
    private void _onTargetSwitch()
    {
        Vector2 distVect = transform.position.ToGamePlane() - (targetLookAtPoint.FromGamePlane() - transform.forward * Distance).ToGamePlane();
        horizontalDistToTarget = distVect.magnitude;
        horizontalDirToTarget = distVect.normalized;
    }

    public void OnTargetSwitch()
    {
        actualSpeedK = SpeedK;
        actualMaxSpeed = MaxSpeed;

        _onTargetSwitch();
    }

    public void OnTargetSwitchCustomSpeed(float customSpeedK, float customMaxSpeed)
    {
        actualSpeedK = customSpeedK;
        actualMaxSpeed = customMaxSpeed;

        _onTargetSwitch();
    }

    /// <summary>
    /// Scale is a power of two on the default SpeedK: scale 1 doubles it, and -1 halves it.
    /// </summary>
    public void OnTargetSwitchScaledSpeed(float scale, float maxSpeed)
    {
        actualMaxSpeed = maxSpeed;
        actualSpeedK = this.SpeedK * Mathf.Pow(2, scale);

        _onTargetSwitch();
    }

    void OnPostRender()
    {
        InteractionManager.OnPostRender();
    }

    /// <summary>
    /// Switches to StayAtPoint, then each step sets the next point and starts a glide. It waits
    /// until the gap is within switchDist, or for the last point until it is zero, and repeats
    /// while points remain. The operation is assigned after Mode is set, so that assignment does
    /// not cancel it; any later Mode assignment does.
    /// </summary>
    public void FlyAcrossPoints(float scale, float maxSpeed, float switchDist, Vector2[] points)
    {
        int i = 0;
        Mode = Modes.StayAtPoint;
        acrossPointsFlyOperation = new Async().Repeat(() => new Async()
                .Do(() =>
                {
                    StayAtPointPoint = points[i++];
                    OnTargetSwitchScaledSpeed(scale, maxSpeed);
                })
                .Wait(() => i == points.Length ? horizontalDistToTarget == 0 : horizontalDistToTarget <= switchDist), () => i < points.Length)
                .Run();
    }

}
