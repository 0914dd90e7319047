/*
 * Places an NGUI minimap button for each tracked FreeSpaceObject and one for the player,
 * projecting game-plane positions through the minimap camera into UI coordinates. Each
 * TrackedObject pairs an object with its button. For non-player objects it registers the button
 * with FrameManager's interaction system or with FrameSystem, depending on FrameManager.Enable.
 * Stopping tracking undoes that registration and returns the entry to a shared pool. Positions and
 * cursor hit tests are refreshed at most once per frame by updateMinimapObjects. The global click
 * and press listener forwards events to the button under the cursor, and FiltersList decides which
 * button types are shown.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Controls displaying minimap objects with NGUI.
/// </summary>
public class UIMinimapObjects : MonoBehaviour
{
    /// <summary>
    /// State for one minimap entry. The player's entry is the one whose fso is null, which is the
    /// test IsPlayerObject makes.
    /// </summary>
    internal class TrackedObject
    {
        private bool IsPlayerObject
        {
            get
            {
                return fso == null;
            }
        }

        public FreeSpaceObject fso;
        public UIMinimapButton minimapButton;

        /// <summary>
        /// True when the cursor was inside this button's collision circle at the last Update;
        /// IsCollision reads it.
        /// </summary>
        private bool bCollision;

        /// <summary>
        /// Set only when FrameManager is enabled and the object is not a planet; every other use of
        /// it checks the same two conditions.
        /// </summary>
        private InteractionManager.Entry interaction;

        /// <summary>
        /// Resets the entry for reuse: it drops any pressed state and the check callback, unchecks
        /// and hides the button, and ends frame tracking. The button GameObject is kept, so a later
        /// Initialize reuses it.
        /// </summary>
        public void Cache()
        {
            bCollision = false;

            if (CustomInputController.PressedButton == minimapButton)
            {
                CustomInputController.PressedButton.CancelPressedState();
            }

            minimapButton.onCheck = null;
            minimapButton.Checked = false;
            minimapButton.Visible = false;

            // The player entry never goes into the pool; StopAllObjectsTracking destroys its
            // button instead.
            if (!IsPlayerObject)
            {
                if (FrameManager.Enable)
                {
                    if (fso.Type != ObjectTypes.Planet)
                    {
                        FrameManager.Instance.StopTrack(interaction);
                        InteractionManager.Unregister(minimapButton.gameObject);
                        interaction = null;
                    }
                }
                else
                {
                    FrameSystem.Instance.StopTracking(minimapButton.gameObject);
                }

                UIMinimapObjects.Instance.cache.AddObject(this);
            }
        }

        /// <summary>
        /// Binds the entry to fso, where null means the player, and creates the button under root
        /// on first use. Returns false before changing anything when the button prefab failed to
        /// load in Awake.
        /// </summary>
        public bool Initialize(FreeSpaceObject fso)
        {
            if (UIMinimapObjects.Instance.minimapButtonPrefab == null)
            {
                return false;
            }

            this.fso = fso;

            if (minimapButton == null)
            {
                minimapButton = UITools.AddUIObject<UIMinimapButton>(UIMinimapObjects.Instance.root.gameObject, UIMinimapObjects.Instance.minimapButtonPrefab);
            }

            // The first player button gets its own UIPanel and a local Z of -1, so it is drawn in
            // a panel separate from the other objects; UpdatePanels later toggles that panel.
            if (IsPlayerObject && UIMinimapObjects.Instance.playerObjectPanel == null)
            {
                UIMinimapObjects.Instance.playerObjectPanel = minimapButton.gameObject.AddComponent<UIPanel>();
                UIMinimapObjects.Instance.playerObjectPanel.name = "MinimapPlayer";
                UITools.RepositionZ(minimapButton.cachedTransform, -1);
            }

            if (IsPlayerObject)
            {
                UIMinimapObjects.Instance.updatePlayerObjectText();
            }

            minimapButton.onCheck = onMinimapButtonCheck;
            minimapButton.onClick = onMinimapButtonClick;
            minimapButton.Type = IsPlayerObject ? UIMinimapButton.Types.PLAYER : fso.MinimapButtonType;

            minimapButton.Clickable = (!IsPlayerObject);
            minimapButton.Visible = true;
            minimapButton.ForceCallbacks = true;

            if (!IsPlayerObject)
            {
                // Default frame for types not listed here. Allies map to the friendly frame and
                // all three enemy types to the hostile frame. Only the FrameSystem branch uses
                // this value; the FrameManager branch uses fso.FrameTypeNewMinimap.
                var frameType = FramePrefabController.FrameType.MiniMap_Object;

                switch (minimapButton.Type)
                {
                    case UIMinimapButton.Types.ALLY:
                        frameType = FramePrefabController.FrameType.MiniMap_Friendly;
                        break;
                    case UIMinimapButton.Types.ENEMY_BOSS:
                        frameType = FramePrefabController.FrameType.MiniMap_Hostile;
                        break;
                    case UIMinimapButton.Types.SINGLE_ENEMY:
                        frameType = FramePrefabController.FrameType.MiniMap_Hostile;
                        break;
                    case UIMinimapButton.Types.GROUP_ENEMY:
                        frameType = FramePrefabController.FrameType.MiniMap_Hostile;
                        break;
                }

                if (FrameManager.Enable)
                {
                    if (fso.Type != ObjectTypes.Planet)
                    {
                        interaction = InteractionManager.Register(minimapButton.gameObject, WindowManager.MainUICamera.camera,
                            new InteractionSize(new Vector2(150f, 150f),
                                                new Vector2(200f, 200f),
                                                500f,
                                                1000f).AreaProvider,
                            OnClick);

                        // The interaction starts inactive and is switched on only while the button
                        // is checked and visible (see onMinimapButtonCheck and UpdateVisibility).
                        interaction.IsActive = false;
                        FrameManager.Instance.Track(interaction, fso.FrameTypeNewMinimap,
                            null, FrameManager.VisFlags.Minimap);
                    }
                }
                else
                {
                    FrameSystem.Instance.Track(minimapButton.gameObject, frameType, null);
                    // The legacy frame is tracked at once but stays hidden until the button is
                    // checked.
                    FrameSystem.Instance.Hide(minimapButton.gameObject);
                }
            }
            else
            {
                minimapButton.AdditionalType = UIMinimapButton.AdditionalTypes.NONE;
            }

            return true;
        }

        private bool OnClick()
        {
            return true;
        }

        /// <summary>
        /// Destroys the button for good, unlike Cache, which keeps it. A second call does nothing
        /// because minimapButton is nulled.
        /// </summary>
        public void UnloadResources()
        {
            if (minimapButton != null)
            {
                minimapButton.Checked = false;
                UnityEngine.Object.Destroy(minimapButton.gameObject);
                minimapButton = null;
            }
        }

        public void UpdateVisibility()
        {
            // Player, station and market buttons are always shown; every other type is shown only
            // while FiltersList contains it.
            bool bVisible = IsPlayerObject
                || (minimapButton.Type == UIMinimapButton.Types.STATION) || (minimapButton.Type == UIMinimapButton.Types.MARKET) // Always show stations and markets.
                || UIMinimapObjects.Instance.FiltersList.Contains(minimapButton.Type); // Respect the filters object types.

            if (minimapButton.Visible != bVisible)
            {
                minimapButton.Visible = bVisible;
                // Frames change only on an actual visibility transition, and only for a checked
                // button, so unchecked buttons keep their frames hidden.
                if (minimapButton.Checked)
                {
                    if (!bVisible)
                    {
                        if (FrameManager.Enable)
                        {
                            if (fso.Type != ObjectTypes.Planet)
                            {
                                interaction.IsActive = false;
                            }
                        }
                        else
                        {
                            FrameSystem.Instance.Hide(minimapButton.gameObject);
                        }
                    }
                    else
                    {
                        if (FrameManager.Enable)
                        {
                            if (fso.Type != ObjectTypes.Planet)
                            {
                                interaction.IsActive = true;
                            }
                        }
                        else
                        {
                            FrameSystem.Instance.Show(minimapButton.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the button to its object's minimap position and refreshes its label and marker. It
        /// then either clears the collision flag, when an earlier entry in this pass already hit
        /// the cursor, or tests the cursor against this button. As a result, at most one tracked
        /// entry reports a collision per pass.
        /// </summary>
        public void Update(bool bCollisionFound)
        {
            if (minimapButton == null)
            {
                return;
            }
            
            Vector3 min = IsPlayerObject ? Useful.FromGamePlane(PlayerContext.S.FreeSpacePlayer.Position)
                                         : Useful.FromGamePlane(fso.GamePosition);

            Vector2 uiPos = UITools.ConvertWorldPointToUIPosition(ActionScreenCamera.S.MinimapCamera.camera, min);

            // Under flexible scaling the position is offset by half the difference between the
            // active size and 2048 by 1536. For example, an active size of 2248 by 1636 adds 100
            // to x and subtracts 50 from y.
            if (UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
            {
                uiPos.x += (UIRoot.Root.activeWidth - 2048) / 2;
                uiPos.y -= (UIRoot.Root.activeHeight - 1536) / 2;
            }

            float fOldPosX = minimapButton.cachedTransform.localPosition.x;
            float fNewPosX = uiPos.x;

            UITools.RepositionXY(minimapButton.cachedTransform, fNewPosX, uiPos.y, false);

            // Fleet icons face their horizontal direction of travel. Moving right, or being placed
            // for the first time from x 0, leaves Flip false, and moving left sets it. An
            // unchanged x keeps the last facing.
            if (fNewPosX != fOldPosX && minimapButton.IsFleet)
            {
                bool bRight = fOldPosX == 0 || fNewPosX > fOldPosX;
                minimapButton.Flip = !bRight;
            }

            if (!IsPlayerObject)
            {
                // Fleet labels append the level, so a level 12 fleet named Raiders shows "Raiders
                // [12]". A null name gives an empty label.
                var str = (fso != null && minimapButton.IsFleet) ? " [" + fso.Level.ToString() + "]" : String.Empty;
                minimapButton.SetText(fso.ObjectName != null ? fso.ObjectName + str : String.Empty);

                UIMinimapButton.AdditionalTypes type = UIMinimapButton.AdditionalTypes.NONE;

                // A quest marker takes precedence over the elite marker. The cast below requires
                // single and group enemy objects to be NewFreeSpaceFleet instances.
                if (fso.HasActiveOwnedEvent)
                {
                    type = UIMinimapButton.AdditionalTypes.QUEST_OBJECT;
                }
                else
                {
                    if (minimapButton.Type == UIMinimapButton.Types.SINGLE_ENEMY || minimapButton.Type == UIMinimapButton.Types.GROUP_ENEMY)
                    {
                        if (((NewFreeSpaceFleet)fso).I.IsElite)
                            type = UIMinimapButton.AdditionalTypes.ELITE_ENEMY;
                    }
                }

                minimapButton.AdditionalType = type;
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

        /// <summary>
        /// Stations are always tested against the cursor. Any other type skips the test when it is
        /// the player, is not selectable or is filtered out. The test compares the squared distance
        /// from cursorPos to the button position plus its sphere collider centre with
        /// SquareCollisionRadius. For example, an offset of (3, 4) gives 25, which is a hit when
        /// that radius value is at least 25.
        /// </summary>
        private void UpdateCollision()
        {
            if (minimapButton.Type != UIMinimapButton.Types.STATION) // Never show collision for stations
            {
                if (IsPlayerObject || !fso.IsSelectable || !UIMinimapObjects.Instance.FiltersList.Contains(minimapButton.Type))
                {
                    bCollision = false;
                    return;	
                }
            }

            Vector2 collisionCenter = Vector2.zero;
            collisionCenter.x = minimapButton.cachedTransform.localPosition.x + minimapButton.SphereCollision.center.x;
            collisionCenter.y = minimapButton.cachedTransform.localPosition.y+ minimapButton.SphereCollision.center.y;

            float sqrDistance = (collisionCenter - UIMinimapObjects.Instance.cursorPos).sqrMagnitude;
            bCollision = sqrDistance <= minimapButton.SquareCollisionRadius;
        }

        /// <summary>
        /// Shows the object's frame while its button is checked and hides it when unchecked,
        /// through whichever frame system is enabled. Planets have no interaction under
        /// FrameManager.
        /// </summary>
        private void onMinimapButtonCheck(UICheckedImageButton button, bool bUserInput)
        {
            if (button.Checked)
            {
                if (FrameManager.Enable)
                {
                    if (fso.Type != ObjectTypes.Planet)
                    {
                        interaction.IsActive = true;
                    }
                }
                else
                {
                    FrameSystem.Instance.Show(minimapButton.gameObject);
                }
            }
            else
            {
                if (FrameManager.Enable)
                {
                    if (fso.Type != ObjectTypes.Planet)
                    {
                        interaction.IsActive = false;
                    }
                }
                else
                {
                    FrameSystem.Instance.Hide(minimapButton.gameObject);
                }
            }
        }

        /// <summary>
        /// Forwards the tap to the player, passing whether the object is a FreeSpaceStaticObject of
        /// Station type.
        /// </summary>
        private void onMinimapButtonClick(UIComplexImageButton button)
        {
            FreeSpaceStaticObject staticObject = fso as FreeSpaceStaticObject;
            bool bIsStation = staticObject != null && staticObject.ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station;

            PlayerContext.S.FreeSpacePlayer.OnFrameTap(fso.gameObject, bIsStation);
        }

        public void SelectObject(bool bSelect)
        {
            minimapButton.Checked = bSelect;
        }
    }

    /// <summary>
    /// Set in Awake. TrackedObject reaches the prefab, root, pool, filters and cursor position
    /// through it, so it refers to the most recently awoken component.
    /// </summary>
    public static UIMinimapObjects Instance { get; set; }

    /// <summary>
    /// Parent of every minimap button. FindRoot sets it when Anchor changes, so Anchor must be
    /// assigned before the first Track.
    /// </summary>
    private GameObject root;

    private GameObject anchor;

    private GameObject minimapButtonPrefab;

    private UIPanel objectsPanel;
    private UIPanel playerObjectPanel;

    private TrackedObject playerTrackedObject;

    /// <summary>
    /// Pool of released non-player entries. Track draws from it and TrackedObject.Cache returns
    /// entries to it, with their buttons still alive.
    /// </summary>
    private UICache<TrackedObject> cache = new UICache<TrackedObject>();

    private Dictionary<FreeSpaceObject, TrackedObject> trackedObjects = new Dictionary<FreeSpaceObject,TrackedObject>(0);

    /// <summary>
    /// Awake fills this with every button type except PLAYER, so all types start unfiltered.
    /// </summary>
    private BetterList<UIMinimapButton.Types> filtersList = new BetterList<UIMinimapButton.Types>(7);

    /// <summary>
    /// Cursor position relative to FreeSpaceModeController's anchor, in the same space as the
    /// button positions.
    /// </summary>
    private Vector2 cursorPos = Vector2.zero;
    /// <summary>
    /// Makes updateMinimapObjects run once per frame. That method clears the flag and LateUpdate
    /// sets it again at its end. So the first IsIntersection call or click event of the next frame
    /// refreshes positions and hit tests, and later callers reuse the results.
    /// </summary>
    private bool bUpdateMinimapObjects = true;

    public GameObject Anchor
    {
        get
        {
            return anchor;
        }
        set
        {
            // Setting the same anchor again does not re-run FindRoot.
            if (anchor != value)
            {
                anchor = value;
                FindRoot();
            }
        }
    }

    public BetterList<UIMinimapButton.Types> FiltersList
    {
        get
        {
            return filtersList;
        }
    }

    public void UpdateFilter()
    {
        foreach (KeyValuePair<FreeSpaceObject, TrackedObject> kvp in trackedObjects)
        {
            kvp.Value.UpdateVisibility();
        }
    }

    /// <summary>
    /// True when go is the button currently under the cursor. It first refreshes positions and hit
    /// tests if this frame has not done so yet.
    /// </summary>
    public bool IsIntersection(GameObject go)
    {
        if (trackedObjects.Count > 0)
        {
            updateMinimapObjects();
            foreach (KeyValuePair<FreeSpaceObject, TrackedObject> kvp in trackedObjects)
            {
                if (kvp.Value.IsCollision() && kvp.Value.minimapButton != null && kvp.Value.minimapButton.gameObject == go)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void Preload()
    {
        cache.Preload(20);
    }

    /// <summary>
    /// Returns false for an object that is already tracked or when Initialize fails. Visibility is
    /// set before the entry joins the map, and the first Update places the button right away
    /// instead of waiting for LateUpdate.
    /// </summary>
    public bool Track(FreeSpaceObject fso)
    {
        if (trackedObjects.ContainsKey(fso))
        {
            Log.Print("GameObject " + fso.ToString() + " is already being tracked!");
            return false;
        }

        TrackedObject track = cache.GetCachedObject();

        if (!track.Initialize(fso))
        {
            return false;
        }

        track.UpdateVisibility();

        trackedObjects.Add(fso, track);

        track.Update(false);

        return true;
    }

    /// <summary>
    /// Reuses the existing player entry when there is one, so a repeat call re-initializes the same
    /// button.
    /// </summary>
    public bool TrackPlayer()
    {
        if (playerTrackedObject == null)
        {
            playerTrackedObject = new TrackedObject();
        }

        if (!playerTrackedObject.Initialize(null))
        {
            return false;
        }

        playerTrackedObject.Update(false);

        return true;
    }

    /// <summary>
    /// Non-player entries return to the pool with their buttons. The player button is destroyed and
    /// its panel reference dropped, so the next TrackPlayer builds a fresh panel.
    /// </summary>
    public void StopAllObjectsTracking()
    {
        foreach (KeyValuePair<FreeSpaceObject, TrackedObject> kvp in trackedObjects)
        {
            kvp.Value.Cache();
        }

        trackedObjects.Clear();

        if (playerTrackedObject != null)
        {
            playerTrackedObject.Cache();
            playerTrackedObject.UnloadResources();
            playerTrackedObject = null;
            playerObjectPanel = null;
        }
    }

    public void StopTracking(FreeSpaceObject fso)
    {
        if (trackedObjects.ContainsKey(fso))
        {
            TrackedObject track = trackedObjects[fso];
            track.Cache();

            if (track.minimapButton != null)
            {
                // Cache clears only onCheck; the click handler is cleared here, and the next
                // Initialize reassigns both.
                track.minimapButton.onClick = null;
            }

            trackedObjects.Remove(fso);
        }
    }

    public void SelectTrackedObject(FreeSpaceObject fso, bool bSelect = true)
    {
        if (trackedObjects.ContainsKey(fso))
        {
            trackedObjects[fso].SelectObject(bSelect);
        }
    }

    public UIMinimapButton GetMinimapButton(FreeSpaceObject fso)
    {
        return trackedObjects.ContainsKey(fso) ? trackedObjects[fso].minimapButton : null;
    }

    /// <summary>
    /// Both panels must already exist, which requires Anchor to be set and TrackPlayer to have run.
    /// </summary>
    public void UpdatePanels(bool bMinimapMode)
    {
        objectsPanel.DisableUpdates = !bMinimapMode;
        playerObjectPanel.DisableUpdates = !bMinimapMode;
    }

    private void destroyTrackedObject(TrackedObject trackedObject)
    {
        trackedObject.UnloadResources();
        trackedObject = null;
    }

    private void LateUpdate()
    {
        // Nothing moves while a window is open, a UI transition is animating, nothing is tracked,
        // or the current screen is not FreeSpace.
        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress)
            return;

        if ((trackedObjects.Count == 0 && playerTrackedObject == null) || PlayerContext.S.CurrentScreen != GameScreen.FreeSpace)
            return;

        updatePlayerObjectText();
        updateMinimapObjects();
        bUpdateMinimapObjects = true;
    }

    private void Awake()
    {
        Instance = this;
        minimapButtonPrefab = Resources.Load("Prefabs/UI/Common/MinimapButton", typeof(GameObject)) as GameObject;

        if (minimapButtonPrefab == null)
        {
			Log.Print("Failed to load minimap object prefab!");
        }

        UICamera.AddGlobalEventsListener(OnGlobalEvent);

        // Treats the enum values as 0 through count minus one when casting the loop index.
        for (int type = 0; type < Enum.GetValues(typeof(UIMinimapButton.Types)).Length; type++)
        {
            if (type == (int)UIMinimapButton.Types.PLAYER)
                continue;
            
            FiltersList.Add((UIMinimapButton.Types)type);
        }
    }

    /// <summary>
    /// Unregisters the listener added in Awake and destroys the buttons of pooled entries and the
    /// player.
    /// </summary>
    private void OnDestroy()
    {
        objectsPanel = null;
        playerObjectPanel = null;

        ClearCache();

        UICamera.RemoveGlobalEventsListener(OnGlobalEvent);
    }

	/// <summary>
	/// Detaches pooled entries from the unloaded level's objects. Entries still in the map are
	/// dropped without calling Cache on them.
	/// </summary>
	public void OnFreeSpaceLevelUnload()
	{
		foreach (TrackedObject obj in cache.AsEnumerable())
		{
			obj.fso = null;
		}

		trackedObjects.Clear();
    }

    private void ClearCache()
    {
        cache.Clear(destroyTrackedObject);

        if (playerTrackedObject != null)
        {
            playerTrackedObject.UnloadResources();
            playerTrackedObject = null;
        }
    }

    private void updatePlayerObjectText()
    {
        if (playerTrackedObject != null)
        {
            playerTrackedObject.minimapButton.SetText(PlayerContext.S.PlayerName);
        }
    }

    /// <summary>
    /// Reuses an existing child named MinimapObjects under Anchor, or creates one at local Z 115 on
    /// Anchor's layer with its own UIPanel. objectsPanel is set only when the child is created
    /// here.
    /// </summary>
    private void FindRoot()
    {
        Transform parent = Anchor.transform.FindChild("MinimapObjects");

        if (parent == null)
        {
            GameObject go = new GameObject("MinimapObjects");
            parent = go.transform;
            parent.parent = Anchor.transform;
            parent.localPosition = new Vector3(0, 0, 115);
            parent.localRotation = Quaternion.identity;
            parent.localScale = Vector3.one;
            parent.gameObject.layer = parent.parent.gameObject.layer;

            objectsPanel = parent.gameObject.AddComponent<UIPanel>();
            objectsPanel.name = "MinimapObjects";
        }

        root = parent.gameObject;
    }

    /// <summary>
    /// Subtracts the free-space window anchor's local position from the cursor. For example, a
    /// cursor at (500, 300) with the anchor at (100, -50) becomes (400, 350). It then updates every
    /// entry, passing true once any earlier entry has hit.
    /// </summary>
    private void updateMinimapObjects()
    {
        if (!bUpdateMinimapObjects)
            return;

        cursorPos = UITools.GetCursorPos();

        Vector3 windowLocalPos = FreeSpaceModeController.Instance.Anchor.transform.localPosition;
        cursorPos.x -= windowLocalPos.x;
        cursorPos.y -= windowLocalPos.y;
        bool bCollision = false;

        foreach (KeyValuePair<FreeSpaceObject, TrackedObject> kvp in trackedObjects)
        {
            kvp.Value.Update(bCollision);
            if (!bCollision && kvp.Value.IsCollision())
            {
                bCollision = true;
            }
        }

        if (playerTrackedObject != null)
        {
            playerTrackedObject.Update(false);
        }

        bUpdateMinimapObjects = false;
    }

    /// <summary>
    /// Handles only click, double-click and press events whose data is null, and sends the event to
    /// the first tracked button under the cursor. For ON_PRESS, param must be a bool; a release
    /// (false) also cancels any button left pressed.
    /// </summary>
    private void OnGlobalEvent(UICamera.EventType eventType, object data, object param)
    {
        if (data != null)
        {
            return;
        }

        if (eventType != UICamera.EventType.ON_CLICK && eventType != UICamera.EventType.ON_DOUBLE_CLICK
            && eventType != UICamera.EventType.ON_PRESS)
        {
            return;
        }

        if (trackedObjects.Count == 0 && playerTrackedObject == null)
        {
            return;
        }

        updateMinimapObjects();

        foreach (KeyValuePair<FreeSpaceObject, TrackedObject> kvp in trackedObjects)
        {
            if (kvp.Value.IsCollision())
            {
                kvp.Value.minimapButton.ProcessEvent(eventType, param);
                break;	
            }
        }

        if (CustomInputController.PressedButton != null && eventType == UICamera.EventType.ON_PRESS && !(bool)param)
        {
            CustomInputController.PressedButton.CancelPressedState();
        }
    }
}
