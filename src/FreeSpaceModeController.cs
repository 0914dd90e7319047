using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Data;

/// <summary>
/// The free-space screen's own controls, loaded with the level from Prefabs/UI/FreeSpace/FreeSpaceUI
/// and kept across locations: the action, docking, minimap and speed-up buttons, the sale actions
/// list, the tracked tasks list with its notice panel, the dialog panel and the buff info.
/// Changes to the tracked tasks list arrive as requests (TrackedTasksListRequest) that are applied
/// one after another, each once its condition holds and the list has finished animating.
/// </summary>
public class FreeSpaceModeController : UIVisiblePanel
{
    public enum IndicatorTypes
    {
        TRACKED_TASKS_PROGRESS
    }

    public UIActionButton ActionButton;
    public UINotificationButton DockingButton;
    public UINotificationButton MiniMapButton;
    public UICheckedImageButton MiniMapLegendButton;
    public UIBasePanel MiniMapLegendPanel;
    public UICheckedImageButton SpeedUpButton;

    public UIBasePanel BuffInfoPanel;
    public UISprite BuffIcon;
    public UILabel BuffNameLabel;
    public UILabel BuffDescriptionLabel;

    /// <summary>
    /// Camera that draws the quest notices; cinematics switch it off while they play.
    /// </summary>
    public Camera IndicatorCamera;
    /// <summary>
    /// Anchor of the screen's widgets; the arrows and minimap markers lay out relative to it.
    /// </summary>
    public GameObject Anchor;

    public UIVirtualList ActionsList;
    public GameObject ActionsListItemPrefab;
    public int ActionsListVisibleItems = 3;

    public UITrackedTasksVirtualList TrackedTasksList;
    public GameObject TrackedTasksListItemPrefab;
    public int TrackedTasksListVisibleItems = 3;
    public UIQuestIndicatorPanel TrackedTasksIndicator;
    public Color TrackedTaskProgressColor = Color.white;
    public Color TrackedTaskCompletionColor = Color.green;

    public UIDialogPanel DialogPanel;

    public static FreeSpaceModeController Instance { get; private set; }

    /// <summary>
    /// True once the controls are set up and until the screen is destroyed.
    /// </summary>
    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// Set when a tracked task's progress changed: the list redraws its items on the next update.
    /// </summary>
    public bool RefreshTrackedTasksList { get; set; }

    /// <summary>
    /// Active events none of whose tasks is tracked; the menu's tasks button points them out.
    /// </summary>
    public int tasksButtonNotificationCount;

    private readonly List<TrackedTasksListRequest> tasksListRequests = new List<TrackedTasksListRequest>();
    private bool minimapMode;
    private bool battleMode;
    private bool isTrackedTasksListKeptUnderWindows;
    private bool ignoreMiniMapButtonCheck;
    private int trackedTasksRowsCount;
    private Async updateNotificationsOperation;
    private Async buffInfoHideOperation;

    public bool IsAnyTrackingTaskQueued
    {
        get { return tasksListRequests.Count > 0; }
    }

    /// <summary>
    /// The minimap shows its legend button and hides the sale actions.
    /// </summary>
    public bool MinimapMode
    {
        get { return minimapMode; }
        set
        {
            minimapMode = value;
            MiniMapLegendButton.Visible = value;
            if (!value && MiniMapLegendButton.Checked)
            {
                MiniMapLegendButton.Checked = false;
            }
            ActionsList.Visible = !value && !battleMode;
        }
    }

    /// <summary>
    /// In battle and mining only the battle controls are shown: the free-space buttons and lists
    /// are hidden, and come back when the battle ends.
    /// </summary>
    public bool BattleMode
    {
        get { return battleMode; }
        set
        {
            battleMode = value;
            ActionButton.Visible = !value;
            DockingButton.Visible = !value;
            MiniMapButton.Visible = !value;
            SpeedUpButton.Visible = !value && PlayerContext.S.Ship.MicroWarpDrive != null;
            ActionsList.Visible = !value && !minimapMode;
            TrackedTasksList.Visible = !value;
            if (value)
            {
                HideIndicators();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void Start()
    {
        ActionButton.Type = UIActionButton.ActionType.NONE;
        ActionButton.Disabled = true;
        ActionButton.SetText(string.Empty);

        DockingButton.onClick = onDockingButtonClick;
        MiniMapButton.onCheck = onMiniMapButtonCheck;
        MiniMapLegendButton.onCheck = onMiniMapLegendButtonCheck;
        MiniMapLegendButton.Visible = false;
        if (MiniMapLegendPanel != null)
        {
            MiniMapLegendPanel.Visible = false;
        }
        if (BuffInfoPanel != null)
        {
            BuffInfoPanel.Visible = false;
        }
        SpeedUpButton.onCheck = onSpeedUpButtonClick;

        ActionsList.Initialize(ActionsListItemPrefab, ActionsListVisibleItems);
        TrackedTasksList.Initialize(TrackedTasksListItemPrefab, TrackedTasksListVisibleItems);
        if (TrackedTasksIndicator != null)
        {
            TrackedTasksIndicator.Visible = false;
        }

        OnLocationChange();

        // The fitting window is made once, hidden, and shown through its requested mode.
        if (FittingModeControler.Instance == null)
        {
            FittingModeControler.Preload = true;
            FittingModeControler.AddToScene();
        }
        // So is the galaxy map: showing it marks the player's area on it.
        if (GalaxyWindow.Instance == null)
        {
            GalaxyWindow.Preload = true;
            GalaxyWindow.AddToScene();
        }

        // Counts the untracked events once a second for as long as the screen lives.
        updateNotificationsOperation = new Async().Repeat(
            () => new Async().Wait(1f).Do(updateTasksButtonNotificationCount), () => true).Run();

        // The battle and mining screen lives beside this one, hidden until a battle or mining starts.
        BattleModeController.AddToScene();
        IsInitialized = true;
    }

    void OnDestroy()
    {
        IsInitialized = false;
        if (updateNotificationsOperation != null)
        {
            updateNotificationsOperation.Dispose();
        }
        if (buffInfoHideOperation != null)
        {
            buffInfoHideOperation.Dispose();
        }
        tasksListRequests.Clear();
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public override void Update()
    {
        base.Update();

        if (!WindowManager.HasWindows)
        {
            isTrackedTasksListKeptUnderWindows = false;
        }

        processTasksListRequests();

        if (RefreshTrackedTasksList && !TrackedTasksList.IsAnimationInProgress)
        {
            RefreshTrackedTasksList = false;
            TrackedTasksList.UpdateItems();
        }

        for (int i = 0; i < TrackedTasksList.ItemsList.size; ++i)
        {
            UITrackedTaskListItemData data = TrackedTasksList.ItemsList.buffer[i] as UITrackedTaskListItemData;
            if (data != null && data.Progress != null && TrackedTasksList.IsItemVisible(data))
            {
                data.Update();
            }
        }
    }

    /// <summary>
    /// Sets the screen up for the location just loaded: the tracked tasks and the sale actions are
    /// listed afresh, the action button is cleared and the speed-up button follows the ship.
    /// </summary>
    public void OnLocationChange()
    {
        tasksListRequests.Clear();
        TrackedTasksList.SkipAnimations();
        TrackedTasksList.ClearAll();
        List<EventsManager.TrackedEventData> tracked = EventsManager.S.TrackedEventsList;
        for (int i = 0; i < tracked.Count; ++i)
        {
            UITrackedTaskListItemData data = createTrackedTasksListData(tracked[i]);
            if (data != null)
            {
                TrackedTasksList.Add(data);
            }
        }

        UpdateActionsList();
        UpdateSpeedupButton();

        ActionButton.Type = UIActionButton.ActionType.NONE;
        ActionButton.Disabled = true;
        ActionButton.SetText(string.Empty);

        MiniMapButton.Clickable = true;
        HideIndicators();
    }

    #region Tracked tasks

    public void RegisterTasksListRequest(TrackedTasksListRequest request)
    {
        tasksListRequests.Add(request);
    }

    /// <summary>
    /// Drops the queued requests for the tracked entry (same event and task). With bAddOnly only
    /// the requests that would add it to the list are dropped.
    /// </summary>
    public void CancelTasksListRequest(EventsManager.TrackedEventData data, bool bAddOnly)
    {
        tasksListRequests.RemoveAll(a =>
            a.EventData != null && a.EventData.EventID == data.EventID && a.EventData.TaskIndex == data.TaskIndex &&
            (!bAddOnly || a.Action == TrackedTasksListRequest.Actions.ADD || a.Action == TrackedTasksListRequest.Actions.INSERT));
    }

    /// <summary>
    /// The list row of the task, or null when the list does not show it.
    /// </summary>
    public UITrackedTaskListItemData GetTrackedTasksListData(int eventID, int taskIndex)
    {
        for (int i = 0; i < TrackedTasksList.ItemsList.size; ++i)
        {
            UITrackedTaskListItemData data = TrackedTasksList.ItemsList.buffer[i] as UITrackedTaskListItemData;
            if (data != null && data.EventID == eventID && data.TaskIndex == taskIndex)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// The rows animate only while the list can be seen: on the free-space screen with no window
    /// over it, or under a window that keeps the list visible.
    /// </summary>
    public bool IsTrackedTasksUpdateAllowed()
    {
        return TrackedTasksList.Visible && (!WindowManager.HasWindows || isTrackedTasksListKeptUnderWindows);
    }

    /// <summary>
    /// Applies the first queued request whose condition holds, one per frame, and only while the
    /// list neither animates nor scrolls, so each change is seen.
    /// </summary>
    private void processTasksListRequests()
    {
        if (tasksListRequests.Count == 0 || TrackedTasksList.IsAnimationInProgress || TrackedTasksList.IsScrollingInProgress)
        {
            return;
        }
        for (int i = 0; i < tasksListRequests.Count; ++i)
        {
            TrackedTasksListRequest request = tasksListRequests[i];
            if (request.Condition != null && !request.Condition())
            {
                continue;
            }
            tasksListRequests.RemoveAt(i);
            applyTasksListRequest(request);
            return;
        }
    }

    private void applyTasksListRequest(TrackedTasksListRequest request)
    {
        bool bAnimate = IsTrackedTasksUpdateAllowed();
        switch (request.Action)
        {
            case TrackedTasksListRequest.Actions.ADD:
            case TrackedTasksListRequest.Actions.INSERT:
            {
                if (GetTrackedTasksListData(request.EventData.EventID, request.EventData.TaskIndex) != null)
                {
                    break;
                }
                UITrackedTaskListItemData data = createTrackedTasksListData(request.EventData);
                if (data == null)
                {
                    break;
                }
                int index = request.Action == TrackedTasksListRequest.Actions.INSERT ? Mathf.Min(request.Index, TrackedTasksList.ItemsList.size) : -1;
                TrackedTasksList.Insert(data, index, bAnimate);
                break;
            }
            case TrackedTasksListRequest.Actions.REMOVE:
                if (request.ListData != null && TrackedTasksList.ItemsList.Contains(request.ListData))
                {
                    TrackedTasksList.Remove(request.ListData, bAnimate);
                    HideTrackedTasksListIndicators(request.ListData);
                }
                break;
            case TrackedTasksListRequest.Actions.UPDATE:
            {
                // The event moved on to another task: the row now shows that task.
                UITrackedTaskListItemData data = GetTrackedTasksListData(request.EventData.EventID, request.PreviousTaskIndex);
                GameEvent evnt = findActiveEvent(request.EventData.EventID);
                if (data == null || evnt == null || request.EventData.TaskIndex >= evnt.TaskProgress.Count)
                {
                    break;
                }
                data.TaskIndex = request.EventData.TaskIndex;
                data.Progress = evnt.TaskProgress[data.TaskIndex];
                TrackedTasksList.UpdateItem(data);
                if (!request.DisableIndicator)
                {
                    ShowIndicator(IndicatorTypes.TRACKED_TASKS_PROGRESS, noticeLifetime, string.Empty, data, false);
                }
                break;
            }
            case TrackedTasksListRequest.Actions.COMPLETE:
            {
                // The row plays its completion animations and then asks for its own removal.
                UITrackedTaskListItemData data = GetTrackedTasksListData(request.EventData.EventID, request.EventData.TaskIndex);
                if (data == null)
                {
                    break;
                }
                data.IsCompleted = true;
                data.SkipCompletionAnimations = !bAnimate;
                TrackedTasksList.UpdateItem(data);
                break;
            }
        }
    }

    private UITrackedTaskListItemData createTrackedTasksListData(EventsManager.TrackedEventData tracked)
    {
        GameEvent evnt = findActiveEvent(tracked.EventID);
        if (evnt == null || tracked.TaskIndex < 0 || tracked.TaskIndex >= evnt.TaskProgress.Count)
        {
            return null;
        }

        int trackedTasksOfEvent = 0;
        List<EventsManager.TrackedEventData> trackedList = EventsManager.S.TrackedEventsList;
        for (int i = 0; i < trackedList.Count; ++i)
        {
            if (trackedList[i].EventID == tracked.EventID)
            {
                trackedTasksOfEvent++;
            }
        }

        UITrackedTaskListItemData data = new UITrackedTaskListItemData();
        data.EventID = tracked.EventID;
        data.TaskIndex = tracked.TaskIndex;
        data.Progress = evnt.TaskProgress[tracked.TaskIndex];
        data.SeparateTasksTrackingMode = trackedTasksOfEvent > 1;
        // A row keeps its ID when it moves on to another task of its event, so IDs are just counted.
        data.ID = ++trackedTasksRowsCount;
        return data;
    }

    private static GameEvent findActiveEvent(int eventID)
    {
        List<GameEvent> events = EventsManager.S.ActiveEvents;
        for (int i = 0; i < events.Count; ++i)
        {
            if (events[i].TemplateID == eventID)
            {
                return events[i];
            }
        }
        return null;
    }

    private static float noticeLifetime
    {
        get { return EditorParsedData.S.Settings["noticeLifetime"].Value<float>(); }
    }

    private void updateTasksButtonNotificationCount()
    {
        if (EventsManager.S == null)
        {
            return;
        }
        int count = 0;
        List<GameEvent> events = EventsManager.S.ActiveEvents;
        for (int i = 0; i < events.Count; ++i)
        {
            if (!events[i].IsAllTasksCompleted && EventsManager.S.GetTrackedEventData(events[i].TemplateID) == null)
            {
                count++;
            }
        }
        tasksButtonNotificationCount = count;
    }

    #endregion

    #region Notices

    /// <summary>
    /// Shows the notice of the given kind for duration seconds: for a tracked task row, its task
    /// and progress (progressText when given). A notice hidden by an opening window comes back
    /// with what is left of its time once the windows close.
    /// </summary>
    public void ShowIndicator(IndicatorTypes type, float duration, string progressText, UIVirtualListItemData data, bool isSilent = false)
    {
        UIQuestIndicatorPanel panel = TrackedTasksIndicator;
        if (panel == null)
        {
            return;
        }

        UITrackedTaskListItemData taskData = data as UITrackedTaskListItemData;
        if (taskData != null && taskData.Progress != null)
        {
            panel.Text = taskData.Progress.I.Description;
            panel.ProgressText = string.IsNullOrEmpty(progressText) ? taskData.Progress.ProgressString : progressText;
        }
        else
        {
            panel.ProgressText = progressText;
        }
        panel.QuestPanel = taskData != null;
        panel.Data = data;
        panel.ReactivationIndicatorType = type;
        panel.ReactivationProgressText = progressText;
        panel.Reactivation = false;
        panel.DeactivationTime = Time.realtimeSinceStartup + duration;

        if (panel.DeactivationAsync != null)
        {
            panel.DeactivationAsync.Dispose();
        }

        if (WindowManager.HasWindows && !isTrackedTasksListKeptUnderWindows)
        {
            // Shown when the windows close, for the whole duration.
            panel.Reactivation = true;
            panel.ReactivationDurationInSeconds = duration;
            panel.DeactivationAsync = new Async().Wait(() => !WindowManager.HasWindows).Do(() => reactivateIndicator(panel)).Run();
            return;
        }

        panel.Visible = true;
        if (!isSilent)
        {
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.TaskComplete);
        }
        panel.DeactivationAsync = new Async().Wait(duration).Do(() => hideIndicator(panel)).Run();
    }

    /// <summary>
    /// Hides the notices at once; one still running is kept for reactivation when the windows close.
    /// </summary>
    public void HideIndicators()
    {
        UIQuestIndicatorPanel panel = TrackedTasksIndicator;
        if (panel == null || !panel.Visible)
        {
            return;
        }
        if (panel.DeactivationAsync != null)
        {
            panel.DeactivationAsync.Dispose();
        }
        float timeLeft = panel.DeactivationTime - Time.realtimeSinceStartup;
        panel.SkipAnimation();
        panel.Visible = false;
        panel.SkipAnimation();
        if (timeLeft > 0 && WindowManager.HasWindows)
        {
            panel.Reactivation = true;
            panel.ReactivationDurationInSeconds = timeLeft;
            panel.DeactivationAsync = new Async().Wait(() => !WindowManager.HasWindows).Do(() => reactivateIndicator(panel)).Run();
        }
        else
        {
            panel.Reactivation = false;
            panel.DeactivationAsync = null;
        }
    }

    /// <summary>
    /// Hides the notices about the tracked tasks list (all of them, or the one about data).
    /// </summary>
    public void HideTrackedTasksListIndicators(UIVirtualListItemData data = null)
    {
        UIQuestIndicatorPanel panel = TrackedTasksIndicator;
        if (panel == null || !panel.QuestPanel || (data != null && panel.Data != data))
        {
            return;
        }
        hideIndicator(panel);
    }

    /// <summary>
    /// Called by the window manager before it hides the screen under a window: the notice panel
    /// is left to this controller, and whether the tracked tasks list stays visible is noted.
    /// </summary>
    public void RegisterIgnoredItems(BetterList<Transform> ignoreItems)
    {
        isTrackedTasksListKeptUnderWindows = ignoreItems.Contains(TrackedTasksList.transform.parent.transform);
        if (TrackedTasksIndicator != null && !ignoreItems.Contains(TrackedTasksIndicator.transform))
        {
            ignoreItems.Add(TrackedTasksIndicator.transform);
        }
    }

    private void reactivateIndicator(UIQuestIndicatorPanel panel)
    {
        if (!panel.Reactivation)
        {
            return;
        }
        panel.Reactivation = false;
        float duration = panel.ReactivationDurationInSeconds;
        panel.DeactivationTime = Time.realtimeSinceStartup + duration;
        panel.Visible = true;
        panel.DeactivationAsync = new Async().Wait(duration).Do(() => hideIndicator(panel)).Run();
    }

    private void hideIndicator(UIQuestIndicatorPanel panel)
    {
        if (panel.DeactivationAsync != null && !panel.DeactivationAsync.IsDisposed)
        {
            panel.DeactivationAsync.Dispose();
        }
        panel.DeactivationAsync = null;
        panel.Reactivation = false;
        panel.Data = null;
        panel.Visible = false;
    }

    #endregion

    #region Buttons

    /// <summary>
    /// Refills the sale actions list: the running sale actions, then the running complex events.
    /// </summary>
    public void UpdateActionsList()
    {
        ActionsList.ClearAll();
        foreach (SaleAction action in SaleActionsManager.S.ActiveActions)
        {
            UIActionListItemData data = new UIActionListItemData();
            data.SaleActionObject = action;
            data.ID = "sale" + action.ID;
            ActionsList.Add(data);
        }
        if (ComplexEventManager.S != null)
        {
            foreach (ComplexEvent complexEvent in ComplexEventManager.S.ActiveEvents)
            {
                UIActionListItemData data = new UIActionListItemData();
                data.ComplexEvent = complexEvent;
                data.ID = "complex" + complexEvent.TemplateID;
                ActionsList.Add(data);
            }
        }
    }

    /// <summary>
    /// Shows the buff's name and description next to its icon for the notice lifetime.
    /// </summary>
    public void SetBuffData(string name, string description)
    {
        BuffNameLabel.text = name;
        BuffDescriptionLabel.text = description;
        if (BuffInfoPanel == null)
        {
            return;
        }
        BuffInfoPanel.Visible = true;
        if (buffInfoHideOperation != null)
        {
            buffInfoHideOperation.Dispose();
        }
        buffInfoHideOperation = new Async().Wait(noticeLifetime).Do(() => BuffInfoPanel.Visible = false).Run();
    }

    /// <summary>
    /// Shows the speed-up button only for a ship with a micro warp drive, with the drive fuel on
    /// board in its first label, checked while the afterburner burns; and sets the ship's free-space
    /// speed to match.
    /// </summary>
    public void UpdateSpeedupButton()
    {
        Items.MicroWarpDrive drive = PlayerContext.S.Ship.MicroWarpDrive;
        SpeedUpButton.Visible = drive != null && !battleMode;
        if (drive != null)
        {
            SpeedUpButton.SetText(0, ItemUtility.CountItems(ItemUtility.MWDFuelID, ItemUtility.CountItemsLocation.AllOnBoard).ToString());
        }
        if (SpeedUpButton.Checked != PlayerContext.S.IsAfterburnerEnabled)
        {
            SpeedUpButton.Checked = PlayerContext.S.IsAfterburnerEnabled;
        }
        applyFreeSpaceSpeed();
    }

    /// <summary>
    /// Checking the button starts a burn: the drive's fuel is taken and the afterburner runs for
    /// the drive's duration. Without enough fuel the button unchecks and, when the player pressed
    /// it, the fuel store opens. Unchecking it by hand stops the burn.
    /// </summary>
    public void onSpeedUpButtonClick(UICheckedImageButton button, bool bUserInput)
    {
        if (button.Checked)
        {
            if (!PlayerContext.S.IsAfterburnerEnabled)
            {
                Items.MicroWarpDrive drive = PlayerContext.S.Ship.MicroWarpDrive;
                if (drive == null)
                {
                    button.Checked = false;
                    return;
                }
                if (ItemUtility.CountItems(ItemUtility.MWDFuelID, ItemUtility.CountItemsLocation.AllOnBoard) < drive.FuelConsumption)
                {
                    button.Checked = false;
                    if (bUserInput)
                    {
                        PlayerContext.S.FixInventoryBagsAndReferences();
                        FuelWindow.IsMWDFuelMiniStore = true;
                        FuelWindow.Mode = FuelWindow.Modes.MINI_STORE_FREESPACE;
                        UITransitionManager.Instance.StartTransition<FuelWindow>(true);
                    }
                    return;
                }
                ItemUtility.RemoveItems(ItemUtility.MWDFuelID, drive.FuelConsumption);
                PlayerContext.S.AfterburnerEndTime = DateTime.UtcNow + TimeSpan.FromSeconds(drive.Duration);
                PlayerContext.S.IsAfterburnerEnabled = true;
                SoundManager.instance.PlayAudioUI(UISoundPreset.S.SpeedUp);
                SpeedUpButton.SetText(0, ItemUtility.CountItems(ItemUtility.MWDFuelID, ItemUtility.CountItemsLocation.AllOnBoard).ToString());
            }
        }
        else if (bUserInput)
        {
            PlayerContext.S.IsAfterburnerEnabled = false;
        }
        applyFreeSpaceSpeed();
    }

    /// <summary>
    /// While the afterburner burns the ship flies at the drive's forced speed (when that is above
    /// its own speed), otherwise at its own speed.
    /// </summary>
    private void applyFreeSpaceSpeed()
    {
        float multiplier = 1f;
        Items.MicroWarpDrive drive = PlayerContext.S.Ship.MicroWarpDrive;
        if (PlayerContext.S.IsAfterburnerEnabled && drive != null && PlayerContext.S.Ship.Speed > 0)
        {
            multiplier = Mathf.Max(1f, drive.Speed / PlayerContext.S.Ship.Speed);
        }
        if (PlayerContext.S.FreeSpaceSpeedMultiplier != multiplier)
        {
            PlayerContext.S.FreeSpaceSpeedMultiplier = multiplier;
            if (PlayerContext.S.FreeSpacePlayer != null && PlayerContext.S.FreeSpacePlayer.Navigator != null)
            {
                PlayerContext.S.FreeSpacePlayer.ShipParametersChanged();
            }
        }
    }

    private void onDockingButtonClick(UIComplexImageButton button)
    {
        if (FreeSpaceLevel.S.DockingObject != null)
        {
            PlayerContext.S.FreeSpacePlayer.FlyAndDockToStation();
        }
    }

    /// <summary>
    /// Checking the button zooms out to the minimap, unchecking zooms back in. The button takes no
    /// clicks until the camera has finished (MinimapCamera makes it clickable again).
    /// </summary>
    private void onMiniMapButtonCheck(UICheckedImageButton button, bool bUserInput)
    {
        if (ignoreMiniMapButtonCheck)
        {
            return;
        }
        MiniMapButton.Clickable = false;
        if (button.Checked)
        {
            FreeSpaceLevel.S.EnableMinimap();
        }
        else
        {
            FreeSpaceLevel.S.DisableMinimap();
        }
    }

    private void onMiniMapLegendButtonCheck(UICheckedImageButton button, bool bUserInput)
    {
        if (MiniMapLegendPanel != null)
        {
            MiniMapLegendPanel.Visible = button.Checked;
        }
    }

    /// <summary>
    /// Puts the minimap button back to unchecked after the minimap was left another way, without
    /// starting another zoom.
    /// </summary>
    public void DisableMinimapRegime()
    {
        ignoreMiniMapButtonCheck = true;
        MiniMapButton.Checked = false;
        ignoreMiniMapButtonCheck = false;
        MiniMapLegendButton.Checked = false;
    }

    /// <summary>
    /// Opens the docked station's window on its station tab.
    /// </summary>
    public void OpenStationWindow(FreeSpaceStaticObject station, bool isTutorial)
    {
        TradingWindow.IsOpenedFromTutorial = isTutorial;
        if (TradingWindow.Instance == null)
        {
            // The station window is made once, hidden, and shown through its requested mode.
            TradingWindow.Preload = true;
            TradingWindow.AddToScene();
        }
        TradingWindow.Instance.Station = station;
        TradingWindow.Instance.SalesPoint = TradeManager.S.SalesPoints.FirstOrDefault(a => a.I.Object != null && a.I.Object.Type == station.Type && a.I.Object.TemplateID == station.TemplateID);
        UITransitionManager.Instance.StartTransition<TradingWindow>(true, TradingWindow.StationModes.STATION);
    }

    #endregion
}
