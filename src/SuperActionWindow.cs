/*
 * Shows a modal popup that reads the static ActionInfo in Awake and again every frame to redraw
 * the countdown. ActionInfo must therefore be set before AddToScene and stay set while the window
 * lives. AddToScene hides the global menu. RemoveFromScene shows it again, touches the fitting
 * screen if that is now on top, and stores the close time in SaleActionsManager. Both buttons
 * close through UITransitionManager, and the action button also queues the bank to open after the
 * closing animation.
 */
using System;
using UnityEngine;

/// <summary>
/// Popup for a bonus box action: the action's texts and background, the time left, and a button
/// that opens the bank, where the boxes come with the packs. Set ActionInfo before it opens.
/// </summary>
public class SuperActionWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UILabel ActionLabel;
	public UILabel TimerLabel;
	public UITexture Shade;
	public UITexture TutorialShade;
	public UITexture BackgroundImage;

	public static SuperActionWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static BonusBoxAction ActionInfo { get; set; }

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<SuperActionWindow>(UIPaths.ActionWindowPrefabs + "SuperActionWindow", WindowManager.ShowFlags.Modal);
		// Paired with the un-hide in RemoveFromScene; a second AddToScene returns before reaching
		// this line.
		UIGlobalMenu.Instance.Hidden = true;
	}

	public static void RemoveFromScene()
	{
		// When another window is above this one, the menu stays hidden and no close time is
		// recorded.
		if (!WindowManager.IsOnTop<SuperActionWindow>())
		{
			return;
		}

		WindowManager.PopWindow<SuperActionWindow>();
		UIGlobalMenu.Instance.Hidden = false;

		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}

		SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private void Awake()
	{
		HeaderLabel.text = ActionInfo.Name;
		DescriptionLabel.text = ActionInfo.Description;
		ActionLabel.text = Localization.Instance.Get("Action.TimeLeft");
		ActionButton.SetText(Localization.Instance.Get("MessageBox.GotoBank"));

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;

		UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Actions/", ActionInfo.BackgroundImage, null, true);
		updateTimer();

		TutorialShade.alpha = 0f;
		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
	}

	private void Update()
	{
		updateTimer();
	}

	private void updateTimer()
	{
		// An expired action shows zero rather than a negative countdown.
		TimeSpan timeLeft = ActionInfo.TimeLeftTillEnd;
		if (timeLeft < TimeSpan.Zero)
		{
			timeLeft = TimeSpan.Zero;
		}
		TimerLabel.text = UITools.BuildRemainingActionTime(timeLeft, false);
	}

	private void OnDestroy()
	{
		// Releases the background texture that Awake loaded into BackgroundImage.
		UITexturesManager.UnloadTexture(BackgroundImage);
		Instance = null;
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	/// <summary>
	/// The bank opens after this window's closing animation.
	/// </summary>
	private void onActionButtonClick(UIComplexImageButton button)
	{
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			UIStatusBar.Instance.AddCurrencyButton.Checked = true;
			UITransitionManager.Instance.StartTransition<CurrencyController>(true);
		};
		UITransitionManager.Instance.StartTransition<SuperActionWindow>(false);
	}

	private void closeWindow()
	{
		// This flag is set only on the close path; the action-button path leaves it unchanged.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<SuperActionWindow>(false);
	}
}
