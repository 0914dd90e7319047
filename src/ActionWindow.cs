/*
 * Shows one sale action, read from the static ActionInfo, as a modal window with a live countdown
 * and one action button. The button's text and effect depend on whether the action is a fuel
 * reward, a social connect offer or a bank offer. In Preload mode the window is created once and
 * then hidden or shown by switchVisibility, instead of being pushed and destroyed each time.
 * switchVisibility shifts every child 31000 units along x and stops the panel updating. AddToScene
 * and RemoveFromScene drive the window stack and the global menu, while the buttons start a
 * closing transition and run or queue any follow-up work. ActionInfo must be set before the window
 * first wakes.
 */
using System;
using UnityEngine;

[ExecuteInEditMode()]
public class ActionWindow : MonoBehaviour
{
	#region components
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UISprite TimerIcon;
	public UISprite ActionOverlay;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UILabel ActionLabel;
	public UILabel TimerLabel;
	public UITexture Shade;
	public UITexture TutorialShade;
	public UITexture BackgroundImage;
	
	private UIPanel Panel;
	#endregion

	#region properties
	/// <summary>
	/// Stays false through the first switchVisibility call in Awake, so the forced widget refresh
	/// is skipped on that call.
	/// </summary>
	private bool bInitialized = false;
	/// <summary>
	/// Starts true; the preload hide in Awake flips it to false, and Update only refreshes the
	/// timer while it is true.
	/// </summary>
	private bool bVisible = true;
	/// <summary>
	/// Set when the window is shown; the next Update loads the background texture once and clears
	/// the flag.
	/// </summary>
	private bool bUpdateImages = false;
	
	public static ActionWindow Instance { get; set; }
	public static bool Preload { get; set; }
	
	public static UITexture WindowShade
	{
		get { return Instance != null? Instance.Shade : null; }
	}

    public static SaleAction ActionInfo { get; set; }
    #endregion

   #region interface
    public static void AddToScene()
    {
        // With Preload the first call only instantiates the window, which Awake hides at once.
        // Later calls push that same instance, shift it back into view and ask for the background
        // to load again, because RemoveFromScene unloads it.
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Actions/ActionWindow", typeof(GameObject));
                Instance = UITools.AddUIObject<ActionWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                WindowManager.PushWindow<ActionWindow>("Prefabs/UI/Actions/ActionWindow", WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();

                UIGlobalMenu.Instance.Hidden = true;

                Instance.TutorialShade.alpha = 0f;

                Instance.bUpdateImages = true;
            }
        }
        else
        {
            // Without Preload, a call made while an instance exists does nothing; Update is called
            // directly so the texture starts loading right after the push.
            if (Instance == null)
            {
                Instance = WindowManager.PushWindow<ActionWindow>("Prefabs/UI/Actions/ActionWindow", WindowManager.ShowFlags.Modal);
                Instance.bUpdateImages = true;
                Instance.Update();

                UIGlobalMenu.Instance.Hidden = true;
            }
        }
    }
    
    public static void RemoveFromScene()
    {
        // Closing is ignored unless this window is the topmost one.
        if (!WindowManager.IsOnTop<ActionWindow>())
            return;

        if (Preload)
        {
            Instance.switchVisibility();

            UITexturesManager.UnloadTexture(Instance.BackgroundImage);
        }

        // The argument is false in Preload mode, where the instance is kept for reuse by the next
        // AddToScene.
        WindowManager.PopWindow<ActionWindow>(!Preload);

        UIGlobalMenu.Instance.Hidden = false;

	    // Assigning RequestedMode its own value runs its setter again, so a fitting screen that
	    // becomes topmost re-applies its current mode.
	    if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        
        // Records when an action window was last closed; AdventureActionWindow writes the same
        // field.
        SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }
	#endregion


	#region unity events
	/// <summary>
	/// Event.Awake
	/// </summary>
	void Awake()
	{
        // A fuel action counts as claimable only when it carries a ClaimRewardOp; such a window
        // shows FinishText, a green "Hurray" button and no timer widgets.
        bool isFuelAction = ActionInfo is FuelAction && ((FuelAction)ActionInfo).ClaimRewardOp != null;
        HeaderLabel.text = ActionInfo.Name;
        DescriptionLabel.text = isFuelAction ? ((FuelAction)ActionInfo).FinishText : ActionInfo.Description;
        ActionLabel.text = Localization.Instance.Get("Action.TimeLeft");

		Panel = GetComponent<UIPanel>();
		
		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
        ActionButton.Phase = (ActionInfo is SocialAction || isFuelAction) ? (int)ActionButtonModes.GREEN : (int)ActionButtonModes.DEFAULT;
        if (isFuelAction)
            ActionButton.SetText(Localization.Instance.Get("LevelUp.Hurray"));
        else
            ActionButton.SetText(Localization.Instance.Get(ActionInfo is FuelAction ? "Global.Close" : ActionInfo is SocialAction ? "MessageBox.ConnectToSocial" : "MessageBox.GotoBank"));

		TutorialShade.alpha = 0f;

        if (isFuelAction)
            ActionOverlay.Visible = TimerLabel.Visible = TimerIcon.Visible = ActionLabel.Visible = false;
		
		UIAnchor Anchor = GetComponent<UIAnchor>();
		Anchor.UpdateAndDeactivate();
		
		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
		
		// Preloaded windows start hidden, with the background invisible until a texture is loaded
		// when the window is shown.
		if ( Preload )
		{
			BackgroundImage.Visible = false;

			switchVisibility();
		}

		bInitialized = true;
	}

	/// <summary>
	/// Event.Update
	/// </summary>
	void Update()
	{
		if (bUpdateImages)
		{
			bUpdateImages = false;

			UpdateImage();
		}

		if ( bVisible )
		{
		    // A past end time is clamped to zero so the label never shows a negative time.
		    TimeSpan timeLeft = ActionInfo.TimeLeftTillEnd;
            if (timeLeft < TimeSpan.Zero)
                timeLeft = TimeSpan.Zero;
            TimerLabel.text = UITools.BuildRemainingActionTime(timeLeft, false);
		}
	}
	#endregion

	private void UpdateImage()
	{
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Actions/", ActionInfo.BackgroundImage, null, true);
        BackgroundImage.UpdateOnce = true;
	}

	/// <summary>
	/// Event.OnDestroy
	/// </summary>
	void OnDestroy()
	{
		UITexturesManager.UnloadTexture(BackgroundImage);

		Instance = null;
	}

	private void switchVisibility()
	{
		// Each call moves the children 31000 units one way, and the next call moves them back, so
		// calls must alternate to keep the layout in place.
		bVisible = !bVisible;

		foreach (Transform trans in transform)
			UITools.RepositionX(trans, trans.localPosition.x + ((bVisible)? 31000 : -31000), true);

		if (bInitialized)
			UITools.ForceAllWidgetsUpdate(transform);

		// While hidden, the panel stops updating its widgets.
		Panel.DisableUpdates = !bVisible;
	}
	
	#region events
	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
        // The back button reaches this path too, so both ways of closing set the same flag before
        // the closing transition.
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        
	    UITransitionManager.Instance.StartTransition<ActionWindow>(false);
    }
    
    private void onActionButtonClick(UIComplexImageButton button)
    {
        // A fuel action claims its reward when it has a claim operation and then closes, skipping
        // the social and bank handling below.
        if ( ActionInfo is FuelAction )
        {
            FuelAction FA = (FuelAction)ActionInfo;
            
            if ( FA.ClaimRewardOp != null )
                ((FuelAction)ActionInfo).ClaimRewardOp.ExecuteNormally();

            UITransitionManager.Instance.StartTransition<ActionWindow>(false);

            return;
        }

        SocialAction socAction = ActionInfo as SocialAction;
        if (socAction == null)
        {
            // For a bank offer, the currency screen is opened from the callback the transition
            // manager holds for the end of the animation, after this window's close transition.
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                UIStatusBar.Instance.AddCurrencyButton.Checked = true;
                UITransitionManager.Instance.StartTransition<CurrencyController>(true);
            };
        }
        else
        {
            // Both social types report the completed action with the player's level before
            // connecting; any other type just closes.
            switch (socAction.Type)
            {
            case SocialAction.Types.Facebook:
                SocialStats.S.ReportDataActionComplete(socAction.ID, PlayerContext.S.Level);
                SocialStats.S.ConnectFb();
                break;
            case SocialAction.Types.Twitter:
                SocialStats.S.ReportDataActionComplete(socAction.ID, PlayerContext.S.Level);
                SocialStats.S.ConnectTw();
                break;
            default:
                break;
            }
        }

        UITransitionManager.Instance.StartTransition<ActionWindow>(false);
	}
	#endregion

	/// <summary>
	/// Integer values written to ActionButton.Phase.
	/// </summary>
	private enum ActionButtonModes
	{
		DEFAULT = 0,
		GREEN = 1,
	}
}
