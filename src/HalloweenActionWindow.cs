/*
 * Modal window for a seasonal complex event, driven by the static Event. Awake fills the labels,
 * the action button and the reward table from Event. Update counts down the time left while the
 * event is unfinished. The buttons either close the window or open the tasks screen after the
 * closing transition. RemoveFromScene pops the window, claims a completed event's reward at most
 * once through WasRewardTaken, and brings back the global menu.
 */
using UnityEngine;
using System.Linq;

using Rewards;
using Data;

public class HalloweenActionWindow : GameEventWindow
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UILabel AwardsLabel;
	public UILabel ActionLabel;
	public UILabel TimerLabel;
	public UISprite ActionOverlay;
	public UISprite TimerIcon;
	public UITexture Shade;
	public UITexture BackgroundImage;
	public UITexture PersonaImage;

	public static ComplexEvent Event
	{
		get;
		set;
	}
	public static HalloweenActionWindow Instance
	{
		get;
		set;
	}
	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}

	public static void AddToScene()
	{
		Instance = WindowManager.PushWindow<HalloweenActionWindow>("Prefabs/UI/Actions/HalloweenActionWindow", WindowManager.ShowFlags.Modal);
		UIGlobalMenu.Instance.Hidden = true;
	}

	public static void RemoveFromScene()
	{
		// Does nothing unless this window is the top one.
		if (!WindowManager.IsOnTop<HalloweenActionWindow>())
		{
			return;
		}

		// WasRewardTaken is set before the claim, so a repeated call cannot claim again. Only
		// HalloweenComplexEvent and ThanksGivingEvent rewards are claimed here, but every
		// completed event is marked taken and completed.
		if (Event.IsCompleted && !Event.WasRewardTaken)
		{
			Event.WasRewardTaken = true;
			if (Event is HalloweenComplexEvent)
			{
                ((HalloweenComplexEvent)Event).RolledReward.Claim(Event, true, false, true, false);
			}
			else if (Event is ThanksGivingEvent)
			{
				((ThanksGivingEvent)Event).I.Reward.Claim(Event, true, false, true, false);
			}
			SaleActionsManager.S.CompleteActionOrComplexEvent(Event.TemplateID);
		}

		WindowManager.PopWindow<HalloweenActionWindow>(true);
		UIGlobalMenu.Instance.Hidden = false;

		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			// Writes the current RequestedMode back through its setter once the fitting screen is
			// on top again.
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}

		// Stores the moment of closing as real time since startup.
		SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

	public static void ProcessBackButton()
	{
		// Expects the window to be open; OnDestroy sets Instance to null.
		Instance.closeWindow();
	}

	private void Awake()
	{
		rewardButtonPrefab = Resources.Load("Prefabs/UI/Actions/HalloweenEquipmentRewardButton", typeof(GameObject)) as GameObject;
		largeRewardButtonPrefab = Resources.Load("Prefabs/UI/Contracts/ContractSimpleRewardButton", typeof(GameObject)) as GameObject;
		
		// Event must be assigned before the window is created, because Awake reads it at once.
		// Completion hides the timer parts and switches the button to its green "Hurray" state.
		bool result = Event.IsCompleted;

		HeaderLabel.text = Event.I.Name;
		DescriptionLabel.text = Event.I.Description;
		AwardsLabel.text = Localization.Instance.Get("QuestWindow.Awards");
		ActionLabel.text = Localization.Instance.Get("HalloweenAction.TimeLeft");
		ActionOverlay.Visible = !result;
		TimerIcon.Visible = !result;
		ActionLabel.Visible = !result;
		TimerLabel.Visible = !result;

		ActionButton.Phase = result ? (int)ActionButtonModes.GREEN : (int)ActionButtonModes.DEFAULT;
		ActionButton.SetText(Localization.Instance.Get(result ? "LevelUp.Hurray" : "Actions.GoTo"));

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;

		UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Actions/", "Action_TGD");
		BackgroundImage.UpdateOnce = true;

		UITexturesManager.LoadTexture(PersonaImage, "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", "Quest_Piligrimm_Window", "Quest_unknown");
		UITexturesManager.SetPlatformScale(PersonaImage);
		PersonaImage.UpdateOnce = true;

		// Rewards are not paired here (bUnify is false), so each currency reward gets its own
		// button.
		addRewards(RewardsTable, Event.I.Reward.Rewards, false);
		addItemRewards(RewardsTable, Event.I.Reward.Rewards, true);

		// The casts depend on rewardButtonPrefab, loaded above, producing
		// UIHalloweenEquipmentButton objects. For the Halloween event, only the button at
		// RolledRewardIndex gets the completion icon, and none does when no index was rolled.
		// Index i follows itemRewardsList order: items first, then ships.
		if (Event is HalloweenComplexEvent)
		{
			for (int i = 0; i < itemRewardsList.size; ++i)
			{
				UIHalloweenEquipmentButton e = (UIHalloweenEquipmentButton)itemRewardsList.buffer[i];
				e.ShowCompletionIcon = (i == ((HalloweenComplexEvent)Event).RolledRewardIndex && ((HalloweenComplexEvent)Event).RolledRewardIndex.HasValue);
			}
		}
		else if (Event is ThanksGivingEvent)
		{
			for (int i = 0; i < itemRewardsList.size; ++i)
			{
				UIHalloweenEquipmentButton e = (UIHalloweenEquipmentButton)itemRewardsList.buffer[i];
				e.ShowCompletionIcon = Event.IsCompleted;
			}
		}

		// Layout runs once all buttons exist, and then the table is centred on its own x position.
		RewardsTable.Reposition();
		RewardsTable.CenterHorizontally(RewardsTable.cachedTransform.localPosition.x, true);

		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}

	private void Update()
	{
		// The timer stops updating once the event completes; negative remaining time is shown as
		// zero.
		if (TimerLabel.Visible && !Event.IsCompleted)
		{
			System.TimeSpan remTime = Event.I.TimeLine.TimeLeftTillEnd;
			if (remTime < System.TimeSpan.Zero)
			{
				remTime = System.TimeSpan.Zero;
			}
			TimerLabel.text = UITools.BuildRemainingActionTime(remTime);
		}
	}

	private void OnDestroy()
	{
		// Releases the textures loaded in Awake, and clearing Instance makes WindowShade return
		// null.
		UITexturesManager.UnloadTexture(BackgroundImage);
		UITexturesManager.UnloadTexture(PersonaImage);

		Instance = null;
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
		// Only this close path turns on window opening emulation before the transition.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<HalloweenActionWindow>(false);
	}

	private void onActionButtonClick(UIComplexImageButton button)
	{
		// A completed event just closes the window. Otherwise the tasks screen is opened from
		// AnimationEndAction, after the closing transition.
		if (Event.IsCompleted)
		{
			UITransitionManager.Instance.StartTransition<HalloweenActionWindow>(false);
			return;
		}

		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			ChronicleInfo chronicleInfo = EditorParsedData.S.Chronicles[Event.I.ReferencedChronicleID];
			// An adventure opens either its not-started chronicle or the active contract for it,
			// and nothing opens when no active event matches. A main chronicle opens its race; any
			// other chronicle opens TasksWindow with no request set.
			if (chronicleInfo.IsAdventure)
			{
				bool notStarted = EventsManager.S.Contracts.NotStartedAdventureChronicles.Contains(Event.I.ReferencedChronicleID);
				if (notStarted)
				{
					TasksWindow.RequestedAdventureChronicleID = Event.I.ReferencedChronicleID;
				}
				else
				{
					GameEvent e = EventsManager.S.ActiveEvents.FirstOrDefault(evnt => evnt.I.ChronicleID == Event.I.ReferencedChronicleID);
					if (e == null)
					{
						return;
					}
					TasksWindow.RequestedContract = e;
				}
			}
			else if (chronicleInfo.IsMain)
			{
				TasksWindow.RequestedRace = chronicleInfo.Race;
			}

			UITransitionManager.Instance.StartTransition<TasksWindow>(true);
		};
		UITransitionManager.Instance.StartTransition<HalloweenActionWindow>(false);
	}

	protected override void onEquipmentButtonClick(UIComplexImageButton button)
	{
		// The tooltip flips left for buttons in the second half of the table; with 4 children,
		// index 2 flips because 2 >= 4/2. A button that is not found keeps index 0.
		int eqsIndex = 0;
		for (int i = 0; i < RewardsTable.cachedTransform.childCount; ++i)
		{
			if (RewardsTable.cachedTransform.GetChild(i) == button.cachedTransform)
			{
				eqsIndex = i;
				break;
			}
		}
		bInvertTooltipX = eqsIndex >= RewardsTable.cachedTransform.childCount / 2;

		UIEquipmentButton itemButton = (UIEquipmentButton)button;
		itemButton.Checked = false;
		// Unlike the base handler, ships get a tooltip here too, and the artifact reward is taken
		// from UserData.
		UIGlobal.ShowInfoTooltip(itemButton.cachedTransform, itemButton.BoxCollision, bInvertTooltipX, bInvertTooltipY, itemButton.EquipmentItem, (ActivateArtifactReward)itemButton.UserData);
	}

	enum ActionButtonModes
	{
		DEFAULT = 0,
		GREEN = 1
	}
}
