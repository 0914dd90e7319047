/*
 * Shows a modal window for a PVP tournament action. Before the action ends, it shows the name, the
 * description, the top three awards and a countdown. Once it is finished, it shows the title and
 * text for the player's place and a single award. Callers set ActionInfo, IsFinished and
 * FinishPlace before AddToScene, since Awake reads them once. Closing a finished action runs its
 * reward claim operation, if there is one, and RemoveFromScene shows the global menu that
 * AddToScene hid.
 */
using System;

using UnityEngine;

public class PVPActionWindow : MonoBehaviour
{
	#region INNER TYPES
	private enum ActionButtonModes
	{
		DEFAULT,
		GREEN
	}
	#endregion
	#region INSPECTOR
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
	public PVPActionItem FirstPlace;
	public PVPActionItem SecondPlace;
	public PVPActionItem ThirdPlace;
	#endregion
	#region STATIC PROPERTIES
	public static PvpTournamentAction ActionInfo { get; set; }
	public static bool IsFinished { get; set; }
	/// <summary>
	/// A 1-based place, used as index FinishPlace - 1 into FinishTitles, FinishTexts and
	/// TournamentAwards, so place 2 reads index 1. It is read only when IsFinished is true.
	/// </summary>
	public static int FinishPlace { get; set; }

	public static PVPActionWindow Instance { get; set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}
	#endregion
	#region MonoBehaviour
	private void Awake()
	{
		if (!IsFinished)
		{
			HeaderLabel.text = ActionInfo.Name;
			DescriptionLabel.text = ActionInfo.Description;
		}
		else
		{
			HeaderLabel.text = ActionInfo.FinishTitles[FinishPlace - 1];
			DescriptionLabel.text = ActionInfo.FinishTexts[FinishPlace - 1];
		}
		
		ActionLabel.text = IsFinished ? string.Empty : Localization.Instance.Get("Action.TimeLeft");

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
		ActionButton.Phase = (int)ActionButtonModes.DEFAULT;
		ActionButton.SetText(IsFinished ? Localization.Instance.Get("LevelUp.Hurray") : Localization.Instance.Get("Global.Close"));

		TutorialShade.alpha = 0;

		UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath() + "/Actions/", "Pack_PvP_Large");
		BackgroundImage.UpdateOnce = true;

		// When the action is finished, only the first row stays visible. It shows the award for
		// the player's place, and for place 2 or 3 it takes that row's icon.
		FirstPlace.Points = IsFinished ? PlayerContext.S.Pvp.TournamentAwards[FinishPlace - 1] : PlayerContext.S.Pvp.TournamentAwards[0];
		SecondPlace.Points = IsFinished ? 0 : PlayerContext.S.Pvp.TournamentAwards[1];
		ThirdPlace.Points = IsFinished ? 0 : PlayerContext.S.Pvp.TournamentAwards[2];

		if (IsFinished)
		{
			if (FinishPlace == 2)
			{
				FirstPlace.Icon.spriteName = SecondPlace.Icon.spriteName;
			}
			else if (FinishPlace == 3)
			{
				FirstPlace.Icon.spriteName = ThirdPlace.Icon.spriteName;
			}

			SecondPlace.Visible = false;
			ThirdPlace.Visible = false;
		}

		var anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
	}

	private void OnDestroy()
	{
		UITexturesManager.UnloadTexture(BackgroundImage);
		Instance = null;
	}

	private void Update()
	{
		refreshTime();
	}
	#endregion
	#region PRIVATE METHODS
	/// <summary>
	/// Called every frame. A past end time is clamped to zero, so the timer never shows a negative
	/// value.
	/// </summary>
	private void refreshTime()
	{
		PvpTournamentAction action = ActionInfo;
		if (IsFinished)
		{
			ActionOverlay.Visible = false;
			ActionLabel.Visible = false;
			TimerLabel.text = string.Empty;
			TimerIcon.Visible = false;
		}
		else
		{
			ActionLabel.Visible = true;
			TimerIcon.Visible = true;

			TimeSpan timeLeft = action.TimeLeftTillEnd;
			if (timeLeft < TimeSpan.Zero)
			{
				timeLeft = TimeSpan.Zero;
			}

			TimerLabel.text = UITools.BuildRemainingActionTime(timeLeft);
		}
	}
	#endregion
	#region STATIC METHODS
	public static void AddToScene()
	{
		Instance = WindowManager.PushWindow<PVPActionWindow>("Prefabs/UI/Actions/PVPActionWindow", WindowManager.ShowFlags.Modal);
		UIGlobalMenu.Instance.Hidden = true;
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<PVPActionWindow>()) { return; }

		WindowManager.PopWindow<PVPActionWindow>();
		UIGlobalMenu.Instance.Hidden = false;
		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			// Assigning RequestedMode its own value runs its setter again while the fitting window
			// is on top.
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}

		// Records the real-time moment the window closed on SaleActionsManager.
		SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

	public static void ProcessBackButton()
	{
		// Back acts like the close button, including the reward claim; the button argument is not
		// used.
		Instance.onCloseButtonClick(null);
	}
	#endregion
	#region EVENT HANDLERS
	private void onCloseButtonClick(UIComplexImageButton button)
	{
		if (IsFinished && ActionInfo.ClaimRewardOp != null)
		{
			ActionInfo.ClaimRewardOp.ExecuteNormally();
		}

		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<PVPActionWindow>(false);

	}

	private void onActionButtonClick(UIComplexImageButton button)
	{
		if (IsFinished && ActionInfo.ClaimRewardOp != null)
		{
			ActionInfo.ClaimRewardOp.ExecuteNormally();
		}
		
		// Unlike the close button, this handler does not set AllowWindowOpeningEmulation.
		UITransitionManager.Instance.StartTransition<PVPActionWindow>(false);
	}
	#endregion
}
