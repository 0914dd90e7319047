/*
 * Runs a modal window that lists chronicle quest lines for three races (Human, Geredo, Aury) plus
 * a contracts tab. It shows the selected entry's description, tasks, rewards and NPC portrait, and
 * lets the player start the next chronicle quest or take a contract. Awake builds the four
 * category buttons and picks the first tab from the static Requested* properties or from the tab
 * last saved in EventsManager. Start loads the list prefab and builds the list. Each tab change
 * goes through the CurrentRace setter, which relays out the frames, rebuilds the list, refreshes
 * the info panel and updates the tab icons, in that order. With Preload on, a single instance is
 * kept and shown or hidden by shifting its children 9000 units along x.
 */
using System.Collections.Generic;
using System.Linq;

using Data;
using UnityEngine;

public class TasksWindow: GameEventWindow
{
	/// <summary>
	/// When true, updateQuestsList marks every chronicle row completed, and the chronicle tabs list
	/// every Quest-type event instead of stopping at the first one that is neither completed nor at
	/// the Tasks stage.
	/// </summary>
	public static bool DebugAllQuestsUnlocked = false;

	public UIVirtualList QuestsList;
	public UITable CategoriesTable;

	/// <summary>
	/// These are built by addCategoryButton in Awake, not assigned in the inspector. Their creation
	/// order (Human, Geredo, Aury, Contracts) is the tab order that updateFrames depends on through
	/// its multiplier of 0 to 3.
	/// </summary>
	[HideInInspector] public UICheckedImageButton HumansCategoryButton, GeredoCategoryButton, AuryCategoryButton, ContractsCategoryButton;

	public UISlicedProgressBar TasksProgress;
	public UITexture PersonaBackgroundImage, PersonaImage, Shade;
	public UILabel HeaderLabel, AwardsLabel, GoalsLabel, NPCNameLabel;

	public UILabel QuestName, QuestDescription, TipHeaderLabel, TipLabel;
	public UISprite LeftFrame, RightFrame, LeftStartButtonLine, RightStartButtonLine, TasksOverlay;

	public UIComplexImageButton CloseButton, StartButton, DebugQuestFinishButton;

	public QuestWindowTask FirstTask, SecondTask;

	/// <summary>
	/// Extra gap, below the bottom of the description, that UpdateQuestInfo subtracts when it
	/// places the start button.
	/// </summary>
	public float yStartButtonOffset;

	/// <summary>
	/// Normal and checked sprite names for each tab. updateAdventureIcon puts them back when a tab
	/// has nothing new.
	/// </summary>
	private string _humanCtgIconStandard = "signB_Mankind";
	private string _geredoCtgIconStandard = "signB_Geredo";
	private string _auryCtgIconStandard = "signB_Auri";
	private string _adventureCtgIconStandard = "Belt_icon_Normal";

	private string _humanCtgIconChecked = "signY_Mankind";
	private string _geredoCtgIconChecked = "signY_Geredo";
	private string _auryCtgIconChecked = "signY_Auri";
	private string _adventureCtgIconChecked = "Belt_icon_Over";

	/// <summary>
	/// Replaces both the normal and the checked sprite of a tab that has something new for the
	/// player.
	/// </summary>
	private string _exclamationCtgIcon = "New_quest_icon_large";

	/// <summary>
	/// Starts true. switchVisibility flips it, so the first call, made in Start for a preloaded
	/// window, hides the window.
	/// </summary>
	private bool bVisible = true;

	private UICamera OverlayCamera;
	private UIPanel Panel, OverlayPanel;

	/// <summary>
	/// bInitialized becomes true only at the end of Start. bContractsMode must be set before
	/// CurrentRace is assigned, because the setter rebuilds the list according to it.
	/// </summary>
	private bool bInitialized, bContractsMode;

	/// <summary>
	/// Layout values measured from the prefab in Awake, before anything moves. Later layout is
	/// computed relative to them.
	/// </summary>
	private float defaultLeftFrameWidth, defaultRightFrameWidth, yDefaultFramesOffset;
	private float yTipHeaderOffset, yTipOffset;
	private float xDefaultRewardsTablePos;

	/// <summary>
	/// Awake writes this field directly, so the setter's rebuild does not run before Start.
	/// </summary>
	private Races currentRace;

	private BetterList<Texture> texturesList = new BetterList<Texture>(5);

	/// <summary>
	/// The quest info shown last time. At the start of the next UpdateQuestInfo call its ID is
	/// removed from EditorParsedData.S.GameEvents.
	/// </summary>
	private GameEventStaticInfo prevTask;

	public static TasksWindow Instance { get; set; }

	/// <summary>
	/// Returns null while no instance exists.
	/// </summary>
	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}

    /// <summary>
    /// When set, one instance is created once and then hidden or shown, instead of being pushed and
    /// popped on each opening.
    /// </summary>
    public static bool Preload { get; set; }

    /// <summary>
    /// A contract to preselect. updateQuestsList selects the child whose quest ID equals its
    /// TemplateID, then clears this property at the end.
    /// </summary>
    public static GameEvent RequestedContract { get; set; }
    /// <summary>
    /// A chronicle ID to select on the contracts tab; 0 means none. It keeps Awake on the contracts
    /// tab and is reset to 0 in RemoveFromScene.
    /// </summary>
    public static int RequestedAdventureChronicleID { get; set; }

	/// <summary>
	/// Set in Awake from EventsManager.S.LastViewChronicleID when the last viewed tab is restored;
	/// 0 otherwise. updateQuestsList selects and scrolls to the row with this ID.
	/// </summary>
	public static int RequestedLastViewChronicleID { get; set; }

	/// <summary>
	/// A one-shot tab request. Awake reads it and then clears it.
	/// </summary>
	public static Races? RequestedRace { get; set; }

	public static UITaskItemData ExpandedTask { get; set; }

	/// <summary>
	/// The order matters: the frames and the list must be rebuilt before UpdateQuestInfo reads the
	/// new selection, and the icons are refreshed last.
	/// </summary>
	Races CurrentRace
	{
		get { return currentRace; }
		set
		{
			currentRace = value;

			updateFrames();
			updateQuestsList();
			UpdateQuestInfo();
			updateAdventureIcon();
		}
	}

	/// <summary>
	/// Holds a freshly built event for a selected quest that is not among the active events.
	/// UpdateQuestInfo creates it so that the quest's task progress can still be shown.
	/// </summary>
	public GameEvent TempSelectedGameEvent;

	public bool IsInContractsMode { get { return bContractsMode; } }

	void OnWindowOpen()
	{
	}

	/// <summary>
	/// With Preload, the first call only creates the instance under the main UI camera, without
	/// pushing it; Start then hides it. Later calls push that instance modally, make it visible and
	/// rebuild its list. Without Preload, a second call is ignored while an instance exists.
	/// </summary>
	public static void AddToScene()
	{
        string windowName = "TasksWindow";

        if (Preload)
        {
            if (Instance == null)
            {
                GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Tasks/" + windowName, typeof(GameObject));
                Instance = UITools.AddUIObject<TasksWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                WindowManager.PushWindow<TasksWindow>("Prefabs/UI/Tasks/" + windowName, WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();
                Instance.updateQuestsList();
                Instance.OnWindowOpen();
                UIGlobal.OnWindowOpened(Instance);
            }
        }
        else
        {
			if(Instance != null)
			{
				return;
			}
            Instance = WindowManager.PushWindow<TasksWindow>("Prefabs/UI/Tasks/" + windowName, WindowManager.ShowFlags.Modal, null);
            Instance.OnWindowOpen();
            UIGlobal.OnWindowOpened(Instance);
        }
	}

	/// <summary>
	/// Does nothing unless this window is on top of the stack. A preloaded window unloads its
	/// portrait and task icon textures and hides itself. PopWindow gets false for a preloaded
	/// window and true otherwise.
	/// </summary>
	public static void RemoveFromScene()
	{
		if(!WindowManager.IsOnTop<TasksWindow>() || Instance == null) { return; }

        if (Preload)
        {
            UITexturesManager.UnloadTexture(Instance.PersonaBackgroundImage);
            UITexturesManager.UnloadTexture(Instance.PersonaImage);

            UITexturesManager.UnloadTexture(Instance.FirstTask.IconTexture);
            UITexturesManager.UnloadTexture(Instance.SecondTask.IconTexture);

            Instance.switchVisibility();
        }

        WindowManager.PopWindow<TasksWindow>(!Preload);
		Resources.UnloadUnusedAssets();
        PlayerContext.S.OnResourcesUnload();

		if(WindowManager.IsOnTop<FittingModeControler>())
		{
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}

		// Clears the adventure request, so the next opening falls back to the normal tab choice in
		// Awake.
		RequestedAdventureChronicleID = 0;
	}

	/// <summary>
	/// Uses the same transition as the close button.
	/// </summary>
	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	/// <summary>
	/// A one-shot flag. EmulateDestruction runs the OnDestroy cleanup first, which nulls Instance,
	/// and then sets the flag, so the next real OnDestroy returns early once and resets it.
	/// </summary>
	private static bool bSkipDestruction;

	public void EmulateDestruction()
	{
		Instance.OnDestroy();
		bSkipDestruction = true;
	}

    void Awake()
    {
        rewardButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractEquipmentRewardButton", typeof(GameObject));
        largeRewardButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractSimpleRewardButton", typeof(GameObject));

        GameObject tabButtonObject = (GameObject)Resources.Load("Prefabs/UI/Fitting/CategoryButton", typeof(GameObject));

        if (rewardButtonPrefab == null || largeRewardButtonPrefab == null || tabButtonObject == null)
        {
            Log.Print("One of task window prefabs was not found!");
        }

        QuestName.Initialize();
        QuestDescription.Initialize();
        TipHeaderLabel.Initialize();
        TipLabel.Initialize();

        // These offsets are taken from the untouched prefab. yTipHeaderOffset adds the current
        // description height, so when UpdateQuestInfo later subtracts the live height, the gap
        // under the description stays the same. For example, a description that grows by 40 units
        // moves the tip header down by 40.
        yDefaultFramesOffset = StartButton.cachedTransform.localPosition.y - LeftStartButtonLine.cachedTransform.localPosition.y;
        yTipHeaderOffset = TipHeaderLabel.cachedTransform.localPosition.y - QuestDescription.cachedTransform.localPosition.y + UITools.getLabelHeight(QuestDescription);
        yTipOffset = TipLabel.cachedTransform.localPosition.y - TipHeaderLabel.cachedTransform.localPosition.y;

        HeaderLabel.text = Localization.Instance.Get("Tasks.Title");
        AwardsLabel.text = Localization.Instance.Get("QuestWindow.Awards");
        GoalsLabel.text = Localization.Instance.Get("QuestWindow.Goals");

        defaultLeftFrameWidth = LeftFrame.cachedTransform.localScale.x;
        defaultRightFrameWidth = RightFrame.cachedTransform.localScale.x;
        xDefaultRewardsTablePos = RewardsTable.cachedTransform.localPosition.x;

        OverlayCamera = GetComponentInChildren<UICamera>();
        Panel = GetComponent<UIPanel>();
        OverlayPanel = OverlayCamera.GetComponent<UIPanel>();

        // The Humans tab is never disabled here.
        HumansCategoryButton = addCategoryButton(Localization.Instance.Get("Global.Humans"), _humanCtgIconStandard, _humanCtgIconChecked, tabButtonObject);
        GeredoCategoryButton = addCategoryButton(Localization.Instance.Get("Global.Geredo"), _geredoCtgIconStandard, _geredoCtgIconChecked, tabButtonObject);
        AuryCategoryButton = addCategoryButton(Localization.Instance.Get("Global.Aury"), _auryCtgIconStandard, _auryCtgIconChecked, tabButtonObject);
        ContractsCategoryButton = addCategoryButton(Localization.Instance.Get("Tasks.PlotContracts"), _adventureCtgIconStandard, _adventureCtgIconChecked, tabButtonObject);

        // A race tab is disabled when NextChronicleQuest has no key for that race. The contracts
        // tab is disabled when there are no adventure chronicles. A click on a disabled tab only
        // shows a warning.
        GeredoCategoryButton.Disabled = !EventsManager.S.NextChronicleQuest.ContainsKey(Races.Geredo);
        AuryCategoryButton.Disabled = !EventsManager.S.NextChronicleQuest.ContainsKey(Races.Aury);
        ContractsCategoryButton.Disabled = EventsManager.S.Contracts.AdventureChronicles.Count() == 0;

        if (GeredoCategoryButton.Disabled)
        {
            GeredoCategoryButton.onDisabledClick = (b) => { UIGlobal.ShowMessageBoxWithOkButton("Global.Warning", "ChroniclesWindow.GeredoTabBlocked"); };
        }

        if (AuryCategoryButton.Disabled)
        {
            AuryCategoryButton.onDisabledClick = (b) => { UIGlobal.ShowMessageBoxWithOkButton("Global.Warning", "ChroniclesWindow.AuryTabBlocked"); };
        }

        if (ContractsCategoryButton.Disabled)
        {
            ContractsCategoryButton.onDisabledClick = (b) => { UIGlobal.ShowMessageBoxWithOkButton("Global.Warning", "ChroniclesWindow.AdventuresUnavailable"); };
        }

        // The table is laid out once with all four tabs, and its height repositioning is then
        // switched off.
        CategoriesTable.ForceReposition();
        CategoriesTable.DisableHeightReposition = true;

        // Defaults to the contracts tab with the Human race. This stays in force when
        // RequestedContract is set, when RequestedAdventureChronicleID is non-zero, or when no
        // race has a next quest.
        UICheckedImageButton currentCategory = ContractsCategoryButton;
        Races newRace = Races.Human;

		RequestedLastViewChronicleID = 0;
		if(RequestedContract == null)
		{
			if(RequestedRace != null)
			{
				newRace = RequestedRace.Value;
				switch (newRace)
				{
					case Races.Human:
						currentCategory = HumansCategoryButton;
						break;

					case Races.Geredo:
						currentCategory = GeredoCategoryButton;
						break;

					case Races.Aury:
						currentCategory = AuryCategoryButton;
						break;
				}
				RequestedRace = null;
			}
			else if (RequestedAdventureChronicleID == 0)
			{
				// With no saved view, the Aury, Geredo and Human checks each overwrite the
				// previous result. Human therefore wins over Geredo, and Geredo over Aury, among
				// races whose next quest is not -1.
				if (EventsManager.S.LastViewChronicleID == null)
				{
					if (EventsManager.S.NextChronicleQuest.ContainsKey(Races.Aury) &&
						 EventsManager.S.NextChronicleQuest[Races.Aury] != -1)
					{
						currentCategory = AuryCategoryButton;
						newRace = Races.Aury;
					}

					if (EventsManager.S.NextChronicleQuest.ContainsKey(Races.Geredo) &&
						 EventsManager.S.NextChronicleQuest[Races.Geredo] != -1)
					{
						currentCategory = GeredoCategoryButton;
						newRace = Races.Geredo;
					}

					if (EventsManager.S.NextChronicleQuest.ContainsKey(Races.Human) &&
						 EventsManager.S.NextChronicleQuest[Races.Human] != -1)
					{
						currentCategory = HumansCategoryButton;
						newRace = Races.Human;
					}
				}

				else
				{
					// The indices 0 to 3 match what UpdateQuestInfo saves. Any other value keeps
					// the contracts default. The contracts case keeps Human as the race.
					switch (EventsManager.S.LastViewTabIndex)
					{
						case 0:
							currentCategory = HumansCategoryButton;
							newRace = Races.Human;
							break;

						case 1:
							currentCategory = GeredoCategoryButton;
							newRace = Races.Geredo;
							break;

						case 2:
							currentCategory = AuryCategoryButton;
							newRace = Races.Aury;
							break;

						case 3:
							currentCategory = ContractsCategoryButton;
							break;
					}
					RequestedLastViewChronicleID = EventsManager.S.LastViewChronicleID.Value;
				}
			}
		}

        currentCategory.Checked = true;
        currentCategory.skipAnimation();
        // Writes the field directly. The list is built later in Start, once the prefab is loaded.
        currentRace = newRace;
        bContractsMode = (currentCategory == ContractsCategoryButton);
    }

	void Start()
	{
		GameObject questListObject = (GameObject)Resources.Load("Prefabs/UI/Tasks/QuestListItem", typeof(GameObject));
		GameObject questTaskObject = (GameObject)Resources.Load("Prefabs/UI/Tasks/QuestTask", typeof(GameObject));

		if (questListObject == null || questTaskObject == null)
		{
			Log.Print("One of task window prefabs was not found!");
		}

		QuestsList.Initialize(questListObject, 10);

		CloseButton.onClick = (button) => { closeWindow(); };

		StartButton.SetText(Localization.Instance.Get("Tasks.Start"));
		StartButton.onClick = onStartButtonClick;
		DebugQuestFinishButton.Visible = false;

        // Portraits stay hidden until a selection loads them through UpdateImages.
        if (Preload)
        {
		    PersonaBackgroundImage.Visible = false;
		    PersonaImage.Visible = false;
        }

		updateFrames();

		updateQuestsList();

		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);

        // A preloaded window finishes its layout and then hides itself and unloads its task icons
        // until it is opened.
        if (Preload)
        {
            switchVisibility();

            UITexturesManager.UnloadTexture(FirstTask.IconTexture);
            UITexturesManager.UnloadTexture(SecondTask.IconTexture);
        }

        bInitialized = true;
	}

	UICheckedImageButton addCategoryButton(string text, string iconName, string checkedIconName, GameObject prefab)
	{
		UICheckedImageButton button = UITools.AddUIObject<UICheckedImageButton>(CategoriesTable.gameObject, prefab);

        Useful.SetLayerRecursively(button.gameObject, CategoriesTable.gameObject.layer);
        // Sprite slots on layer 1: the normal name twice, the disabled sprite, then the checked
        // name twice. updateAdventureIconHelper passes the same order, so icon swaps keep the
        // disabled sprite.
        button.SetLayerSprite(1, iconName, iconName, "Category_disabled", checkedIconName, checkedIconName);
        button.SetText(text);
        button.onClick = onCategoryButtonClick;

        return button;
	}

	void onCategoryButtonClick(UIComplexImageButton button)
	{
		// bContractsMode is set before CurrentRace because the setter rebuilds the list from it.
		// The contracts tab runs with the Human race. Buttons that match none of the four are
		// ignored.
		if (button == HumansCategoryButton)
		{
			bContractsMode = false;
			CurrentRace = Races.Human;
		}
		else if (button == GeredoCategoryButton)
		{
			bContractsMode = false;
			CurrentRace = Races.Geredo;
		}
		else if (button == AuryCategoryButton)
		{
			bContractsMode = false;
			CurrentRace = Races.Aury;
		}
		else if (button == ContractsCategoryButton)
		{
			bContractsMode = true;
			CurrentRace = Races.Human;
		}
	}

	void onStartButtonClick(UIComplexImageButton button)
	{
		int eventId = 0;
		GameEventStaticInfo currentQuest = null;

		// On the contracts tab, a row with a quest takes that contract. A row without one (a
		// chronicle header or the placeholder child) removes the chronicle from the not-started
		// set and takes its first adventure contract; First throws if the chronicle has none.
		if (bContractsMode)
		{
			UITaskItemData selectedData = QuestsList.SelectedListItem as UITaskItemData;
			if (selectedData != null)
			{
                if (selectedData.Quest != null)
                {
                    eventId = selectedData.Quest.ID;
                    currentQuest = EditorParsedData.S.GameEvents[eventId];
                    EventsManager.S.Contracts.TakeContract(currentQuest);
                }
                else
                {
                    EventsManager.S.Contracts.NotStartedAdventureChronicles.Remove(selectedData.ChronicleInfo.ID);
                    eventId = EventsManager.S.Contracts.AdventureContracts.First(c => c.ChronicleID == selectedData.ChronicleInfo.ID).ID;
                    currentQuest = EditorParsedData.S.GameEvents[eventId];
                    EventsManager.S.Contracts.TakeContract(currentQuest);
                }
			}
			else
			{
				Log.PrintError("Tasks window logic failure");
				return;
			}
		}
		else
		{
			// On a race tab, the race's next chronicle quest is started, reported to stats and
			// marked as started, which clears that race's "not started" tab icon.
			eventId = EventsManager.S.NextChronicleQuest[currentRace];
			currentQuest = EditorParsedData.S.GameEvents[eventId];

			SocialStats.S.ReportDataChronicleGet(currentQuest.ChronicleID.Value, PlayerContext.S.Level, (int) currentRace);

			EventsManager.S.IsChronicleStarted[currentRace] = true;
		}

		EventsManager.S.LaunchEvent(eventId);

		UIGlobalMenu.Instance.UpdateNewChroniclesCount();

		// The row just started is shown as active right away, before the transition or the list
		// rebuild.
		QuestsList.SelectedListItem.As<UITaskItemData>().Mode = UITaskButton.Modes.ACTIVE_QUEST;
		QuestsList.UpdateItem(QuestsList.SelectedListItem);

		StartButton.Visible = false;
		LeftStartButtonLine.Visible = false;
		RightStartButtonLine.Visible = false;

		// Для квестов допускаются два варианта показа диалога:
		// 1. В гильдии
		// 2. На заставке фритайма, если все персонажи из диалога оказались в инициализированном списке TradingWindow
		bool hasDialog = currentQuest.Dialogue != null && currentQuest.Dialogue.Phrases.Count > 0;

		// If the dialog can play, the window closes through the transition. Otherwise the list is
		// rebuilt in place so the new state shows.
		if (hasDialog && (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace || 
			(PlayerContext.S.CurrentScreen == GameScreen.Station && currentQuest.Dialogue.Phrases.All(a => TradingWindow.Instance.StationNPCs.Contains(a.Character)))))
		{
			UITransitionManager.Instance.StartTransition<TasksWindow>(false);
		}
		else
		{
			updateQuestsList();
		}
	}

	void updateFrames()
	{
		float categoryButtonWidth = HumansCategoryButton.BoxCollision.size.x;

		// The multiplier is the selected tab's position: Human 0, Geredo 1, Aury 2, Contracts 3.
		// Contracts mode always runs with Human, so the race checks never override the 3.
		int multiplier = bContractsMode ? 3 : 0;

		if (CurrentRace == Races.Geredo)
		{
			multiplier = 1;
		}
		else if (CurrentRace == Races.Aury)
		{
			multiplier = 2;
		}

		// The left frame grows by as much as the right one shrinks, so the seam sits under the
		// selected tab. With a button width of 100 and padding of 10, the Aury tab widens the left
		// frame by 220 and narrows the right one by 220.
		UITools.SetScaleX(LeftFrame.cachedTransform, defaultLeftFrameWidth + multiplier * (categoryButtonWidth + CategoriesTable.padding.x));
		UITools.SetScaleX(RightFrame.cachedTransform, defaultRightFrameWidth - multiplier * (categoryButtonWidth + CategoriesTable.padding.x));

		LeftFrame.UpdateOnce = true;
		RightFrame.UpdateOnce = true;
	}

	public void RefreshTasks()
	{
		UpdateQuestInfo();
	}

	void updateAdventureIconHelper(UIComplexImageButton button, string standardSprite, string checkedSprite)
	{
		button.SetLayerSprite(1, standardSprite, standardSprite, "Category_disabled", checkedSprite, checkedSprite);
	}

	void updateAdventureIcon()
	{
		// Returns early until Awake has created all four tabs.
		if (ContractsCategoryButton == null ||
			HumansCategoryButton == null ||
			GeredoCategoryButton == null ||
			AuryCategoryButton == null)
		{
			return;
		}

		bool[] hasIcon = new bool[4];

		// A race is flagged when it has an unseen active chronicle quest at the Tasks stage, or a
		// chronicle not yet started, and it also has a next quest that is not -1. The break after
		// the switch leaves the loop, so at most one race tab is flagged, checked in the order
		// Human, Geredo, Aury.
		foreach (Races race in new Races[] { Races.Human, Races.Geredo, Races.Aury })
		{
			if (EventsManager.S.ActiveEvents.OfType<ChronicleQuestGameEvent>()
										    .Count(a => a.I.ChronicleID.HasValue &&
													(EditorParsedData.S.Chronicles[a.I.ChronicleID.Value].Race == race && a.Stage == ChronicleQuestGameEvent.Stages.Tasks &&
													!a.WasSeenInTasksWindow)) > 0 ||
			    (EventsManager.S.IsChronicleStarted.ContainsKey(race) && !EventsManager.S.IsChronicleStarted[race]))
			{
				if (EventsManager.S.NextChronicleQuest.ContainsKey(race) && EventsManager.S.NextChronicleQuest[race] != -1)
				{
					switch (race)
					{
						case Races.Human:
							hasIcon[0] = true;
							break;

                        case Races.Geredo:
						    hasIcon[1] = true;
						    break;

						case Races.Aury:
							hasIcon[2] = true;
							break;
					}
					break;
				}
			}
		}

		// The contracts tab is flagged when an adventure chronicle is not started yet, or when an
		// adventure contract's dialog has played but the contract has not been seen in this
		// window.
		int newAdventures = EventsManager.S.ActiveEvents.OfType<ContractGameEvent>().Count(a => a.WasDialogPlayed && !a.WasSeenInTasksWindow && a.I.IsAdventureContract);

		if (EventsManager.S.Contracts.NotStartedAdventureChronicles.Count() > 0 ||
		    newAdventures > 0)
	    {
		    hasIcon[3] = true;
	    }

		// A flagged tab shows the exclamation sprite in both the normal and the checked state. The
		// others get their own icons back.
		if (hasIcon[0])
		{
			updateAdventureIconHelper(HumansCategoryButton, _exclamationCtgIcon, _exclamationCtgIcon);
		}
		else
		{
			updateAdventureIconHelper(HumansCategoryButton, _humanCtgIconStandard, _humanCtgIconChecked);
		}

		if (hasIcon[1])
		{
			updateAdventureIconHelper(GeredoCategoryButton, _exclamationCtgIcon, _exclamationCtgIcon);
		}
		else
		{
			updateAdventureIconHelper(GeredoCategoryButton, _geredoCtgIconStandard, _geredoCtgIconChecked);
		}

		if (hasIcon[2])
		{
			updateAdventureIconHelper(AuryCategoryButton, _exclamationCtgIcon, _exclamationCtgIcon);
		}
		else
		{
			updateAdventureIconHelper(AuryCategoryButton, _auryCtgIconStandard, _auryCtgIconChecked);
		}

		// Штатная иконка с кнопки приключения и квесты
		if (hasIcon[3])
		{
			updateAdventureIconHelper(ContractsCategoryButton, _exclamationCtgIcon, _exclamationCtgIcon);
		}
		else
		{
			updateAdventureIconHelper(ContractsCategoryButton, _adventureCtgIconStandard, _adventureCtgIconChecked);
		}
	}

	public void updateQuestsList()
	{
		// The list is locked while it is rebuilt, and the selection is cleared before the new rows
		// are added.
		QuestsList.Lock();
		QuestsList.ClearAll();
		QuestsList.ResetScrolling();
		QuestsList.SelectedListItem = null;

		// Contracts mode uses -1 for "no next quest", which makes nextChronicleId null, so no
		// contract row can match it.
		int nextEventId = bContractsMode ? -1 : EventsManager.S.NextChronicleQuest[CurrentRace];
		int? nextChronicleId = nextEventId == -1 ? (int?)null : EditorParsedData.S.GameEventLaunchInfos[nextEventId].ChronicleID;

		UIVirtualListItemData lastExpandedItem = null;
		bool bNoCompletedQuests = false;/// не все квесты легенды пройдены
		int chronicleIndex = 0;

		IEnumerable<ChronicleInfo> chroniclesList;

		if (bContractsMode)
		{
			chroniclesList = EventsManager.S.Contracts.AdventureChronicles;
		}
		else
		{
			chroniclesList = ChronicleInfo.ChroniclesOrdered[currentRace].Select(a => EditorParsedData.S.Chronicles[a]);
		}

		foreach (ChronicleInfo chEventID in chroniclesList)
		{
            UITaskItemData itemData = new UITaskItemData();

            itemData.ID = chEventID;

			itemData.ChronicleInfo = chEventID;
			itemData.Owner = QuestsList;
			itemData.ChronicleIndex = chronicleIndex;

			// Race tabs: rows before the chronicle holding the next quest are completed, that
			// chronicle is new, and every later row is unavailable, because bNoCompletedQuests
			// stays true. With chronicles A, B, C and the next quest in B, you get A completed, B
			// new, C unavailable. With no next quest, all rows are completed.
			if (DebugAllQuestsUnlocked)
			{
				itemData.Mode = UITaskButton.Modes.COMPLETED_QUEST;
			}
			else if (bContractsMode)
			{
				if (EventsManager.S.Contracts.NotStartedAdventureChronicles.Contains(chEventID.ID))
				{
					itemData.Mode = UITaskButton.Modes.NEW_QUEST;
				}
				else
				{
					itemData.Mode = UITaskButton.Modes.ACTIVE_QUEST;
				}
			}
			else if (chEventID.ID == nextChronicleId)
			{
				itemData.Mode = UITaskButton.Modes.NEW_QUEST;
				bNoCompletedQuests = !bContractsMode;///не для контрактов понимаем что текущая легенда не начата
			}
			else if (bNoCompletedQuests)
			{
				itemData.Mode = UITaskButton.Modes.UNAVAILABLE_QUEST;
			}
			else
			{
				itemData.Mode = UITaskButton.Modes.COMPLETED_QUEST;
			}
			bool requestedChildFound = false;

			IEnumerable<GameEventLaunchInfo> quests;

			bool allChildrenCompleted = true;
			bool allChildrenNotStarted = true;

			// A chronicle that is not started gets no children, and both flags are false, so it
			// stays NEW with no placeholder.
			if (bContractsMode)
			{
				if(EventsManager.S.Contracts.NotStartedAdventureChronicles.Contains(chEventID.ID))
				{
					quests = Enumerable.Empty<GameEventLaunchInfo>();
					allChildrenCompleted = false;
					allChildrenNotStarted = false;
				}
				else
				{
					quests = chEventID.OrderedQuestList.Select(qid => EditorParsedData.S.GameEventLaunchInfos[qid]);
				}
			}
			else
			{
				quests = from id in chEventID.OrderedQuestList
						 let quest = EditorParsedData.S.GameEventLaunchInfos[id]
						 where quest.Type == GameEventType.Quest
						 select quest;
			}

			foreach (GameEventLaunchInfo quest in quests)
			{
				bool bQuestCompleted = false;

				// Contracts: children are added while each quest is completed or active, and the
				// first quest that is neither ends the list without being added. A started
				// chronicle whose first quest is neither keeps allChildrenNotStarted true and gets
				// a placeholder below.
				if (bContractsMode)
				{
					bQuestCompleted = EventsManager.S.Opt.CompletedEventIDs.Contains(quest.ID);

					if (!bQuestCompleted)
					{
						allChildrenCompleted = false;
					}
					if(EventsManager.S.Opt.ActiveEventIDs.Contains(quest.ID))
					{
						allChildrenNotStarted = false;
					}
					if(!bQuestCompleted && !EventsManager.S.Opt.ActiveEventIDs.Contains(quest.ID))
					{
						break;
					}
				}
				else
				{
					// Race tabs list only Quest-type events. They stop at the first one that is
					// neither completed nor a live event at the Tasks stage, so the in-progress
					// quest is the last child.
					bQuestCompleted = EventsManager.S.Opt.CompletedEventIDs.Contains(quest.ID);

					ChronicleQuestGameEvent tempQuest = (ChronicleQuestGameEvent)EventsManager.S.ActiveEvents.FirstOrDefault(a => a.TemplateID == quest.ID);

					if (!bQuestCompleted && !DebugAllQuestsUnlocked && (tempQuest == null || tempQuest.Stage != ChronicleQuestGameEvent.Stages.Tasks))
					{
						break;
					}
				}

                UITaskItemData childData = new UITaskItemData();

                childData.ID = quest;

                childData.ChronicleInfo = chEventID;
				childData.Quest = quest;
				childData.Race = currentRace;
				childData.Owner = QuestsList;
				childData.IsQuestCompleted = bQuestCompleted;

				itemData.Children.Add(childData);

				if (RequestedContract != null && RequestedContract.TemplateID == quest.ID)
				{
					requestedChildFound = true;
				}
			}
			// Requested or last-viewed chronicles count as matches, and a later match overrides an
			// earlier selection.
			if (RequestedAdventureChronicleID == chEventID.ID || RequestedLastViewChronicleID == chEventID.ID)
			{
				requestedChildFound = true;
			}

			// A started chronicle with no quests listed keeps allChildrenCompleted true, so it is
			// marked completed and gets no placeholder.
			if(allChildrenCompleted)
			{
				allChildrenNotStarted = false;
			}
			if(bContractsMode && allChildrenNotStarted)
			{
                UITaskItemData fakeChildData = new UITaskItemData();

                // The placeholder uses itself as its ID, so it never equals another row's ID.
                fakeChildData.ID = fakeChildData;

                fakeChildData.ChronicleInfo = chEventID;
				fakeChildData.Quest = null;
				fakeChildData.IsFake = true;
				fakeChildData.Owner = QuestsList;

				itemData.Children.Add(fakeChildData);
			}
			if (bContractsMode && allChildrenCompleted)
			{
				itemData.Mode = UITaskButton.Modes.COMPLETED_QUEST;
			}
			QuestsList.Add(itemData);

			// Without a requested contract, the first NEW or ACTIVE row wins. A requested match is
			// selected even if another row was already chosen.
			if ((RequestedContract == null && QuestsList.SelectedListItem == null &&
				(itemData.Mode == UITaskButton.Modes.NEW_QUEST || itemData.Mode == UITaskButton.Modes.ACTIVE_QUEST)) ||
				requestedChildFound)
			{
				QuestsList.SelectedListItem = itemData;
				itemData.UpdateSelection = true;
			}

			// Если не найдено "текущее" приключение, помечаем последнее (из, видимых)
			if (lastExpandedItem == null)
			{
				if (itemData.Mode == UITaskButton.Modes.NEW_QUEST || itemData.Mode == UITaskButton.Modes.ACTIVE_QUEST)
				{
					// выделяем квест перед следующим приключением, если не первое
					lastExpandedItem = QuestsList.Items > 1 ? QuestsList.GetItemByIndex(QuestsList.Items - 2) : itemData;
				}
			}

			chronicleIndex++;
		}

		// Fallback: the first row is selected when nothing matched.
		if (RequestedContract == null && QuestsList.SelectedListItem == null && QuestsList.Items > 0)
		{
			QuestsList.SelectedListItem = QuestsList.GetItemByIndex(0);
			var selectedData = (UITaskItemData)QuestsList.SelectedListItem;

			selectedData.UpdateSelection = true;
		}

		if (lastExpandedItem == null && QuestsList.Items > 0)
		{
			lastExpandedItem = QuestsList.GetItemByIndex(0);
		}

		// Unlocked before expanding, so the expanded children are added to a list that is live
		// again.
		QuestsList.Unlock();

		if (QuestsList.SelectedListItem != null)
		{
			UITaskItemData selectedData = (UITaskItemData)QuestsList.SelectedListItem;

			// An adventure request scrolls straight to the selected chronicle without expanding
			// it.
			if(RequestedAdventureChronicleID != 0)
			{
				lastExpandedItem = QuestsList.SelectedListItem;
			}
			else
			{
				bool bAllQuestsCompleted = true;
				for (int i = 0; i < selectedData.Children.size; i++)
				{
					UITaskItemData children = selectedData.Children.buffer[i];

					if (!children.IsQuestCompleted)
					{
						bAllQuestsCompleted = false;

						break;
					}
				}

				// Only a chronicle with at least one unfinished child is expanded. One with no
				// children counts as all completed and stays collapsed.
				if (!bAllQuestsCompleted)
				{
					selectedData.ExpandOrCollapse();

					if (selectedData.Children.size > 0)
					{
						if (QuestsList.SelectedListItem != null && QuestsList.SelectedListItem.cachedButton != null)
						{
							var button = (UICheckedImageButton)QuestsList.SelectedListItem.cachedButton;

							// The header button is unchecked so that only the selected child looks
							// selected.
							button.Checked = false;
							button.skipAnimation();
						}

						if (RequestedContract != null)
						{
							for (int i = 0; i < selectedData.Children.size; i++)
							{
								UITaskItemData children = selectedData.Children.buffer[i];

								if (children.Quest.ID == RequestedContract.TemplateID)
								{
									QuestsList.SelectedListItem = children;
									children.UpdateSelection = true;
									QuestsList.UpdateItem(children);

									lastExpandedItem = children;

									break;
								}
							}
						}
						else
						{
							// The last real child is selected, skipping a trailing placeholder,
							// and the scroll target is the child above it. Children q1, q2,
							// placeholder select q2 and scroll to q1. A lone q1 selects q1 and
							// scrolls to the header.
							UITaskItemData item = selectedData.Children.buffer[selectedData.Children.size - 1];

							bool hasSubustrate = false;
							if (item.IsFake && selectedData.Children.size >1)
							{
								item = selectedData.Children.buffer[selectedData.Children.size - 2];
								hasSubustrate = true;
							}

							QuestsList.SelectedListItem = item;
							item.UpdateSelection = true;
							QuestsList.UpdateItem(item);

							if (hasSubustrate && selectedData.Children.size > 2)
							{
								lastExpandedItem = selectedData.Children.buffer[selectedData.Children.size - 3];
							}
							else if (selectedData.Children.size > 1)
							{
								lastExpandedItem = selectedData.Children.buffer[selectedData.Children.size - 2];
							}
							else
							{
								lastExpandedItem = selectedData;
							}
						}
					}
				}
				else if(RequestedLastViewChronicleID != 0)
				{
					lastExpandedItem = QuestsList.SelectedListItem;
				}
			}
		}

		// All button animations are skipped, so the rebuilt list appears in its final state.
		QuestsList.ScrollToItem(lastExpandedItem, false, false);

		for (int i = 0; i < QuestsList.ButtonsList.size; i++)
		{
			QuestsList.ButtonsList.buffer[i].skipAnimation();
		}

		// The contract request is used up after one rebuild. Tab icons are refreshed from the new
		// state.
		RequestedContract = null;
		updateAdventureIcon();
	}

	public void UpdateQuestInfo()
	{
		ArrowGuide.S.HideIdleArrow(true);


		if (prevTask != null)
		{
			EditorParsedData.S.GameEvents.Remove(prevTask.ID);
		}

		UITaskItemData selectedData = QuestsList.SelectedListItem as UITaskItemData;

		// With no chronicle row selected, the panel keeps its previous contents.
		if(selectedData == null || selectedData.ChronicleInfo == null)
		{
			return;
		}

		NPCStaticInfo npc = null;
		int nextEventId = -1;

		// The tab index saved here is the one Awake reads back to reopen on the same tab.
		if (bContractsMode)
		{
			nextEventId = selectedData.Quest != null ? selectedData.Quest.ID : -1;
			EventsManager.S.LastViewTabIndex = 3;
		}
		else
		{
			nextEventId = EventsManager.S.NextChronicleQuest[currentRace];
			switch (currentRace)
			{
				case Races.Human:
					EventsManager.S.LastViewTabIndex = 0;
					break;
				case Races.Geredo:
					EventsManager.S.LastViewTabIndex = 1;
					break;
				case Races.Aury:
					EventsManager.S.LastViewTabIndex = 2;
					break;
			}
		}
			
		GameEventStaticInfo nextEvent = (nextEventId == -1) ? null : EditorParsedData.S.GameEvents[        nextEventId];

		// The NPC comes from the next event when it belongs to the selected chronicle. Otherwise
		// it comes from the chronicle's own NPC; an ID of 0 leaves the name blank.
		if (nextEvent != null && nextEvent.ChronicleID == selectedData.ChronicleInfo.ID)
		{
			npc = nextEvent.QuestNPC;
		}
		else if(selectedData.ChronicleInfo.QuestNPCID != 0)
		{
			npc = EditorParsedData.S.NPCs[selectedData.ChronicleInfo.QuestNPCID];
		}

		NPCNameLabel.text = npc == null ? string.Empty : npc.Name;

		clearRewards();

		// A row without a quest is either a chronicle header or the placeholder child, and it gets
		// the preview layout.
		bool bIsAvailableQuest = selectedData.Quest == null; // только для заставки

		GameEventStaticInfo nextTask = selectedData.Quest != null ? EditorParsedData.S.GameEvents[selectedData.Quest.ID] : null;
		prevTask = nextTask;

		// The start button appears only on a row that has no children, such as a chronicle that is
		// not started or the placeholder.
		StartButton.Visible = bIsAvailableQuest && selectedData.Children.size == 0;

		LeftStartButtonLine.Visible = StartButton.Visible;
		RightStartButtonLine.Visible = StartButton.Visible;

		TasksProgress.Visible = !bIsAvailableQuest;
		TasksOverlay.Visible = !bIsAvailableQuest;

		GoalsLabel.Visible = !bIsAvailableQuest;
		TipHeaderLabel.Visible = !bIsAvailableQuest;
		TipLabel.Visible = !bIsAvailableQuest;

		// превью
		if (bIsAvailableQuest)
		{
			if (bContractsMode && selectedData.Quest != null)
			{
				QuestName.text = selectedData.Quest.Name;
				QuestDescription.text = nextTask.QuestDescription;
			}
			else
			{
				QuestName.text = selectedData.ChronicleInfo.Name;
				QuestDescription.text = selectedData.ChronicleInfo.Description ?? string.Empty;
			}

			// The button goes below the bottom of the description, by half its height plus
			// yStartButtonOffset. It is rounded and then bumped to an even value: -137 becomes
			// -136.
			float startButtonPos = Mathf.Round(QuestDescription.cachedTransform.localPosition.y - UITools.getLabelHeight(QuestDescription) - StartButton.BoxCollision.size.y * 0.5f - yStartButtonOffset);
			if (startButtonPos % 2 != 0)
			{
				startButtonPos++;
			}

			UITools.RepositionY(StartButton.cachedTransform, startButtonPos);
			UITools.RepositionY(LeftStartButtonLine.cachedTransform, startButtonPos - yDefaultFramesOffset);
			UITools.RepositionY(RightStartButtonLine.cachedTransform, startButtonPos - yDefaultFramesOffset);

			LeftStartButtonLine.UpdateOnce = true;
			RightStartButtonLine.UpdateOnce = true;

			FirstTask.Visible = false;
			SecondTask.Visible = false;

			if (selectedData.ChronicleInfo.Reward != null)
			{
				addRewards(RewardsTable, selectedData.ChronicleInfo.Reward.Rewards);
				addItemRewards(RewardsTable, selectedData.ChronicleInfo.Reward.Rewards);
			}

			// Saved so that Awake can restore this chronicle on the next opening.
			EventsManager.S.LastViewChronicleID = selectedData.ChronicleInfo.ID;
			
		}
		else // показ задач 
		{
			QuestName.text = selectedData.Quest.Name;

			QuestDescription.text = nextTask.QuestDescription;

			// A hint is shown only for an unfinished quest that has one.
			bool bShowHint = !selectedData.IsQuestCompleted && nextTask.QuestHint != null;
			
			TipHeaderLabel.text = bShowHint ? Localization.Instance.Get("TaskInfoWindow.Hint") : string.Empty;
			TipLabel.text = bShowHint ? nextTask.QuestHint : string.Empty;

			if (bShowHint)
			{
				// Keeps the tip block at a fixed gap under the description's current height, using
				// the offsets measured in Awake.
				UITools.RepositionY(TipHeaderLabel.cachedTransform, QuestDescription.cachedTransform.localPosition.y - UITools.getLabelHeight(QuestDescription) + yTipHeaderOffset);
				UITools.RepositionY(TipLabel.cachedTransform, TipHeaderLabel.cachedTransform.localPosition.y + yTipOffset);

				TipHeaderLabel.UpdateOnce = true;
				TipLabel.UpdateOnce = true;
			}

			GameEvent tempQuest = EventsManager.S.ActiveEvents.FirstOrDefault(a => a.TemplateID == ((UITaskItemData)QuestsList.SelectedListItem).Quest.ID);

			if (tempQuest == null)
			{
				if (bContractsMode)
				{
					tempQuest = TempSelectedGameEvent = new ContractGameEvent(((UITaskItemData)QuestsList.SelectedListItem).Quest.ID);
				}
				else
				{
					tempQuest = TempSelectedGameEvent = new ChronicleQuestGameEvent(((UITaskItemData)QuestsList.SelectedListItem).Quest.ID);
				}

				if (!bContractsMode || EventsManager.S.Opt.CompletedEventIDs.Contains(tempQuest.TemplateID))
				{
					foreach (Events.TaskProgress t in tempQuest.TaskProgress)
					{
						t.ForceCompletionForDebugPurposes();
					}
				}
			}
			else
			{
				// Marking the live event as seen clears its contribution to the exclamation icons
				// in updateAdventureIcon.
				tempQuest.WasSeenInTasksWindow = true;
			}

			npc = tempQuest.I.QuestNPC;

			NPCNameLabel.text = npc == null ? string.Empty : npc.Name;

			int completedTasksCount = 0;
			// Two task slots are available. Slot i shows task i when it exists and is hidden
			// otherwise.
			for (int i = 0; i < 2; i++)
			{
				QuestWindowTask task = i == 0 ? FirstTask : SecondTask;

				Events.TaskProgress taskProgress = tempQuest != null && i < tempQuest.TaskProgress.Count ? tempQuest.TaskProgress[i] : null;

				task.Visible = taskProgress != null;
                if (task.Visible)
                {
                    task.ShowButton.Clickable = true;
					task.SetDataInChroniclesWindow(nextTask, ((UITaskItemData)QuestsList.SelectedListItem).Race, bContractsMode ? i : 0);

                    if (taskProgress.IsCompleted)
                    {
                        completedTasksCount++;
                    }
                }
			}

			// The maximum is the total number of tasks. The value counts completed tasks among the
			// displayed slots.
			if (TasksProgress != null)
			{
				TasksProgress.MinValue = 0;
				TasksProgress.MaxValue = tempQuest != null ? tempQuest.TaskProgress.Count : 0;
				TasksProgress.Value = completedTasksCount;
			}


			if (tempQuest != null && tempQuest.I.Reward != null)
			{
				addRewards(RewardsTable, tempQuest.I.Reward.Rewards);
				addItemRewards(RewardsTable, tempQuest.I.Reward.Rewards);

				var contractTempQuest = tempQuest as ContractGameEvent;
				// A contract's fixed reward is generated once if it is missing, then listed after
				// the regular rewards.
				if (contractTempQuest != null && contractTempQuest.I.ContractFixedReward == null)
				{
					contractTempQuest.I.FixRewardForContract(false);
				}

				if (tempQuest.I.ContractFixedReward != null)
				{
                    addItemRewards(RewardsTable, tempQuest.I.ContractFixedReward.Select(ida => { return (Rewards.Reward)new Rewards.ItemReward(ida.ID, ida.Amount); }).ToList());
				}
			}

			EventsManager.S.LastViewChronicleID = selectedData.Quest.ChronicleID.Value;
		}

		// The rewards are centred on the x position saved in Awake.
		RewardsTable.Reposition();
		RewardsTable.CenterHorizontally(xDefaultRewardsTablePos);

        // With no NPC, the previous portrait stays in place.
        if (npc != null)
        {
			Instance.UpdateImages(npc.BackgroundImage, npc.FullLengthImage, npc.OffsetPersonaImage);
        }
	}

	private void switchVisibility()
	{
		// Every child of the window and of the overlay camera moves 9000 units along x. A child at
		// x = 120 moves to -8880 when hidden and back to 120 when shown.
		bVisible = !bVisible;

		Transform trans = transform;

		for (int i = 0; i < trans.childCount; i++)
		{
			Transform child = trans.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? 9000f : -9000f));
		}

		Transform transOverlay = OverlayCamera.transform;
		for (int i = 0; i < transOverlay.childCount; i++)
		{
			Transform child = transOverlay.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? 9000f : -9000f));
		}

		// The forced widget refresh is skipped before Start finishes.
		if (bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(trans);
			UITools.ForceAllWidgetsUpdate(transOverlay);
		}

		// When hidden, the overlay camera is switched off and both panels stop updating.
		UITools.SetCameraState(OverlayCamera, bVisible);
		Panel.DisableUpdates = !bVisible;
		OverlayPanel.DisableUpdates = !bVisible;
	}

    private void UpdateImages(string personaBackgroundName, string personaName, float offsetPersonaImage)
    {
        string path = "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/";

        UITexturesManager.LoadTexture(PersonaBackgroundImage, path, personaBackgroundName);
        // "Quest_unknown" is passed as the fallback for a missing portrait. The portrait's x is
        // 2048 plus the NPC's own offset.
        UITexturesManager.LoadTexture(PersonaImage, path, personaName, "Quest_unknown");
        UITexturesManager.SetPlatformScale(PersonaImage);
        UITools.RepositionX(PersonaImage.cachedTransform, 2048 + offsetPersonaImage);
        PersonaImage.UpdateOnce = true;
    }

	void OnDestroy()
	{
		// Returns once after EmulateDestruction, which has already done this cleanup.
		if (bSkipDestruction)
		{
			bSkipDestruction = false;
			return;
		}

		UITexturesManager.UnloadTexture(PersonaBackgroundImage);
		UITexturesManager.UnloadTexture(PersonaImage);

        UITexturesManager.UnloadTexture(FirstTask.IconTexture);
        UITexturesManager.UnloadTexture(SecondTask.IconTexture);

		ExpandedTask = null;

		Instance = null;
	}

	/// <summary>
	/// Returns the visible button of the first row whose quest ID matches, or null when there is
	/// none.
	/// </summary>
	public UIComplexImageButton GetTaskButton(int questId)
	{
		for (int i = 0; i < QuestsList.ItemsList.size; i++)
		{
			UITaskItemData task = QuestsList.ItemsList.buffer[i] as UITaskItemData;

			if (task.Quest != null && task.Quest.ID == questId && task.cachedButton.Visible)
			{
				return task.cachedButton;
			}
		}

		return null;
	}

    /// <summary>
    /// Closes through the same transition that starting a quest with a dialog uses, not by popping
    /// the window directly.
    /// </summary>
    void closeWindow()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<TasksWindow>(false);
    }
}
