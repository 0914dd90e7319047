/*
 * Shows a modal window that either asks the player to rate the app, with an optional crystal
 * reward, or announces a game update. The static WindowMode and ActionInfo, set before the window
 * is created, choose which. AddToScene and RemoveFromScene manage a single static Instance; with
 * Preload the window stays in the scene and is hidden by moving its children far off-screen
 * instead of being destroyed. Awake fills the texts and buttons for the current mode, Update loads
 * the background texture when flagged, and the action button's work runs at the end of the closing
 * transition.
 */
using UnityEngine;

public class RatingWindow : MonoBehaviour
{
    public enum WindowModes
    {
        DEFAULT,
        GAME_UPDATE
    }

    /// <summary>
    /// Cast to int as ActionButton.Phase: GREEN in rating mode, ORANGE in update mode.
    /// </summary>
    private enum ActionButtonModes
    {
        ORANGE,
        GREEN
    }

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    public UIComplexImageButton UpdateButton;

    public UILabel HeaderLabel;
    public UILabel DescriptionLabel;
    public UILabel RewardLabel;
    public UILabel RewardValueLabel;
    public UISprite RewardOverlay;
    public UISprite CrystalIcon;

    public UITexture Shade;
    public UITexture TutorialShade;

    public UITexture BackgroundImage;

    private UIPanel Panel;
    /// <summary>
    /// Set at the end of Awake; before then, switchVisibility skips forcing a widget update.
    /// </summary>
    private bool bInitialized;
    private bool bUpdateImages;
    private bool bAppStore;
    /// <summary>
    /// Starts true; each call to switchVisibility flips it.
    /// </summary>
    private bool bVisible = true;

    public static WindowModes WindowMode { get; set; }

    public static RatingWindow Instance { get; set; }
    public static bool Preload { get; set; }

    public static UITexture WindowShade
    {
        get { return (Instance != null) ? Instance.Shade : null; }
    }

    public static VotingAction ActionInfo { get; set; }

    /// <summary>
    /// With Preload, the first call only instantiates the window (Awake then hides it), and later
    /// calls push the existing instance as modal and flip it back into view. Without Preload, the
    /// push creates a fresh window whose texture is loaded right away.
    /// </summary>
    public static void AddToScene()
    {
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject gameObject = (GameObject)Resources.Load("Prefabs/UI/Rating/RatingWindow", typeof(GameObject));
                Instance = UITools.AddUIObject<RatingWindow>(WindowManager.MainUICamera.gameObject, gameObject);
            }
            else
            {
                WindowManager.PushWindow<RatingWindow>("Prefabs/UI/Rating/RatingWindow", WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();
                UIGlobalMenu.Instance.Hidden = true;
                Instance.TutorialShade.alpha = 0;
                Instance.bUpdateImages = true;
            }
        }
        else if (Instance == null)
        {
            Instance = WindowManager.PushWindow<RatingWindow>("Prefabs/UI/Rating/RatingWindow");
            Instance.bUpdateImages = true;
            Instance.Update();
            UIGlobalMenu.Instance.Hidden = true;
        }
    }

    /// <summary>
    /// Does nothing unless this window is on top. A preloaded window is hidden and its background
    /// texture unloaded, and the pop is told not to destroy it; otherwise the pop receives true.
    /// </summary>
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<RatingWindow>())
            return;

        if (Preload)
        {
            Instance.switchVisibility();
            UITexturesManager.UnloadTexture(Instance.BackgroundImage);
        }

        WindowManager.PopWindow<RatingWindow>(Preload == false);
        UIGlobalMenu.Instance.Hidden = false;

        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    private void Awake()
    {
        string buildDate = WSrvClient.S.UpdateDownloaded;

        if (WindowMode == WindowModes.GAME_UPDATE)
        {
            // The App Store version must be non-empty and sort after a fixed version string; this
            // is an ordinary string comparison, not a numeric one.
            bAppStore = WServerThread.AppStoreVersion != string.Empty && WServerThread.AppStoreVersion.CompareTo("1.6.11") > 0;
        }

        HeaderLabel.text = Localization.Instance.Get((WindowMode == WindowModes.DEFAULT) ? "Rating.Title" : "UpdateWindow.Title");

        if (WindowMode == WindowModes.DEFAULT)
            DescriptionLabel.text = ActionInfo.Description;
        else
            DescriptionLabel.text = (bAppStore) ? Localization.Instance.Get("UpdateWindow.DescriptionAppstore") + " " + WServerThread.AppStoreVersion : Localization.Instance.Get("UpdateWindow.Description") + " " + "1.6.11." + buildDate;

        // The reward appears only in rating mode with a positive value; e.g. a value of 50 formats
        // RewardDescription with 50 and sets the value label to "50".
        bool haveReward = (WindowMode == WindowModes.DEFAULT && ActionInfo.Value > 0);
        RewardOverlay.Visible = haveReward;
        CrystalIcon.Visible = haveReward;
        RewardLabel.text = haveReward ? string.Format(ActionInfo.RewardDescription, ActionInfo.Value) : string.Empty;
        RewardValueLabel.text = haveReward ? ActionInfo.Value.ToString() : string.Empty;

        Panel = GetComponent<UIPanel>();

        CloseButton.onClick = onCloseButtonClick;

        string buttonText = Localization.Instance.Get("Rating.Vote");

        if (WindowMode == WindowModes.GAME_UPDATE)
            buttonText = Localization.Instance.Get((!bAppStore) ? "UpdateWindow.Continue" : "UpdateWindow.Update");

        bool hasSecondButton = false;

        UpdateButton.Visible = (WindowMode == WindowModes.GAME_UPDATE && hasSecondButton);

        if (hasSecondButton)
        {
            UpdateButton.SetText((WindowMode == WindowModes.GAME_UPDATE) ? Localization.Instance.Get("UpdateWindow.Update") : string.Empty);
            UpdateButton.onClick = onUpdateButtonClick;
        }
        else
        {
            UpdateButton.SetText(string.Empty);
        }

        ActionButton.onClick = onActionButtonClick;
        ActionButton.Phase = (WindowMode == WindowModes.DEFAULT) ? (int)ActionButtonModes.GREEN : (int)ActionButtonModes.ORANGE;
        ActionButton.SetText(buttonText);

        TutorialShade.alpha = 0.0f;

        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

        // When preloading, Awake hides the window at once: bVisible flips from true to false and
        // the children move by -31000.
        if (Preload)
        {
            BackgroundImage.Visible = false;
            switchVisibility();
        }

        bInitialized = true;
    }

    /// <summary>
    /// Loads the background once per request flag rather than on every frame.
    /// </summary>
    private void Update()
    {
        if (bUpdateImages)
        {
            bUpdateImages = false;
            UpdateImage();
        }
    }

    private void UpdateImage()
    {
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/", "Rating_window_bg", null);
        BackgroundImage.UpdateOnce = true;
    }

    /// <summary>
    /// Clearing Instance lets the next AddToScene create a new window.
    /// </summary>
    private void OnDestroy()
    {
        UITexturesManager.UnloadTexture(BackgroundImage);

        Instance = null;
    }

    /// <summary>
    /// Shifts each child by ±31000 on X, so two calls restore the original layout. Panel updates
    /// stay off while the window is hidden.
    /// </summary>
    private void switchVisibility()
    {
        bVisible = !bVisible;

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform childTransform = transform.GetChild(i);
            float deltaPos = (bVisible) ? 31000f : -31000f;
            UITools.RepositionX(childTransform, childTransform.localPosition.x + deltaPos);
        }

        if (bInitialized)
            UITools.ForceAllWidgetsUpdate(transform);

        Panel.DisableUpdates = !bVisible;
    }

    #region EVENT METHODS

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    /// <summary>
    /// Used by both the close button and the back button.
    /// </summary>
    private void closeWindow()
    {
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<RatingWindow>(false);
    }

    /// <summary>
    /// The chosen action runs only after the closing transition ends: rating mode reports the
    /// action and opens the review with the reward value, and update mode opens the update when
    /// bAppStore is set and quits the application otherwise.
    /// </summary>
    private void onActionButtonClick(UIComplexImageButton button)
    {
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.AnimationEndAction = () =>
            {
                if (WindowMode == WindowModes.DEFAULT)
                {
                    SocialStats.S.ReportDataActionComplete(ActionInfo.ID, PlayerContext.S.Level);
                    SocialStats.S.ReviewApp(ActionInfo.Value);
                }
                else
                {
                    if (bAppStore)
                        SocialStats.S.UpdateApp();
                    else
                        Application.Quit();
                }
            };
        UITransitionManager.Instance.StartTransition<RatingWindow>(false);
    }

    private void onUpdateButtonClick(UIComplexImageButton button)
    {
    }

    #endregion
}
