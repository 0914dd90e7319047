/*
 * Shows a modal window for the static ComplexEvent, with its title, texts, a percentage progress
 * bar, one row per task and its rewards. AddToScene pushes the window and records Instance. Unity
 * then runs Start, which wires the buttons and fills the whole view once through UpdateData, and
 * Update refreshes the countdown every frame. Event must be set before the window opens, because
 * every stage reads it without a null check. RemoveFromScene grants an unclaimed reward for a
 * completed event and pops the window. OnDestroy releases the large textures and clears Instance.
 */
using System;
using System.Linq;
using UnityEngine;

public class EventsWindow : GameEventWindow
{
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    public UISprite ActionOverlay;
    public UISprite TimerIcon;
    public UILabel TitleLabel;
    public UILabel ProgressLabel;
    public UILabel TasksHeader;
    public UILabel AwardsHeader;
    public UILabel FirstTextBlock;
    public UILabel SecondTextBlock;
    public UILabel ActionLabel;
    public UILabel TimerLabel;
    public UILabel CongratulationsLabel;
    public UISlicedProgressBar ProgressBar;
    public UITable TasksTable;
    public UITexture BackgroundImage;
    public UITexture PersonaImage;
    public UITexture Shade;

    public Material[] ItemsMaterials;

    /// <summary>
    /// Set by AddToScene and cleared in OnDestroy; while it is non-null, AddToScene will not push a
    /// second copy.
    /// </summary>
    public static EventsWindow Instance { get; private set; }
    public static UITexture WindowShade { get { return Instance != null ? Instance.Shade : null; } }
    public static ComplexEvent Event { get; set; }

    public static void AddToScene()
    {
        if (Instance != null)
            return;
        Instance = WindowManager.PushWindow<EventsWindow>("Prefabs/UI/Events/EventsWindow", WindowManager.ShowFlags.Modal);
        UIGlobal.OnWindowOpened(Instance);
    }

    public static void RemoveFromScene()
    {
        // Does nothing, neither claiming nor popping, unless this window is the topmost one.
        if (!WindowManager.IsOnTop<EventsWindow>())
            return;
        // WasRewardTaken makes the claim happen at most once per event, however many times the
        // window is opened and closed.
        if(Event.IsCompleted && !Event.WasRewardTaken)
        {
            Event.WasRewardTaken = true;
            Event.I.Reward.Claim(Event);
            SaleActionsManager.S.CompleteActionOrComplexEvent(Event.TemplateID);
        }
        WindowManager.PopWindow<EventsWindow>();
        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
    }

    public static void ProcessBackButton()
    {
        // Assumes the window exists, since Instance is dereferenced directly.
        Instance.closeWindow();
    }

    /// <summary>
    /// The numeric values are used as the ActionButton phase: DEFAULT is 0 and GREEN is 1.
    /// </summary>
    private enum ActionButtonModes
    {
        DEFAULT,
        GREEN,
    }

    private void Start()
    {
        rewardButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractEquipmentRewardButton", typeof(GameObject));
        largeRewardButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractSimpleRewardButton", typeof(GameObject));
        // A missing prefab is only logged; setup continues.
        if (rewardButtonPrefab == null || largeRewardButtonPrefab == null)
            Log.Print("One of the events window prefabs was not found!");

        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath() + "/QuestNPC/",
            Event.I.BackgroundImageName, null);

        // Unlike the background, the persona passes a fallback texture name.
        UITexturesManager.LoadTexture(PersonaImage, "Textures/" + UIQuality.GetPath() + "/QuestNPC/",
          Event.I.PersonaImageName, "Quest_unknown");
        UITexturesManager.SetPlatformScale(PersonaImage);

        CloseButton.onClick = onCloseButtonClick;
        ActionButton.onClick = onActionButtonClick;
        TasksHeader.text = Localization.Instance.Get("EventsWindow.TasksHeader");
        AwardsHeader.text = Localization.Instance.Get("QuestWindow.Awards");
        ActionLabel.text = Localization.Instance.Get("Action.TimeLeft");
        CongratulationsLabel.text = Localization.Instance.Get("EventsWindow.Congratulations");

        // UpdateData appends task rows and rewards without clearing the tables, so it is called
        // only here.
        UpdateData();

        UIAnchor uiAnchor = GetComponent<UIAnchor>();
        uiAnchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
    }

    private void Update()
    {
        // A completed event hides the timer widgets in UpdateData, so the countdown is no longer
        // refreshed.
        if (CongratulationsLabel.Visible)
            return;
        TimeSpan tsTimeLeft = Event.I.TimeLine.TimeLeftTillEnd;
        // Clamps to zero, so an expired event shows zero time instead of a negative value.
        if (tsTimeLeft < TimeSpan.Zero)
            tsTimeLeft = TimeSpan.Zero;
        TimerLabel.text = UITools.BuildRemainingActionTime(tsTimeLeft);
    }

    private void UpdateData()
    {
        TitleLabel.text = Event.I.Name;
        FirstTextBlock.text = Event.I.Description;
        SecondTextBlock.text = Event.I.RewardDescription;
        ProgressBar.MinValue = 0f;
        ProgressBar.MaxValue = 100f;
        // Each count task adds its NeededCount and every other task adds 1; two count tasks
        // needing 10 and 5 plus one plain task give 16.
        int maxValue = Event.GameEvent.TaskProgress.OfType<Events.CountTaskProgress>().Sum(ctp => ctp.NeededCount) +
            Event.GameEvent.TaskProgress.Count(tp => !(tp is Events.CountTaskProgress));
        // Sums the current counts and adds 1 per completed plain task; counts 4 and 5 with the
        // plain task done give 10.
        int progressValue = Event.GameEvent.TaskProgress.OfType<Events.CountTaskProgress>().Sum(ctp => ctp.Count) +
            Event.GameEvent.TaskProgress.Count(tp => !(tp is Events.CountTaskProgress) && tp.IsCompleted);
        // Integer arithmetic truncates: 10 * 100 / 16 gives 62.
        ProgressBar.Value = progressValue * 100 / maxValue;
        ProgressLabel.text = (int)ProgressBar.Value + "%";

        GameObject eventTaskItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Events/EventTaskItem", typeof(GameObject));
        bool isCompleted = Event.IsCompleted;
        int taskCount = Event.GameEvent.TaskProgress.Count;
        for (int i = 0; i < taskCount; i++)
        {
            Events.TaskProgress tp = Event.GameEvent.TaskProgress[i];
            EventTaskItem UIEventTaskItem = UITools.AddUIObject<EventTaskItem>(TasksTable.gameObject, eventTaskItemPrefab);
            UIEventTaskItem.TaskProgress = tp;
            Useful.SetLayerRecursively(UIEventTaskItem.gameObject, TasksTable.gameObject.layer);
            // Materials are matched to tasks by position, so ItemsMaterials needs at least as many
            // entries as there are tasks.
            UIEventTaskItem.IconTexture.material = ItemsMaterials[i];
            bool isPersona = tp.I.IconBackgroundState == QuestWindowTask.IconBackgroundState.QUEST;
            UIEventTaskItem.PersonaTextureMode = isPersona;
            bool isLevel = tp.I.IconIsLevel;
            // Persona, level and ship icons are loaded as textures; any other task shows an atlas
            // sprite named by IconName.
            bool isTexture = isPersona || isLevel || tp.I.IconBackgroundState == QuestWindowTask.IconBackgroundState.SHIP;
            UIEventTaskItem.IconTexture.Visible = isTexture;
            UIEventTaskItem.Icon.Visible = !isTexture;
            if (isTexture)
            {
                // Level takes precedence over persona, and persona over ship, when choosing the
                // folder.
                string iconStartPath = isLevel ? "/Icons/Levels/" : (isPersona ? "/Icons/Personas/" : "/Icons/Ships/");
                string iconName = tp.I.IconName;
                // Persona icons fall back to the small unknown image, ship icons get no fallback,
                // and level icons use "noIcon".
                string iconErrorName = isPersona ? "Quest_Unknown_Small" : 
                    ((tp.I.IconBackgroundState == QuestWindowTask.IconBackgroundState.SHIP) ? null : "noIcon");
                UITexturesManager.LoadTexture(UIEventTaskItem.IconTexture, "Textures/" + UIQuality.GetPath(false) + iconStartPath, iconName, iconErrorName);
                UIEventTaskItem.IconTexture.MarkAsChangedLite();
            }
            else
            {
                UIEventTaskItem.Icon.spriteName = tp.I.IconName;
            }
            UIEventTaskItem.Quantity = tp.ProgressString;
            UIEventTaskItem.IsCompleted = tp.IsCompleted;
        }

        CongratulationsLabel.Visible = isCompleted;

        // An end more than 365 days away is treated as untimed, so all four timer widgets stay
        // hidden.
        bool hasTimer = Event.I.TimeLine.TimeLeftTillEnd.TotalDays < 365;
        ActionOverlay.Visible = !isCompleted && hasTimer;
        ActionLabel.Visible = !isCompleted && hasTimer;
        TimerLabel.Visible = !isCompleted && hasTimer;
        TimerIcon.Visible = !isCompleted && hasTimer;
        // Completion turns the button green with a celebratory label; either way, clicking it only
        // closes the window.
        ActionButton.Phase = isCompleted ? (int)ActionButtonModes.GREEN : (int)ActionButtonModes.DEFAULT;
        ActionButton.SetText(Localization.Instance.Get(isCompleted ? "LevelUp.Hurray" : "Global.Close"));

        TasksTable.DisableHeightReposition = true;
        TasksTable.ForceReposition();
        TasksTable.CenterHorizontally(TasksTable.cachedTransform.localPosition.x, false);

        // Rewards are added to the same table by three helpers, then laid out once and centred.
        addRewards(RewardsTable, Event.I.Reward.Rewards, false);
        addItemRewards(RewardsTable, Event.I.Reward.Rewards, true);
        addActivateArtifactRewards(RewardsTable, Event.I.Reward.Rewards, true);
        RewardsTable.Reposition();
        RewardsTable.CenterHorizontally(RewardsTable.cachedTransform.localPosition.x, true);
    }

    private void OnDestroy()
    {
        // Goes through the static Instance, which is cleared only after both textures are
        // unloaded.
        UITexturesManager.UnloadTexture(Instance.BackgroundImage);
        UITexturesManager.UnloadTexture(Instance.PersonaImage);
        Instance = null;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void onActionButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void closeWindow()
    {
        // Only starts a transition; it neither claims the reward nor pops the window itself.
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<EventsWindow>(false);
    }

    protected override void onEquipmentButtonClick(UIComplexImageButton button)
    {
        // The casts assume that every reward button here is a UIEquipmentButton whose UserData
        // holds an ActivateArtifactReward.
        UIEquipmentButton eButton = (UIEquipmentButton)button;
        eButton.Checked = false;
        UIGlobal.ShowInfoTooltip(eButton.cachedTransform, eButton.BoxCollision, bInvertTooltipX, bInvertTooltipY, eButton.EquipmentItem, (Rewards.ActivateArtifactReward)eButton.UserData);
    }
}
