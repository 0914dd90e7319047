/*
 * Draws HUD arrows that point from a centre point toward tracked scene objects or object frames.
 * Each arrow sits on an ellipse around the screen centre. Each tracked target gets a pooled
 * TrackedObject from trackedObjectsCache, which owns one reusable UIArrowButton and a fade-out
 * animation. StopTracking removes a target from the dictionary at once; with animation, the object
 * keeps fading in animatedObjectsList until its end callback sets StopTracking, and updateArrows
 * then returns it to the pool. LateUpdate and global UI click/press events both drive
 * updateArrows, and bUpdateArrows limits this to one pass per frame. Hit testing against the
 * cursor is done in code, and within a pass at most one arrow can claim the collision.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class provides arrows functionality.
/// It allows to show arrows in HUD to dynamically track some scene objects.
/// Use <see cref="Track"/> function to add new objects to track and <see cref="StopTracking"/> function to stop tracking.
/// </summary>
public class UIArrows : MonoBehaviour
{
    /// <summary>
    /// Number of TrackedObjects that Preload creates ahead of time in the cache.
    /// </summary>
    const int PRELOAD_SPAWN_COUNT = 20;

    /// <summary>
    /// Half-axes of the ellipse the arrows are placed on. Awake rescales them for pixel-perfect
    /// roots.
    /// </summary>
    public int ArrowsAreaWidth = 800;
    public int ArrowsAreaHeight = 600;

    public float ArrowAnimationDuration = 1.0f;
    /// <summary>
    /// How far, in screen units, a vanishing arrow drifts toward its target by the end of the fade.
    /// </summary>
    public float ArrowVectorLength = 300.0f;

    public UIAtlas ArrowsAtlas;
    GameObject arrowButtonPrefab;

	/// <summary>
	/// The game object whose transform is the parent of the transforms of the arrow buttons.
	/// </summary>
	public GameObject Anchor { get; set; }
	
	public Vector3 Center { get; set; }

    public bool ShowArrows { get; set; }
    public bool Hidden { get; set; }

    public UICheckedImageButton selectedArrowButton;

    public static UIArrows Instance { get; set; }

    void Awake()
    {
        Instance = this;
        // In pixel-perfect mode the screen centre becomes half the active size, and the area is
        // scaled against a 2048x1536 reference using integer division. For example, active
        // 1024x768 turns 800x600 into 400x300.
        if (UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
        {
            int width = UIRoot.Root.activeWidth;
            int height = UIRoot.Root.activeHeight;
            ScreenWidth = width / 2;
            ScreenHeight = height / 2;
            ArrowsAreaWidth = (ArrowsAreaWidth * width) / 2048;
            ArrowsAreaHeight = (ArrowsAreaHeight * height) / 1536;
        }

        arrowButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/FreeSpace/ArrowButton", typeof(GameObject));
        // When the prefab is missing, every later Initialize returns false, so Track never
        // succeeds.
        if (arrowButtonPrefab == null)
        {
            Log.Print("Failed to load arrow button prefab!");
        }

        PlayerContext.S.CurrentScreenChanged += onCurrentScreenChange;
        // Listening for events from the whole UI
        UICamera.AddGlobalEventsListener(OnGlobalEvent);

        // Both listeners are removed in OnDestroy. Instance is not cleared there.
        ShowArrows = true;
    }

    void OnDestroy()
    {
        PlayerContext.S.CurrentScreenChanged -= onCurrentScreenChange;
        UICamera.RemoveGlobalEventsListener(OnGlobalEvent);
    }
	
	public void ClearCache()
	{
        trackedObjectsCache.Clear(destroyTrackedObject);
	}
	
	public void Preload()
	{
		trackedObjectsCache.Preload(PRELOAD_SPAWN_COUNT);
	}
	
	public bool IsTracking(GameObject go)
	{
		return trackedObjects.ContainsKey(go);
	}
	
	/// <summary>
	/// Returns false if the object is already tracked or if initialization fails. On success,
	/// bImmediateUpdate positions the arrow now instead of waiting for the next update pass.
	/// </summary>
	public bool Track(GameObject go, ArrowType type, string iconName, bool bQuestObject, bool bFarthestObject, bool bElite, bool bImmediateUpdate = false)
    {
		if (trackedObjects.ContainsKey(go))
        {
			Log.Print("GameObject is already being tracked!");
            return false;
		}

        TrackedObject trackedObject = trackedObjectsCache.GetCachedObject();
        if (!trackedObject.Initialize(go, type, iconName, bQuestObject, bFarthestObject, bElite, false))
        {
            return false;
        }

        trackedObjects.Add(go, trackedObject);

        if (bImmediateUpdate)
        {
            trackedObject.Update(false);
        }

        return true;
    }

    public bool TrackFrame(ObjectFrame frame, ArrowType type)
    {
        return true;
    }

    /// <summary>
    /// A null argument unchecks the currently selected arrow. Otherwise the arrow is reinitialized
    /// with its current settings and checked, unless it is a farthest-object arrow, which
    /// Initialize always forces unchecked.
    /// </summary>
    public void Select(GameObject go)
    {
        if (go == null && selectedArrowButton != null)
        {
            selectedArrowButton.Checked = false;
        }

        if (go != null && trackedObjects.ContainsKey(go))
        {
            TrackedObject trackedObject = trackedObjects[go];

            trackedObject.Initialize(go, trackedObject.arrowButton.Type, trackedObject.arrowButton.IconName,
                                     trackedObject.arrowButton.QuestObject, trackedObject.arrowButton.FarthestObject, trackedObject.arrowButton.IsElite, true);
        }
    }

    public void ChangeArrowType(GameObject go, ArrowType type, string iconName, bool bQuestObject, bool bFarthestObject, bool bElite)
    {
        if (go != null && trackedObjects.ContainsKey(go))
        {
            TrackedObject trackedObject = trackedObjects[go];
            // Keeps the arrow's current checked state while changing its type and flags.
            trackedObject.Initialize(go, type, iconName, bQuestObject, bFarthestObject, bElite, trackedObject.arrowButton.Checked);
        }
    }

    public void SetArrowButtonCallbacks(GameObject go, UIComplexImageButton.ClickDelegate onClick, UIComplexImageButton.ClickDelegate onDoubleClick)
    {
        if (go != null && trackedObjects.ContainsKey(go))
        {
            TrackedObject trackedObject = trackedObjects[go];

            if (trackedObject.arrowButton != null)
            {
                trackedObject.arrowButton.onClick = onClick;
                trackedObject.arrowButton.onDoubleClick = onDoubleClick;
            }
        }
    }

    #region Cache

    private UICache<TrackedObject> trackedObjectsCache = new UICache<TrackedObject>();

    void destroyTrackedObject(TrackedObject trackedObject)
    {
        trackedObject.UnloadResources();
        trackedObject = null;
    }

    /// <summary>
    /// Returns every tracked arrow to the pool without a fade. Arrows already fading in
    /// animatedObjectsList are left to finish.
    /// </summary>
    public void StopAllObjectsTracking()
    {
        foreach (var trackedObject in trackedObjects)
        {
            trackedObject.Value.Cache();
        }

        trackedObjects.Clear();
    }

    public void StopTracking(GameObject go, bool bAnimate)
    {
        if (trackedObjects.ContainsKey(go))
        {
            TrackedObject trackedObject = trackedObjects[go];

            // With animation, the object moves into animatedObjectsList and is pooled only after
            // the fade ends. It is removed from the dictionary at once, so the same GameObject can
            // be tracked again right away with a fresh arrow.
            if (bAnimate)
            {
                trackedObject.StartVanishAnimation();
            }
            else
            {
                trackedObject.Cache();
            }

            if (trackedObject.arrowButton != null)
            {
                trackedObject.arrowButton.onClick = null;
                trackedObject.arrowButton.onDoubleClick = null;
            }

            trackedObjects.Remove(go);
        }
    }
	
	public void StopFrameTracking(ObjectFrame frame)
	{
	}

	#endregion

    #region Overlap

    public bool DoObjectsIntersect(GameObject go1, GameObject go2)
    {
        if (trackedObjects.ContainsKey(go1) && trackedObjects.ContainsKey(go2))
        {
            var trackedObject1 = trackedObjects[go1];
            var trackedObject2 = trackedObjects[go2];

            // Both objects must be tracked. Otherwise the result is false.
            return trackedObject1.arrowButton.Intersects(trackedObject2.arrowButton);
        }

        return false;
    }

    #endregion

    #region Update

	public UIPanel ArrowsPanel
	{
		get; private set;
	}

    private void LateUpdate()
    {
        // Arrows are not updated while any window is open, during a UI transition, under the
        // galaxy window, or outside the FreeSpace screen.
        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress ||
            WindowManager.IsOnTop<GalaxyWindow>() || PlayerContext.S.CurrentScreen != GameScreen.FreeSpace)
        {
            return;
        }

        updateArrows();

        // Re-arms the flag after the pass. If a UI event already ran updateArrows this frame, the
        // call above was skipped because it cleared the flag.
        bUpdateArrows = true;
    }

    private void updateArrows()
    {
        if (!bUpdateArrows || WindowManager.IsOnTop<GalaxyWindow>() || PlayerContext.S.CurrentScreen != GameScreen.FreeSpace)
        {
            return;
        }

        // The cursor is taken relative to the free-space anchor, so that it lives in the same
        // space as the arrow buttons' local positions used by UpdateCollision.
        cursorPos = UITools.GetCursorPos();
        var initiateLocalPos = FreeSpaceModeController.Instance.Anchor.transform.localPosition;
        cursorPos.x -= initiateLocalPos.x;
        cursorPos.y -= initiateLocalPos.y;

        playerPos = Camera.main.WorldToScreenPoint(Instance.Center);

        //find collision, only low priority objects can take it
        bool bCollisionFound = false;

        foreach(var pair in trackedObjects)
        {
            var trackedObject = pair.Value;
            // Arrows after the first colliding one get true, which forces their collision off, so
            // dictionary order decides which arrow wins.
            trackedObject.Update(bCollisionFound);
            if (!bCollisionFound && trackedObject.IsCollision())
            {
                bCollisionFound = true;
            }
        }

        int count = animatedObjectsList.size;
        for (int i = 0; i < count; ++i)
        {
            TrackedObject trackedObject = animatedObjectsList.buffer[i];
            // Fading arrows are passed true so they never take the cursor collision.
            trackedObject.Update(true);
            if (trackedObject.StopTracking)
            {
                // Finished arrows are gathered first and removed afterwards, so
                // animatedObjectsList is not modified while it is being walked.
                tempList.Add(trackedObject);
            }
        }
        count = tempList.size;
        for (int i = 0; i < count; ++i)
        {
            TrackedObject trackedObject = tempList.buffer[i];
            animatedObjectsList.Remove(trackedObject);
            trackedObject.Cache();
        }
        tempList.Clear();

        bUpdateArrows = false;
    }
	
	void onCurrentScreenChange(GameScreen screen)
	{
        if (screen != GameScreen.FreeSpace)
        {
            // Leaving FreeSpace pools all fading arrows at once. LateUpdate stops updating off
            // that screen, so their fades would never reach the end check.
            for (int i = 0; i < animatedObjectsList.size; ++i)
            {
                TrackedObject trackedObject = animatedObjectsList.buffer[i];
                trackedObject.Cache();
            }

            animatedObjectsList.Clear();
        }
	}

    readonly Dictionary<GameObject, TrackedObject> trackedObjects = new Dictionary<GameObject, TrackedObject>();

    BetterList<TrackedObject> animatedObjectsList = new BetterList<TrackedObject>();
    BetterList<TrackedObject> tempList = new BetterList<TrackedObject>();

    Vector2 cursorPos = Vector2.zero;
	Vector3 playerPos = Vector3.zero;
	float ScreenWidth = 1024;
	float ScreenHeight = 768;
    bool bUpdateArrows = true;

    #endregion

    #region UI Implementation

    void OnGlobalEvent(UICamera.EventType eventType, object data, object param)
    {
        // Only click, double-click and press events that carry no data are handled here.
        if (data != null || (eventType != UICamera.EventType.ON_CLICK && eventType != UICamera.EventType.ON_DOUBLE_CLICK &&
             eventType != UICamera.EventType.ON_PRESS))
        {
            return;
        }

        // Refreshes positions and collisions first, so the hit test uses the current cursor. The
        // flag it clears keeps LateUpdate from repeating the pass this frame.
        updateArrows();

        //find collision, the first colliding arrow takes it
		foreach(var pair in trackedObjects)
		{
            var trackedObject = pair.Value;
            if (trackedObject.IsCollision())
			{
                trackedObject.arrowButton.ProcessEvent(eventType, param);
				break;
			}
		}

        // A press event whose param is false is a release. Any button still marked as pressed is
        // then reset.
        if (CustomInputController.PressedButton != null && eventType == UICamera.EventType.ON_PRESS && !(bool)param) //Check if button is in a pressed state, and the event is a stop press event
        {
            CustomInputController.PressedButton.CancelPressedState();
        }
    }

    #endregion

    #region TrackedObject

    /// <summary>
    /// Pooled state for one tracked target: its GameObject, its arrow button, an optional
    /// ObjectFrame, fade animation state and the last collision result.
    /// </summary>
    internal class TrackedObject
    {
        public GameObject go;
        public UIArrowButton arrowButton;

        ObjectFrame frame;

        bool bAnimation = false;
        CustomAnimation alphaAnim;

        bool bCollision = false;
        float angle;
    	
        public bool StopTracking { get; private set; }
        bool IsAnimating
        {
            get { return bAnimation; }
        }

        #region Pool

        /// <summary>
        /// Clears per-target state and returns this object to the shared pool for reuse by Track.
        /// </summary>
        public void Cache()
        {
            Reset();
            Instance.trackedObjectsCache.AddObject(this);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Frame-tracked arrows are drawn inverted and cannot be clicked.
        /// </summary>
        public bool Initialize(ObjectFrame frame, ArrowType type)
        {
            if (Initialize(frame.gameObject, type, null, false, false, false, false))
			{
				this.frame = frame;
				
                arrowButton.Inverse = true;
                arrowButton.Clickable = false;

                return true;
			}

            return false;
        }

        public bool Initialize(GameObject go, ArrowType type, string iconName, bool bQuestObject, bool bFarthestObject, bool bElite, bool bSelected)
        {
            if (Instance.arrowButtonPrefab == null)
            {
                return false;
            }

            this.go = go;
			
			// The "Arrows" container under Anchor is created with its own UIPanel the first time
			// it is needed, and later arrows reuse it. Anchor must be set before any arrow is
			// initialized.
			Transform arrowsParent = Instance.Anchor.transform.FindChild("Arrows");
			if (arrowsParent == null)
			{
                GameObject goParent = new GameObject("Arrows");
				arrowsParent = goParent.transform;
				arrowsParent.parent = Instance.Anchor.transform;
            	arrowsParent.localPosition = Vector3.zero;
            	arrowsParent.localRotation = Quaternion.identity;
            	arrowsParent.localScale = Vector3.one;
				
				arrowsParent.gameObject.layer = arrowsParent.parent.gameObject.layer;
				Instance.ArrowsPanel = arrowsParent.gameObject.AddComponent<UIPanel>();
			}
			
            // The button is created only once per pooled object and reused on every later
            // Initialize.
            if (arrowButton == null)
            {
                arrowButton = UITools.AddUIObject<UIArrowButton>(arrowsParent.gameObject, Instance.arrowButtonPrefab);
            }

            if (bFarthestObject)
            {
                bSelected = false;
            }

            arrowButton.onCheck = onArrowButtonCheck;
            // When the arrow's kind changes, any pressed or checked state from the old kind is
            // cancelled before the new values are applied.
            if (arrowButton.Type != type ||
                arrowButton.FarthestObject != bFarthestObject ||
                arrowButton.QuestObject != bQuestObject)
            {
                if (arrowButton.Checked || CustomInputController.PressedButton == arrowButton)
                {
                    if (CustomInputController.PressedButton == arrowButton)
                    {
                        CustomInputController.PressedButton.CancelPressedState();
                    }

                    if (arrowButton.Checked)
                    {
                        arrowButton.Checked = false;
                    }
                }
            }

            arrowButton.Type = type;
            arrowButton.FarthestObject = bFarthestObject;
            arrowButton.QuestObject = bQuestObject;
            arrowButton.IsElite = bElite;
            arrowButton.IconName = iconName;
            arrowButton.Checked = bSelected;

            arrowButton.Inverse = false;
            arrowButton.Clickable = true;
            arrowButton.Visible = true;

            if (alphaAnim == null)
            {
                // Fades from 1 to 0 over ArrowAnimationDuration. It is created once per pooled
                // object and calls onAnimationEnd when done.
                alphaAnim = new CustomAnimation(go, Instance.ArrowAnimationDuration, 1.0f, 0.0f, onAnimationEnd);
            }

            return true;
        }

        public void UnloadResources()
        {
            if (arrowButton != null)
            {
                arrowButton.Checked = false;
                UnityEngine.Object.Destroy(arrowButton.gameObject);
                arrowButton = null;
            }
        }

        #endregion

        #region Transforms

        /// <summary>
        /// A second call during a fade does nothing, so the object is added to animatedObjectsList
        /// only once.
        /// </summary>
        public void StartVanishAnimation()
        {
            if (IsAnimating)
            {
                return;
            }
            alphaAnim.StartAnimation();
            bAnimation = true;
            Instance.animatedObjectsList.Add(this);
        }

        void StopAnimation()
        {
            alphaAnim.StopAnimation();
            bAnimation = false;
            StopTracking = false;

            arrowButton.Visible = true;
            arrowButton.Alpha = 1.0f;
        }

        #endregion

        #region Update

        /// <summary>
        /// Hidden freezes the arrows in place. Frame-tracked arrows take a separate positioning
        /// path.
        /// </summary>
        public void Update(bool bCollisionFound)
        {
            if (arrowButton == null || Instance.Hidden)
            {
                return;
            }

            if (frame != null)
            {
                updateTrackingArrow();
                return;
            }

            // Example: a target straight to the right of the centre gives 180. Then tx = 0 and ty
            // = -H, so arrowAngle = 90 and angle = 0. The arrow lands at (ScreenWidth + W,
            // -ScreenHeight), on the right edge of the ellipse, pointing right.
            angle = getAngleBetweenObjects(Instance.playerPos, go);

            float tx = Instance.ArrowsAreaWidth * Mathf.Sin(angle * Mathf.Deg2Rad);
            float ty = Instance.ArrowsAreaHeight * Mathf.Cos(angle * Mathf.Deg2Rad);

            float arrowAngle = getAngle(tx, ty);
            angle = 90 - arrowAngle;

            float s1 = Mathf.Sin(arrowAngle * Mathf.Deg2Rad);
            float c1 = Mathf.Cos(arrowAngle * Mathf.Deg2Rad);

            float arrowsOffsetX = Mathf.Round(Instance.ScreenWidth + (Instance.ArrowsAreaWidth * s1));
            float arrowsOffsetY = Mathf.Round(-Instance.ScreenHeight + (Instance.ArrowsAreaHeight * c1));

            //update animation
            if (IsAnimating)
            {
                float value = alphaAnim.GetValue();
                // scale grows from 0 to 1 as the alpha falls. For example, a value of 0.25 from a
                // start of 1 pushes the arrow 0.75 * ArrowVectorLength toward the target.
                float scale = alphaAnim.StartValue - value;

                Vector3 screenPoint = Camera.main.WorldToScreenPoint(go.transform.localPosition);
                Vector3 dir = screenPoint - Instance.playerPos;
                dir.Normalize();
                dir *= Instance.ArrowVectorLength;
                arrowsOffsetX = Mathf.Round(arrowsOffsetX + dir.x * scale);
                arrowsOffsetY = Mathf.Round(arrowsOffsetY + dir.y * scale);

                arrowButton.Alpha = value;
            }

            UITools.Reposition(arrowButton.cachedTransform, arrowsOffsetX, arrowsOffsetY, 10.0f);

            arrowButton.Angle = angle;

            if (!Instance.Hidden)
            {
                if (IsAnimating)
                {
                    // With ShowArrows off, the arrows still move and still get hit-tested, but
                    // they are drawn fully transparent.
                    arrowButton.Alpha = Instance.ShowArrows ? alphaAnim.GetValue() : 0.0f;
                }
                else
                {
                    arrowButton.Alpha = Instance.ShowArrows ? 1.0f : 0.0f;
                }
            }

            if (bCollisionFound)
            {
                bCollision = false;
            }
            else
            {
                UpdateCollision();
            }
        }

        public bool IsCollision()
        {
            return bCollision;
        }

        private void UpdateCollision()
        {
            // Only arrows with custom collisions that are not fading and not farthest-object
            // arrows can take the cursor.
            if (!arrowButton.UseCustomCollisions || IsAnimating || arrowButton.FarthestObject)
            {
                bCollision = false;
                return;
            }

            float r_x = arrowButton.cachedTransform.localPosition.x;
            float r_y = arrowButton.cachedTransform.localPosition.y;

            // A checked arrow also accepts the cursor within a wider radius around its own
            // position. Squared distances are compared, so the radius values are squared as well.
            if (arrowButton.Checked)
            {
                Vector2 p = Vector2.zero;
				p.x = r_x;
				p.y = r_y;

                float Dist = (p - Instance.cursorPos).sqrMagnitude;
                bCollision = Dist <= arrowButton.SquareAdditionalCollisionRadius;

                if (bCollision)
                {
                    return;
                }
            }

            float t_x = arrowButton.SphereCollision.center.x;
			float t_y = arrowButton.SphereCollision.center.y;

            angle = arrowButton.cachedTransform.eulerAngles.z;

            float cosA = Mathf.Cos(angle * Mathf.Deg2Rad);
            float sinA = Mathf.Sin(angle * Mathf.Deg2Rad);

            Vector2 b = Vector2.zero; //center of main sphere collision
			// Rotates the sphere's local centre by the button's z rotation and adds the button
			// position. For example, offset (10, 0) at 90 degrees gives the position plus (0, 10).
			b.x = r_x + t_x * cosA - t_y * sinA;
			b.y = r_y + t_x * sinA + t_y * cosA;

            float distance = (b - Instance.cursorPos).sqrMagnitude;
            bCollision = distance <= arrowButton.SquareCollisionRadius;

            arrowButton.PrimaryCustomCollisionPos = b;

            // When the cursor moves off a pressed arrow, its pressed state is cancelled.
            if (!bCollision && arrowButton.IsPressed) {
                arrowButton.CancelPressedState();
            }
        }
		
		void updateTrackingArrow()
		{			
            UIFrameIndicator indicator = frame.GetIndicator();
			
			// The arrow is hidden while the frame has no indicator.
			arrowButton.Visible = indicator != null;
			if (indicator == null)
			{
				return;
			}

            Vector3 rightTopPt = indicator.GetCachedTopRightPoint();
            Vector3 leftBottomPt = indicator.GetCachedBottomLeftPoint();

            Vector3 relativeCenter = leftBottomPt + (rightTopPt - leftBottomPt) * 0.5f;

            // Vector3.Angle only gives 0 to 180, so centres with y >= 0 are mirrored into 180 to
            // 360. For example, centre (0, 10) gives 270 and centre (0, -10) gives 90.
            float _angle = Vector3.Angle(Vector3.right, relativeCenter);
            if (relativeCenter.y >= 0)
            {
                _angle = 360 - _angle;
            }

			Vector2 zeroPoint = ActionScreenCamera.S.camera.WorldToScreenPoint(Useful.FromGamePlane(ActionScreenCamera.S.LookAtPoint));
            // The camera's look-at point is scaled by 2 on Windows and by the quality multiplier
            // elsewhere, then shifted down by 1536 into the arrows' coordinate space.
            zeroPoint *= UIQuality.IsWindows() ? 2.0f : UIQuality.GetMultiplier();
            zeroPoint.y = zeroPoint.y - 1536;

			float x = Mathf.Round(zeroPoint.x + relativeCenter.x);
			float y = Mathf.Round(zeroPoint.y + relativeCenter.y);
			
			UITools.Reposition(arrowButton.cachedTransform, x, y, 10.0f);
			
            arrowButton.Angle = _angle;
		}

        void onAnimationEnd()
        {
            StopTracking = true;
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Keeps UIArrows.selectedArrowButton pointing at the last checked arrow. Unchecking a
        /// different arrow leaves it unchanged.
        /// </summary>
        void onArrowButtonCheck(UICheckedImageButton button, bool bUserInput)
        {
            if (button.Checked)
            {
                Instance.selectedArrowButton = button;
            }
            else if(button == Instance.selectedArrowButton)
            {
                Instance.selectedArrowButton = null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stops any fade and restores alpha, cancels a press or check, and hides the button, so
        /// the next Initialize starts from a clean state.
        /// </summary>
        void Reset()
        {
            StopAnimation();
            bCollision = false;

            frame = null;

            if (arrowButton != null)
            {
                if (CustomInputController.PressedButton == arrowButton)
                {
                    CustomInputController.PressedButton.CancelPressedState();
                }

                arrowButton.Checked = false;
                arrowButton.Visible = false;
            }
        }

        private float getAngleBetweenObjects(Vector3 player, GameObject enemy)
        {
            Vector3 enemyPos = enemy.transform.position;
            var cam = Camera.main;
			float dot = Vector3.Dot(
				cam.transform.forward, 
				enemy.transform.position - cam.transform.position
			);
			// For a target behind the camera, the position is moved forward by twice its depth
			// behind the camera. For example, dot = -5 moves it 10 along forward, to 5 in front,
			// so WorldToScreenPoint gives a usable direction.
			if (dot < 0) //if object is behind the camera
            {
                enemyPos += 2 * (cam.transform.forward * -dot);
            }
			
			var screenPoint = cam.WorldToScreenPoint(enemyPos);
			
            float x = screenPoint.x - player.x;
            float y = screenPoint.y - player.y;

            return getAngle(x, y);
        }
        private float getAngle(float tx, float ty)
        {
            Vector2 p = new Vector2(tx, ty).normalized;
            // Returns an angle in (0, 360] measured from the negative x axis. For example, (1, 0)
            // gives 180 and (0, 1) gives 270. A zero vector gives 180.
            return Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg + 180.0f;
        }
        #endregion
    }

    #endregion
}
