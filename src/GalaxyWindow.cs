/*
 * Hosts the modal galaxy map window. It creates or finds the 3D galaxy view and its camera, and
 * shows details of the selected star or planet. It sets the fly button's text and phase from the
 * view's jump status, and handles clicks on the close, fly and indicator buttons. The static
 * Preload flag picks one of two lifecycles. With Preload, the window is instantiated once, then
 * hidden and shown by shifting its children off screen and toggling panels and cameras. Without
 * it, each open pushes a new window and each close destroys the galaxy view. While the window is
 * visible, an edge-of-screen indicator points to the player's current planet whenever that planet
 * is off camera.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Text = System.String;
using Array = System.Array;
using Object = UnityEngine.Object;

using Events;
using Data;
using System.Linq;
using Items;

public class GalaxyWindow : MonoBehaviour
{
    /// <summary>
    /// Reference screen size. Together with IndicatorAreaWidth and IndicatorAreaHeight, the point
    /// (ScreenWidth, -ScreenHeight) is the centre of the ellipse that updateIndicator places the
    /// indicator on.
    /// </summary>
    private const float ScreenWidth = 1024f, ScreenHeight = 768f;

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton FlyButton;
    public UIComplexImageButton IndicatorButton;

    public UILabel TitleLabel;
    public UILabel DescriptionLabel;
    public UILabel PlanetNameLabel;
    public UILabel SystemNameLabel;
    public UILabel PlanetDescriptionLabel;
    public UILabel LevelLabel;
    public UILabel LevelTextLabel;
    public UILabel WarningLabel;
    public UISprite WarningIcon;
    public UISprite LineBreak;
    public UISprite DescriptionBackground;
    public UISprite InformationOverlay;
    public UISprite IndicatorBackground;
    public UISprite OldIndicatorBackground;

    /// <summary>
    /// Horizontal and vertical radii of the indicator's ellipse. IndicatorYOffset makes the ellipse
    /// taller above the centre and shorter below it.
    /// </summary>
    public int IndicatorAreaWidth = 800;
    public int IndicatorAreaHeight = 600;
    public float IndicatorYOffset = 80;

    [HideInInspector]
    public UIPanel Panel;
    public UIPanel LabelsPanel;
    public UIPanel StarLabelsPanel;
    public UIPanel IndicatorPanel;
    public UITexture Shade;
    public UICamera OverlayCamera;
    [HideInInspector]
    public UIPanel OverlayPanel;
    [HideInInspector]
    public Camera MainGalaxyCamera;

    private GalaxyView galaxyView;
    private bool bInitialized;
    /// <summary>
    /// Starts true, so the first switchVisibility call, made from Start under Preload, hides the
    /// window.
    /// </summary>
    private bool bVisible = true;

    public static GalaxyWindow Instance { get; private set; }
    /// <summary>
    /// Chooses between one window that is kept and toggled (true) and a window that is created and
    /// destroyed on each open and close (false).
    /// </summary>
    public static bool Preload { get; set; }

    private enum States { NORMAL, WARNING }
    public enum FlyButtonTypes
    {
        None,
        Fuel,
        Crystals,
        NoPath,
        Locked,
        Return,
        InsufficientFuel,
        InsufficientHyperDriveRange,
        NoHyperDrive,
        BrokenHyperDrive,
        NoFuelTank
    }
    private enum FlyButtonModes { FUEL_PURCHASE, CRYSTALS_PURCHASE, SINGLE_LABEL }

    public static UITexture WindowShade
    {
        get
        {
            if (Instance != null)
                return Instance.Shade;
            return null;
        }
    }

    public static void AddToScene()
    {
        TradingWindow.DisableTransition = false;

        // With Preload, the first call instantiates the window under the main UI camera without
        // pushing it on the window stack, and Start hides it. Later calls refresh TasksByArea,
        // push the existing instance as modal and toggle it visible.
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject go = (GameObject)Resources.Load("Prefabs/UI/Galaxy/GalaxyWindowUI",
                    typeof(GameObject));
                Instance = UITools.AddUIObject<GalaxyWindow>(WindowManager.MainUICamera.gameObject, go);
            }
            else
            {
                TasksByArea = EventsManager.S.GetTasksTargetingAreas();
                UIGlobal.OnWindowOpened(Instance);
                // show again
                WindowManager.PushWindow<GalaxyWindow>("Prefabs/UI/Galaxy/GalaxyWindowUI", WindowManager.ShowFlags.Modal, Instance);
                // switchVisibility flips the current state, so this relies on the preloaded window
                // being hidden at this point.
                Instance.switchVisibility();
                FittingModeControler.Instance.OpenGalaxyOnClose = false;
                Instance.LabelsPanel.UpdateDrawcallsMaterials();
            }
        }
        else
        {
            // Without Preload, a window that is already open makes this a no-op.
            if (Instance != null)
                return;

            Instance = WindowManager.PushWindow<GalaxyWindow>("Prefabs/UI/Galaxy/GalaxyWindowUI", WindowManager.ShowFlags.Modal, null);
            UIGlobal.OnWindowOpened(Instance);
        }
    }

    /// <summary>
    /// Tasks keyed by area ID. Recomputed each time a preloaded window is shown again.
    /// </summary>
    public static Dictionary<int, List<TaskProgress>> TasksByArea;

    public static void RemoveFromScene()
    {
        // Does nothing unless this window is on top of the window stack.
        if (!WindowManager.IsOnTop<GalaxyWindow>())
            return;

        // A preloaded window is only hidden. Otherwise the galaxy view that Awake instantiated is
        // destroyed.
        if (Preload)
        {
            Instance.switchVisibility();
        }
        else
        {
            Destroy(Instance.galaxyView.gameObject);
            Instance.galaxyView = null;
        }

        WindowManager.PopWindow<GalaxyWindow>(!Preload);
        Resources.UnloadUnusedAssets();

        PlayerContext.S.OnResourcesUnload();

        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
    }

    /// <summary>
    /// Requires Instance to be set.
    /// </summary>
    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    public static void EnableEffects(bool bEnable)
    {
        // Applies only while the window is in the stack and the galaxy view has an arrow effect.
        if (WindowManager.IsInStack<GalaxyWindow>() && Instance != null &&
            GalaxyView.S != null && GalaxyView.S.ArrowEffect != null)
        {
            GalaxyView.S.ArrowEffect.SetActiveRecursively(bEnable);
        }
    }

    private void Awake()
    {
        CloseButton.onClick = onCloseButtonClick;
        FlyButton.onClick = onFlyButtonClick;
        IndicatorButton.onClick = onIndicatorButtonClick;
        TitleLabel.text = Localization.Instance.Get("Galaxy.Title");
        LevelTextLabel.text = Localization.Instance.Get("Galaxy.Level");

        Panel = GetComponent<UIPanel>();
        OverlayPanel = OverlayCamera.GetComponentInChildren<UIPanel>();
        // In the editor with no player context, the window registers itself as Instance and reuses
        // the scene's GalaxyView, found through GalaxyView.S or by object name. In the game, a
        // fresh GalaxyView is instantiated from its prefab.
        if (PlayerContext.S == null && Application.isEditor)
        {
            Instance = this;

            galaxyView = GalaxyView.S;
            if (galaxyView == null)
            {
                GameObject view = GameObject.Find("GalaxyView");
                galaxyView = view.GetComponent<GalaxyView>();
            }
        }
        else
        {
            GameObject go = (GameObject)Resources.Load("Prefabs/UI/Galaxy/GalaxyView", typeof(GameObject));
            GameObject view = (GameObject)Instantiate(go);
            galaxyView = view.GetComponent<GalaxyView>();
        }

        // The first camera under the view, or null. Later code checks MainGalaxyCamera for null
        // before using it.
        MainGalaxyCamera = galaxyView.GetComponentInChildren<Camera>();
    }

    private void Start()
    {
        UIAnchor uia = GetComponent<UIAnchor>();
        uia.UpdateAndDeactivate();
        UITools.ScaleShade(Shade);

        // bInitialized is still false during this call, so switchVisibility takes its one-time
        // preload branch.
        if (Preload)
            switchVisibility();

        bInitialized = true;
    }

    private void Update()
    {
        // The indicator is updated only while the window is visible.
        if (bVisible)
            updateIndicator(false);
    }

    /// <summary>
    /// Requires GalaxyView.S to be set. A selected planet takes precedence over the selected star
    /// for level and description.
    /// </summary>
    public void UpdateData()
    {
        GalaxyPlanetView planetView = GalaxyView.S.SelectedPlanet;
        GalaxyStarView starView = GalaxyView.S.SelectedStar;

        SystemNameLabel.text = starView != null ? starView.Title : string.Empty;
        PlanetNameLabel.text = planetView != null ? planetView.Title : string.Empty;

        if (GalaxyView.S.SelectedPlanet != null)
            LevelLabel.text = GalaxyView.S.SelectedPlanet.RecommendedLevel;
        else if (GalaxyView.S.SelectedStar != null)
            LevelLabel.text = GalaxyView.S.SelectedStar.RecommendedLevel;
        else
            LevelLabel.text = string.Empty;

        PlanetDescriptionLabel.text = planetView != null ? planetView.StationName : string.Empty;

        if (planetView != null)
            DescriptionLabel.text = planetView.Description;
        else
            DescriptionLabel.text = starView != null ? starView.Description : string.Empty;

        // Both backgrounds are reset to NORMAL. WARNING is never assigned in this method.
        DescriptionBackground.Phase =
        InformationOverlay.Phase = (int)States.NORMAL;

        WarningIcon.Visible = false;
        WarningLabel.text = string.Empty;
        // Every status other than CanJump shows a single label. CanJump switches to the
        // FUEL_PURCHASE phase, with a cost caption and the fuel cost in sub-labels 1 and 2.
        FlyButtonModes fbMode = FlyButtonModes.SINGLE_LABEL;
        string label = string.Empty;
        string btn_label = string.Empty;
        string btn_value = string.Empty;

        switch(GalaxyView.S.JumpStatus)
        {
            case GalaxyView.JumpStatuses.Return:
                label = Localization.Instance.Get("Galaxy.Return");
                break;

            case GalaxyView.JumpStatuses.NoFuelTank:
            case GalaxyView.JumpStatuses.FuelTankBroken:
                // Suggests opening the hold when the inventory already holds a fuel tank, and the
                // store otherwise.
                label = Localization.Instance.Get(getInventoryFuelTank() != null ? "Galaxy.OpenHold" : "Galaxy.OpenStore");
                break;

            case GalaxyView.JumpStatuses.NoHyperDrive:
            case GalaxyView.JumpStatuses.HyperDriveBroken:
                label = Localization.Instance.Get("Galaxy.NoHyperDriveButton");
                break;

            case GalaxyView.JumpStatuses.InsufficientHyperDriveLevel:
            case GalaxyView.JumpStatuses.InsufficientHyperDriveLevelSource:
            case GalaxyView.JumpStatuses.LocationIsLocked:
                label = Localization.Instance.Get("Galaxy.Forbidden");
                break;

            case GalaxyView.JumpStatuses.CanJump:
                fbMode = FlyButtonModes.FUEL_PURCHASE;
                btn_label = Localization.Instance.Get("Galaxy.FlightCost");
                btn_value = GalaxyView.S.FuelCost.ToString();
                break;
        }

        FlyButton.Phase = (int)fbMode;
        FlyButton.SetText(label);
        FlyButton.SetText(1, btn_label);
        FlyButton.SetText(2, btn_value);
    }

    private void switchVisibility()
    {
        bVisible = !bVisible;

        // try to move children away from the screen
        Transform myTransform = transform;
        // Children are pushed 210000 units along x instead of being deactivated. For example, a
        // child at x=0 goes to -210000 when hidden and returns to 0 when shown.
        for (int i = 0; i < myTransform.childCount; ++i)
        {
            Transform child = myTransform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? +210000 : -210000), true);
        }
        Transform ouTransform = OverlayCamera.transform;
        for (int i = 0; i < ouTransform.childCount; ++i)
        {
            Transform child = ouTransform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? +210000 : -210000), true);
        }

        // Before Start has finished, widgets are not force-updated.
        if (bInitialized)
        {
            // force widgets and panels update (for changed colours and transparency)
            UITools.ForceAllWidgetsUpdate(myTransform);
            UITools.ForceAllWidgetsUpdate(ouTransform);
        }

        // disable updates of invisible part of the GUI
        if (bVisible)
            Panel.DisableUpdates = !bVisible;
        // When the window is being shown, the main panel was re-enabled before this point. When it
        // is being hidden, the main panel is disabled only at the end. Either way, it keeps
        // updating through the whole switch.
        OverlayPanel.DisableUpdates = !bVisible;
        LabelsPanel.DisableUpdates = !bVisible;
        StarLabelsPanel.DisableUpdates = !bVisible;
        IndicatorPanel.DisableUpdates = !bVisible;

        // also for cameras
        UITools.SetCameraState(OverlayCamera, bVisible);
        if (Preload)
        {
            // The first call under Preload turns the galaxy view and its camera on just long
            // enough for galaxyView.Preload to run, then turns them off again. It then fills the
            // labels.
            if (!bInitialized)
            {
                // at first, turn on GalaxyView for preload
                if (MainGalaxyCamera != null)
                    UITools.SetCameraState(MainGalaxyCamera, true);
                galaxyView.gameObject.SetActiveRecursively(true);

                // preload galaxy data
                galaxyView.Preload();

                // turn off GalaxyView for 'illusion of no view'
                galaxyView.gameObject.SetActiveRecursively(false);
                if (MainGalaxyCamera != null)
                    UITools.SetCameraState(MainGalaxyCamera, false);

                UpdateData();
            }
            else
            {
                galaxyView.gameObject.SetActiveRecursively(bVisible);
                galaxyView.Active = bVisible;
                if (MainGalaxyCamera != null)
                    UITools.SetCameraState(MainGalaxyCamera, bVisible);
            }
        }
        else
        {
            galaxyView.gameObject.SetActiveRecursively(bVisible);
            galaxyView.Active = bVisible;
            if (MainGalaxyCamera != null)
                UITools.SetCameraState(MainGalaxyCamera, bVisible);
        }

        if (!bVisible)
            Panel.DisableUpdates = !bVisible;

        // Every toggle also refreshes the indicator's icon.
        updateIndicator(true);
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void closeWindow()
    {
        ArrowController.HideArrow();
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        // Leaving the galaxy is handed over to FreeSpaceLevel.S.ReturnFromGalaxy.
        FreeSpaceLevel.S.ReturnFromGalaxy();
    }

    private void onFlyButtonClick(UIComplexImageButton button)
    {
        ArrowController.HideArrow();
        onFlyButtonClickInternal();
    }

    private HyperDrive getInventoryHyperDrive()
    {
        // Picks the inventory item of this type with the highest Awesomeness. Callers treat a null
        // result as meaning none is owned.
        return Useful.MaxBy(PlayerContext.S.Inventory.Items.OfType<HyperDrive>(), (a => a.Awesomeness));
    }

    private FuelTank getInventoryFuelTank()
    {
        return Useful.MaxBy(PlayerContext.S.Inventory.Items.OfType<FuelTank>(), (a => a.Awesomeness));
    }

    private Canister getInventoryCanister()
    {
        return Useful.MaxBy(PlayerContext.S.Inventory.Items.OfType<Canister>(), (a => a.Awesomeness));
    }

    private void onFlyButtonClickInternal()
    {
        // Return and CanJump start the flight. Each other status opens a message box or a store or
        // hold suggestion instead.
        switch(GalaxyView.S.JumpStatus)
        {
            case GalaxyView.JumpStatuses.Return:
            case GalaxyView.JumpStatuses.CanJump:
                flyToSelection();
                break;

            case GalaxyView.JumpStatuses.NoHyperDrive:
            case GalaxyView.JumpStatuses.HyperDriveBroken:
            {
                var hd = getInventoryHyperDrive();
                MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                MessageBox.DescriptionText = String.Format(
                    Localization.Instance.Get(hd != null ? "Galaxy.HyperDriveIsNotInstalled" : "Galaxy.HyperDriveRequired")
                   );
                MessageBox.AllowCancelButton = false;
                MessageBox.OkButtonText = Localization.Instance.Get(hd != null ? "Galaxy.OpenHold" : "Galaxy.Buy");
                MessageBox.OkButtonClick = () =>
                    ItemUtility.SuggestInstallingOrBuying(ItemGroup.HyperDrive);
            }
            // Starts the message box transition once its fields have been filled in the block
            // above.
            UITransitionManager.Instance.StartTransition<MessageBox>(true);
            break;

            case GalaxyView.JumpStatuses.NoFuelTank:
            case GalaxyView.JumpStatuses.FuelTankBroken:
                ItemUtility.SuggestInstallingOrBuying(ItemGroup.FuelTank);
                break;

            case GalaxyView.JumpStatuses.InsufficientHyperDriveLevel:
            {
                // Compares the selected star's required hyper level with the installed drive's
                // level. For example, a system level of 3 against an installed level of 2 formats
                // the message with 3 and 2, and the store offer is limited to drives of exactly
                // level 3.
                var systemHL = EditorParsedData.S.StarSystems[GalaxyView.S.SelectedStar.LocationID].HyperLevel;
                var mystHL = PlayerContext.S.ShipSlots.HyperDrive.HyperLevel;
                MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                MessageBox.DescriptionText = string.Format(
                    Localization.Instance.Get("Galaxy.NeedBetterHyperdrive"),
                    systemHL,
                    mystHL);
                MessageBox.AllowCancelButton = false;
                MessageBox.OkButtonText = Localization.Instance.Get("Galaxy.BuyBetterHyperdrive");
                MessageBox.OkButtonClick = () => ItemUtility.SuggestInstallingOrBuying(ItemGroup.HyperDrive, hd =>
                    ((HyperDrive)hd).HyperLevel == systemHL);
            }
            UITransitionManager.Instance.StartTransition<MessageBox>(true);
            break;

            case GalaxyView.JumpStatuses.InsufficientHyperDriveLevelSource:
            {
                // Same as the case above, but it checks the current star, the one being left,
                // instead of the selected one.
                var systemHL = EditorParsedData.S.StarSystems[GalaxyView.S.CurrentStar.LocationID].HyperLevel;
                var mystHL = PlayerContext.S.ShipSlots.HyperDrive.HyperLevel;
                MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                MessageBox.DescriptionText = string.Format(
                    Localization.Instance.Get("Galaxy.NeedBetterHyperdriveForCurrentSystem"),
                    systemHL,
                    mystHL);
                MessageBox.AllowCancelButton = false;
                MessageBox.OkButtonText = Localization.Instance.Get("Galaxy.BuyBetterHyperdrive");
                MessageBox.OkButtonClick = () => ItemUtility.SuggestInstallingOrBuying(ItemGroup.HyperDrive, hd =>
                    ((HyperDrive)hd).HyperLevel == systemHL);
            }
            UITransitionManager.Instance.StartTransition<MessageBox>(true);
            break;
            case GalaxyView.JumpStatuses.LocationIsLocked:
                MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                MessageBox.DescriptionText = Localization.Instance.Get("GalaxyWindow.LocationIsClosed");
                MessageBox.AllowCancelButton = false;
                MessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
                // An empty callback, so OK only closes the box.
                MessageBox.OkButtonClick = () => {};
                UITransitionManager.Instance.StartTransition<MessageBox>(true);
                break;
        }
    }

    private void onIndicatorButtonClick(UIComplexImageButton button)
    {
        // Without a current planet, a click does nothing.
        if (GalaxyView.S.CurrentPlanet != null)
        {
            GalaxyView.S.NeedCameraFocus = GalaxyView.S.CurrentPlanet;
            GalaxyView.S.AnimatedCameraFocus = true;
        }
    }

    private void flyToSelection()
    {
        if (GalaxyView.S != null)
            GalaxyView.S.FlyToSelection();
    }

    /// <summary>
    /// Hides the indicator while the current planet is on camera. Otherwise it takes the screen
    /// direction from the camera's target point to the planet, with both points flattened to y=0.
    /// It maps that direction onto the ellipse and rotates the indicator's backgrounds to match.
    /// </summary>
    private void updateIndicator(bool bUpdateIcon)
    {
        if (bUpdateIcon)
        {
            // The icon comes from the player's info entry and is replaced only on visibility
            // toggles.
            string iconGalaxyMap = EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID].IconGalaxyMap;
            IndicatorButton.SetAllLayersSprite(1, iconGalaxyMap);
        }

        // indicator positions

        GalaxyPlanetView planet = GalaxyView.S.CurrentPlanet;

        if (MainGalaxyCamera == null || planet == null)
            return;

        // This local bVisible means the planet can be seen by the galaxy camera. It is separate
        // from the field of the same name.
        bool bVisible = GalaxyCamera.S.IsObjectVisible(planet);
        IndicatorButton.Visible = !bVisible;

        if (bVisible)
            return;

        // target point
        Vector3 target = planet.transform.position;
        target.y = 0.0f;

        // shipPos
        Vector3 shipPos = GalaxyCamera.S._GetTargetPoint();
        shipPos.y = 0.0f;

        // screen pos
        Vector3 screenTarget = MainGalaxyCamera.WorldToScreenPoint(target);
        shipPos = MainGalaxyCamera.WorldToScreenPoint(shipPos);

        float tx = screenTarget.x - shipPos.x;
        float ty = screenTarget.y - shipPos.y;

        float angel = getAngle(tx, ty);

        // Sine is paired with width and cosine with height, which turns the atan2 angle into a
        // point on the ellipse. For a planet straight to the right (tx>0, ty=0), the angle is 180,
        // giving (about 0, -600). That gives a of about 90, so x = 1024+800 = 1824, y is about
        // -768, and the rotation is about 0.
        tx = IndicatorAreaWidth * Mathf.Sin(angel * Mathf.Deg2Rad);
        ty = IndicatorAreaHeight * Mathf.Cos(angel * Mathf.Deg2Rad);

        float a = getAngle(tx, ty);

        angel = 90 - a;
        float sin = Mathf.Sin(a * Mathf.Deg2Rad);
        float cos = Mathf.Cos(a * Mathf.Deg2Rad);

        // The effective vertical radius is 680 where cos is positive and 520 where it is negative.
        float indicatorY = cos > 0.0f ? IndicatorYOffset : -IndicatorYOffset;

        float x = Mathf.Round(GalaxyWindow.ScreenWidth + IndicatorAreaWidth * sin);
        float y = Mathf.Round(-GalaxyWindow.ScreenHeight + (IndicatorAreaHeight + indicatorY) * cos);

        UITools.RepositionXY(IndicatorButton.cachedTransform, x, y, true);
        UITools.SetRotationZ(IndicatorBackground.cachedTransform, angel);
        UITools.SetRotationZ(OldIndicatorBackground.cachedTransform, angel);
    }

    /// <summary>
    /// Returns degrees in the range (0, 360]. For example, (1,0) gives 180, (0,1) gives 270, (-1,0)
    /// gives 360 and (0,-1) gives 90. A zero vector normalizes to zero, and atan2(0,0) is 0, so it
    /// returns 180.
    /// </summary>
    private float getAngle(float tx, float ty)
    {
        Vector2 dir = new Vector2(tx, ty).normalized;
        return (Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 180.0f);
    }
}
