/*
 * Fills one task row in quest, task and contract lists, either from a live task's progress
 * (SetData) or from a chronicle quest's static definition (SetDataInChroniclesWindow), then lays
 * out the text and buttons against the background's height. SetDataInChroniclesWindow chooses
 * between a completed view, handing off to SetData for a running or selected event, and a preview
 * built from a fresh progress object. The task field set here is what the show, purchase and track
 * handlers act on, so it is cleared in the rows that have no live task. Awake caches the default
 * positions of the info icon and show button, which both setters use when repositioning, and wires
 * the button callbacks.
 */
using System.Linq;

using UnityEngine;


using Events;


public class QuestWindowTask: MonoBehaviour
{
    /// <summary>
    /// Cast to int and written to Background.Phase: DEFAULT is 0 and UNAVAILABLE is 1.
    /// </summary>
    private enum BackgroundPhases
    {
        DEFAULT,
        UNAVAILABLE
    }

    /// <summary>
    /// Cast to int for IconBackground.Phase and InfoIcon.Phase; QUEST and SHIP also make
    /// setIconSprite load a texture, while the other values look up a sprite in IconAtlases.
    /// </summary>
    public enum IconBackgroundState
    {
        QUEST,
        SHIP,
        EQUIPMENT_COMMON,
        EQUIPMENT_ADVANCED,
        EQUIPMENT_RARE,
        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE
    }

    /// <summary>
    /// Starts true, and the Visible setter only touches widgets when the value actually changes.
    /// </summary>
    private bool bVisible = true;

    /// <summary>
    /// Set by SetData; set to null in the completed, preview and debug chronicle rows, which makes
    /// onTrackButtonClick return early.
    /// </summary>
    private Events.TaskProgress task;

    /// <summary>
    /// Stored by SetDataInChroniclesWindow so the take-quest handlers know which quest template to
    /// start.
    /// </summary>
    private GameEventStaticInfo chronicleQuest;

    public UILabel HeaderLabel;
    public UILabel TextLabel;
    public UILabel NoDataLabel;
    public UILabel VictoryLabel;
    public UISprite Background;
    public UISprite DisabledStateOverlay;
    public UISprite Icon;
    public UISprite IconBackground;
    public UISprite InfoIcon;
    public UISprite CompletionIcon;
    public UITexture IconTexture;
    public UIComplexImageButton PurchaseButton;
    public UIComplexImageButton ShowButton;
    public UICheckedImageButton TrackButton;
    /// <summary>
    /// Info icon position used for QUEST icons; every other icon type returns the info icon to the
    /// position cached in Awake.
    /// </summary>
    public float xQuestInfoIconPos;
    public float yQuestInfoIconPos;
    public Color CompletionProgressColor;
    public UIAtlas[] IconAtlases;
    /// <summary>
    /// Cached in Awake from the prefab layout, and only when InfoIcon is assigned.
    /// </summary>
    private float xDefaultInfoIconPos;
    private float yDefaultInfoIconPos;
    /// <summary>
    /// The show button's prefab Y position; ShowButtonOffset is measured from it.
    /// </summary>
    private float defaultShowButtonYPos;
    private bool bUnavailable;

    public Events.TaskProgress Task
    {
        get
        {
            return task;
        }
    }

    /// <summary>
    /// Optional widgets (header, no-data label, info icon, icon texture) are null-checked.
    /// IconTexture is only ever hidden here, so when the row is shown again setIconSprite remains
    /// the only place that decides whether the texture should appear.
    /// </summary>
    public bool Visible
    {
        get
        {
            return bVisible;
        }
        set
        {
            if (bVisible != value)
            {
                bVisible = value;

                if (HeaderLabel != null)
                    HeaderLabel.Visible = bVisible;

                if (NoDataLabel != null)
                    NoDataLabel.Visible = bVisible;

                TextLabel.Visible = bVisible;
                VictoryLabel.Visible = bVisible;
                Background.Visible = bVisible;
                Icon.Visible = bVisible;
                IconBackground.Visible = bVisible;
                CompletionIcon.Visible = bVisible;

                if (InfoIcon != null)
                    InfoIcon.Visible = bVisible;

                if (!bVisible && IconTexture != null)
                    IconTexture.Visible = false;

                PurchaseButton.Visible = bVisible;
                ShowButton.Visible = bVisible;
                TrackButton.Visible = bVisible;
            }
        }
    }

    /// <summary>
    /// Switches the background phase and the "no data" text. Buttons are hidden only when the row
    /// becomes unavailable; clearing the flag leaves them for the caller to set. The disabled
    /// overlay is hidden in both cases.
    /// </summary>
    public bool Unavailable
    {
        get
        {
            return bUnavailable;
        }
        set
        {
            bUnavailable = value;

            Background.Phase = (int)(Unavailable ? BackgroundPhases.UNAVAILABLE : BackgroundPhases.DEFAULT);

            if (NoDataLabel != null)
                NoDataLabel.text = (Unavailable ? Localization.Instance.Get("Tasks.NoData") : string.Empty);

            if (DisabledStateOverlay != null)
                DisabledStateOverlay.Visible = false;

            if (bUnavailable)
            {
                ShowButton.Visible = false;
                PurchaseButton.Visible = false;
                TrackButton.Visible = false;
            }

            if (HeaderLabel != null)
                HeaderLabel.Visible = !bUnavailable;

            if (InfoIcon != null)
                InfoIcon.Visible = !bUnavailable;

            if (IconTexture != null)
                IconTexture.Visible = !bUnavailable;

            TextLabel.Visible = !bUnavailable;
            Icon.Visible = !bUnavailable;
            IconBackground.Visible = !bUnavailable;
        }
    }
    
    /// <summary>
    /// How far the show and track buttons were moved from their default Y. For example, a
    /// background scaled 120 high with a default of -40 places the buttons at -60 and gives -20; it
    /// is 0 when the purchase button is shown.
    /// </summary>
    public float ShowButtonOffset { get; private set; }

    /// <summary>
    /// index picks the task within quest.Tasks and is also used to index the live event's
    /// TaskProgress list, so both lists must line up.
    /// </summary>
    public void SetDataInChroniclesWindow(GameEventStaticInfo quest, Races race, int index = 0)
    {
        chronicleQuest = quest;

        TaskStaticInfo info = quest.Tasks[index];

        ShowButton.onClick = onShowButtonClick;
        ShowButton.Disabled = false;

        // Clearing Unavailable first resets the background phase and no-data text and re-shows the
        // text and icons, because this row may have been marked unavailable by an earlier fill.
        Unavailable = false;
        IconBackground.Phase = (int) info.IconBackgroundState;

        if (InfoIcon != null)
        {
            InfoIcon.Phase = IconBackground.Phase;
            
            float xPosition = (info.IconBackgroundState == IconBackgroundState.QUEST) ? xQuestInfoIconPos : xDefaultInfoIconPos;
            float yPosition = (info.IconBackgroundState == IconBackgroundState.QUEST) ? yQuestInfoIconPos : yDefaultInfoIconPos;

            UITools.RepositionXY(InfoIcon.cachedTransform, xPosition, yPosition);
        }

        if (HeaderLabel != null)
            HeaderLabel.text = quest.Name;

        setIconSprite(info.IconName, info.IconBackgroundState);
        TextLabel.Initialize();
        TextLabel.text = info.Description;

        // A completed quest shows only the completion mark and victory text, with every button
        // hidden.
        if (EventsManager.S.Opt.CompletedEventIDs.Contains(quest.ID))
        {
            task = null;
            CompletionIcon.Visible = true;
            VictoryLabel.Visible = true;
            VictoryLabel.text = Localization.Instance.Get("QuestWindow.QuestCompleted");
            PurchaseButton.Visible = false;
            ShowButton.Visible = false;
            TrackButton.Visible = false;
            centerText();   
            return;
        }

        // Looks for a running event created from this template; if none is found and the tasks
        // window is on top, it falls back to the event that window has temporarily selected.
        GameEvent target = System.Linq.Enumerable.FirstOrDefault(EventsManager.S.ActiveEvents, a => a.TemplateID == quest.ID);

        if (target == null && WindowManager.IsOnTop<TasksWindow>())
            target = TasksWindow.Instance.TempSelectedGameEvent;

        // In contracts mode any found event qualifies; otherwise the event is cast to
        // ChronicleQuestGameEvent and must not be in the Unavailable stage. SetData then takes
        // over the buttons and the task field.
        if (target != null &&
            (TasksWindow.Instance.IsInContractsMode || ((ChronicleQuestGameEvent)target).Stage != ChronicleQuestGameEvent.Stages.Unavailable))
        {
            SetData(target.TaskProgress[index]);
            centerText();
            return;
        }

        // A fresh progress object built from the static task gives a preview progress string
        // without a live event.
        TaskProgress eventTaskDemo = quest.Tasks[index].CreateProgress();

        attachProgress(eventTaskDemo.ProgressString);
        centerText();

        // Moves the show and track buttons to the vertical middle of the background, e.g. a scale
        // of 120 gives -60.
        float buttonOffset = defaultShowButtonYPos;
        buttonOffset = Mathf.Round(-Background.cachedTransform.localScale.y * 0.5f);
        UITools.RepositionY(ShowButton.cachedTransform, buttonOffset);
        UITools.RepositionY(TrackButton.cachedTransform, buttonOffset);
        ShowButtonOffset = buttonOffset - defaultShowButtonYPos;

        // Debug mode turns the show button into a take-quest button wired to
        // onDebugTakeButtonClick.
        if (TasksWindow.DebugAllQuestsUnlocked)
        {
            task = null;
            CompletionIcon.Visible = false;
            VictoryLabel.Visible = false;
            PurchaseButton.Visible = false;
            ShowButton.Visible = true;
            ShowButton.SetText(Localization.Instance.Get("QuestWindow.TakeQuest"));
            ShowButton.onClick = onDebugTakeButtonClick;
            TrackButton.Visible = true;
        }
        else
        {
            task = null;
            CompletionIcon.Visible = false;
            VictoryLabel.Visible = false;
            // Set last so it hides the text, icons and buttons after the layout above was
            // computed.
            Unavailable = true;
        }
    }

    /// <summary>
    /// Returns true when no chronicle can be found (null task, event, event info or ChronicleID).
    /// With an ID, it returns false when the looked-up chronicle is null or is the main one.
    /// SetData uses this to hide the track button.
    /// </summary>
    private bool isNotMainChronicle(TaskProgress task)
    {
        if (task == null || task.Event == null || task.Event.I == null || !task.Event.I.ChronicleID.HasValue)
        {
            return true;
        }

        ChronicleInfo chronicle = Data.EditorParsedData.S.Chronicles[task.Event.I.ChronicleID.Value];
        return chronicle != null && !chronicle.IsMain;
    }

    /// <summary>
    /// When a contract is passed, the purchase and show buttons appear only if its status is
    /// ACTIVE; a null contract does not restrict them.
    /// </summary>
    public void SetData(Events.TaskProgress task, ListedContract contract = null)
    {
        this.task = task;

        CompletionIcon.Visible = task.IsCompleted;
        VictoryLabel.Visible = task.IsCompleted;
        PurchaseButton.Visible = !task.IsCompleted && (contract == null || contract.Status == UIContractButton.ContractStatus.ACTIVE);
        ShowButton.Visible = !task.IsCompleted && task.I.HasShowButton(task) && (contract == null || contract.Status == UIContractButton.ContractStatus.ACTIVE);
        ShowButton.Disabled = false;

        // Tracking is offered only alongside the show button and never for a main chronicle task.
        // The checked state comes from the tracked-event data, keyed by template ID and by this
        // task's index in its event's TaskProgress list.
        TrackButton.Visible = ShowButton.Visible && isNotMainChronicle(task);
        if (TrackButton.Visible)
        {
            TrackButton.Checked = (EventsManager.S.GetTrackedEventData(task.Event.TemplateID, task.Event.TaskProgress.IndexOf(task)) != null);
            TrackButton.skipAnimation();
        }

        TextLabel.Initialize();
        TextLabel.text = task.I.Description;

        // Only the text is cleared; Unavailable is not reset here, so the background phase keeps
        // whatever state it had.
        if (NoDataLabel != null)
            NoDataLabel.text = string.Empty;

        IconBackground.Phase = (int)task.I.IconBackgroundState;
        setIconSprite(task.I.IconName, task.I.IconBackgroundState);

        if (InfoIcon != null)
        {
            InfoIcon.Phase = IconBackground.Phase;
            float xPosition = (task.I.IconBackgroundState == IconBackgroundState.QUEST) ? xQuestInfoIconPos : xDefaultInfoIconPos;
            float yPosition = (task.I.IconBackgroundState == IconBackgroundState.QUEST) ? yQuestInfoIconPos : yDefaultInfoIconPos;

            UITools.RepositionXY(InfoIcon.cachedTransform, xPosition, yPosition);
        }

        if (task.IsCompleted)
        {
            VictoryLabel.text = Localization.Instance.Get("QuestWindow.QuestCompleted");
        }
        else
        {
            // The progress string is appended after the description, so the description must be
            // set first for the line-width check to work.
            attachProgress(task.ProgressString);
            ShowButton.SetText(Localization.Instance.Get("QuestWindow.ShowQuest"));
            PurchaseButton.SetText(Localization.Instance.Get("QuestWindow.PurchaseQuestCompletion"));

            float buttonOffset = defaultShowButtonYPos;
            // A price of 0, or a purchase button already hidden (completed task or inactive
            // contract), removes the purchase option and centers the show button. Otherwise the
            // price goes into the button's text slot 1 and the show button stays at its default Y.
            int completionPrice = task.I.GetBuyCompletionPrice(task);

            if (completionPrice == 0 || !PurchaseButton.Visible)
            {
                PurchaseButton.Visible = false;
                buttonOffset = Mathf.Round(-Background.cachedTransform.localScale.y * 0.5f);
                ShowButtonOffset = buttonOffset - defaultShowButtonYPos;
            }
            else
            {
                PurchaseButton.SetText(1, completionPrice.ToString());
                ShowButtonOffset = 0;
            }

            UITools.RepositionY(ShowButton.cachedTransform, buttonOffset);
            UITools.RepositionY(TrackButton.cachedTransform, buttonOffset);
        }

        // Without a header, the text label is centered vertically in the background, e.g. height
        // 120 and label 40 give -round(40) = -40.
        if (HeaderLabel == null)
        {
            float labelHeight = UITools.getLabelHeight(TextLabel);
            float textPosY = -Mathf.Round((Background.cachedTransform.localScale.y - labelHeight) * 0.5f);
            UITools.RepositionY(TextLabel.cachedTransform, textPosY);
        }
    }

    /// <summary>
    /// With a header, the header and the text are centered as one block. For example, background
    /// 120, text 30 and header 20 give -round(35) = -35, so the header sits at -35 and the text at
    /// -55.
    /// </summary>
    private void centerText()
    {
        float textHeight = UITools.getLabelHeight(TextLabel);

        if (HeaderLabel != null)
        {
            HeaderLabel.Initialize();
            float nameHeight = UITools.getLabelHeight(HeaderLabel);
            float offset = -Mathf.Round((Background.cachedTransform.localScale.y - textHeight - nameHeight) * 0.5f);

            UITools.RepositionY(HeaderLabel.cachedTransform, offset);
            UITools.RepositionY(TextLabel.cachedTransform, offset - nameHeight);
        }
        else
        {
            float textPosY = -Mathf.Round((Background.cachedTransform.localScale.y - textHeight) * 0.5f);
            UITools.RepositionY(TextLabel.cachedTransform, textPosY);
        }
    }

    /// <summary>
    /// A null progress leaves the text unchanged. Otherwise the progress is wrapped in parentheses
    /// and NGUI color tags using CompletionProgressColor. The free width of the last line (scaled
    /// by the atlas pixel size) is compared with the printed width of " (progress)" (scaled by the
    /// label's X scale); the progress goes on the same line if it fits and on a new line if it does
    /// not.
    /// </summary>
    private void attachProgress(string progress)
    {
        if (progress != null)
        {
            string progressText = "[" + NGUITools.EncodeColor(CompletionProgressColor) + "](" + progress + ")[-]";
            float widthDiff = (TextLabel.MaxLineWidth - TextLabel.LastLineWidth) * TextLabel.font.atlas.pixelSize;

            // p only receives the discarded out values.
            float p = 0f;
            Vector2 progressSize = TextLabel.font.CalculatePrintedSize(" (" + progress + ")", false, UIFont.SymbolStyle.None, out p, out p);
            float scaledProgressSize = progressSize.x * TextLabel.cachedTransform.localScale.x;

            if (widthDiff >= scaledProgressSize)
                TextLabel.text += " " + progressText;
            else
                TextLabel.text += "\n" + progressText;
        }
    }

    /// <summary>
    /// Caches the default positions before any fill moves these widgets; the show button callback
    /// may later be replaced by the debug handler.
    /// </summary>
    private void Awake()
    {
        if (InfoIcon != null)
        {
            xDefaultInfoIconPos = InfoIcon.cachedTransform.localPosition.x;
            yDefaultInfoIconPos = InfoIcon.cachedTransform.localPosition.y;
        }

        defaultShowButtonYPos = ShowButton.cachedTransform.localPosition.y;
        ShowButton.onClick = onShowButtonClick;
        PurchaseButton.onClick = onPurchaseButtonClick;
        TrackButton.onClick = onTrackButtonClick;
    }

    /// <summary>
    /// QUEST and SHIP icons, when IconTexture exists, load a texture from the Personas or Ships
    /// folder with a type-specific fallback texture. Other icons use the first atlas in IconAtlases
    /// that contains the name; if none does, the sprite becomes "noIcon" on whatever atlas Icon
    /// already has.
    /// </summary>
    private void setIconSprite(string iconName, IconBackgroundState iconType)
    {
        bool useTextures = IconTexture != null && (iconType == IconBackgroundState.QUEST || iconType == IconBackgroundState.SHIP);

        // Without a texture widget, Icon visibility is left as it was.
        if (IconTexture != null)
        {
            IconTexture.Visible = useTextures;
            Icon.Visible = !useTextures;
        }

        if (useTextures)
        {
            string uiFolder = (iconType == IconBackgroundState.QUEST) ? "Personas" : "Ships";
            string dummyTexture = (iconType == IconBackgroundState.QUEST) ? "Quest_Unknown_Small" : "noIcon";
            UITexturesManager.LoadTexture(IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/" + uiFolder + "/", iconName, dummyTexture);
            IconTexture.MarkAsChangedLite();
        }
        else
        {
            bool isSpriteReplaced = false;

            for (int i = 0; i < IconAtlases.Length; ++i)
            {
                UIAtlas atlas = IconAtlases[i];

                if (atlas.SpriteNames.Contains(iconName))
                {
                    Icon.atlas = atlas;
                    isSpriteReplaced = true;
                    break;
                }
            }

            if (!isSpriteReplaced)
                iconName = "noIcon";

            Icon.spriteName = iconName;
        }
    }

    /// <summary>
    /// Jumps straight to the quest's event, closes the tasks window, and clears the debug flag so
    /// that later fills use the normal paths.
    /// </summary>
    private void onDebugTakeButtonClick(UIComplexImageButton button)
    {
        EventsManager.S.SkipToEvent(chronicleQuest.ID, true);

        button.Visible = false;
        UITransitionManager.Instance.StartTransition<TasksWindow>(false);
        TasksWindow.DebugAllQuestsUnlocked = false;
    }

    /// <summary>
    /// Launches the event and takes its first task. With a dialogue that has phrases on the station
    /// screen, transitions are chained: the tasks window closes, the dialog window opens, and when
    /// the panel closes the stage becomes Tasks, the dialog closes and the trading window reopens.
    /// On other screens it waits for the Tasks stage before showing. With no dialogue it shows at
    /// once.
    /// </summary>
    private void onTakeButtonClick(UIComplexImageButton button)
    {
        GameEvent evnt = EventsManager.S.LaunchEvent(chronicleQuest.ID);
        task = evnt.TaskProgress[0];

        bool dialoguePresent = (chronicleQuest.Dialogue != null && chronicleQuest.Dialogue.Phrases.Count > 0);

        if (dialoguePresent)
        {
            if (PlayerContext.S.CurrentScreen == GameScreen.Station)
            {
                UITransitionManager.Instance.AnimationEndAction = () =>
                {
                    UITransitionManager.Instance.AnimationEndAction = () =>
                    {
                        UIDialogPanel dpanel = DialogWindow.Instance.DialogPanel;
                        // Declared before assignment so the handler can unsubscribe itself when
                        // the panel closes.
                        System.Action<int> onClosed = null;
                        
                        onClosed = i =>
                        {
                            dpanel.Closed -= onClosed;
                            ((ChronicleQuestGameEvent)evnt).Stage = ChronicleQuestGameEvent.Stages.Tasks;
                            UITransitionManager.Instance.AnimationEndAction = () =>
                            {
                                UITransitionManager.Instance.StartTransition<TradingWindow>(true, TradingWindow.Instance.RequestedMode);
                            };
                            UITransitionManager.Instance.StartTransition<DialogWindow>(false);
                        };

                        dpanel.Closed += onClosed;
                        dpanel.Dialogue = chronicleQuest.Dialogue;
                        PlayerContext.S.FreeSpacePlayer.ClearTarget();
                        dpanel.Activate();
                    };

                    UITransitionManager.Instance.StartTransition<DialogWindow>(true);
                };

                TradingWindow.CancelRestorationAnimation = true;
                UITransitionManager.Instance.StartTransition<TasksWindow>(false);
            }
            else
            {
                UITransitionManager.Instance.StartTransition<TasksWindow>(false);
                new Async().Wait(() => ((ChronicleQuestGameEvent)evnt).Stage == ChronicleQuestGameEvent.Stages.Tasks)
                    .Do(() => show())
                    .Run();
            }
        }
        else
            show();
    }

    /// <summary>
    /// Hides the clicked button and then runs show.
    /// </summary>
    private void onShowButtonClick(UIComplexImageButton button)
    {
        button.skipAnimation();

        if (button != null)
            button.Visible = false;

        show();
    }

    /// <summary>
    /// Closes whichever known window is on top, checking them in the order written, and defers
    /// task.Show to the end of that transition. If a station task must leave the station, it waits
    /// for the station window instead: without free-space targets it shows directly; otherwise it
    /// points an arrow at the undock or return button and, after that button is clicked, waits for
    /// free space with no windows, animations or cinematics before showing.
    /// </summary>
    private void show()
    {
        bool requiereAnimationEnd = false;
        bool bRemoveTasksWindow = false;

        if (WindowManager.IsOnTop<QuestWindow>())
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            UITransitionManager.Instance.StartTransition<QuestWindow>(false);
            requiereAnimationEnd = true;
        }
        else if (WindowManager.IsOnTop<ContractsController>())
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            UITransitionManager.Instance.StartTransition<ContractsController>(false);
            requiereAnimationEnd = true;
        }
        else if (WindowManager.IsOnTop<TasksWindow>())
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            UITransitionManager.Instance.StartTransition<TasksWindow>(false);
            requiereAnimationEnd = true;
        }
        else if (WindowManager.IsOnTop<TaskInfoWindow>())
        {
            // The TaskInfoWindow case also removes the tasks window once the closing animation
            // ends.
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                TasksWindow.RemoveFromScene();
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            };

            UITransitionManager.Instance.StartTransition<TaskInfoWindow>(false);
            bRemoveTasksWindow = true;
            requiereAnimationEnd = true;
        }
        else if (WindowManager.IsOnTop<EventInfoWindow>())
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            UITransitionManager.Instance.StartTransition<EventInfoWindow>(false);
            requiereAnimationEnd = true;
        }

        if (PlayerContext.S.CurrentScreen == GameScreen.Station && task.I.ShouldLeaveStationOnShow(task))
        {
            new Async().Wait(() => UIGlobal.IsInStationWindow)
                .Do(() =>
                {
                    if (!task.I.HasTargetsInOurFreeSpace(task))
                    {
                        task.Show();
                    }
                    else
                    {
                        UIComplexImageButton undockButton = null;

                        if (WindowManager.IsOnTop<TradingWindow>())
                            undockButton = TradingWindow.Instance.UndockButton;
                        else if (WindowManager.IsOnTop<FittingModeControler>())
                            undockButton = (FittingModeControler.Instance.Station != null) ? FittingModeControler.Instance.UndockButton : FittingModeControler.Instance.ReturnButton;

                        if (undockButton != null)
                        {
                            ArrowController.ShowArrow(undockButton.gameObject, TutorialArrowDirections.Left, 0, false);

                            Useful.WaitClickOnButton(undockButton, (bool isClicked) =>
                                {
                                    ArrowController.HideArrow();

                                    // The arrow is hidden either way; if the wait ends without a
                                    // click, nothing is shown.
                                    if (!isClicked)
                                        return;

                                    new Async().Wait(() => (!WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && CinematicsController.Instance == null))
                                        .Do(() => { task.Show(); })
                                        .Run();                       
                                });
                        }
                    }
                })
                .Run();
        }
        else
        {
            if (requiereAnimationEnd)
            {
                // Replaces any end action assigned above, which is why it repeats the tasks window
                // removal for the TaskInfoWindow case.
                UITransitionManager.Instance.AnimationEndAction = () =>
                    {
                        if (bRemoveTasksWindow)
                            TasksWindow.RemoveFromScene();
                        task.Show();
                    };
            }
            else
                task.Show();
        }
    }

    /// <summary>
    /// The price is recomputed at click time, reported as a metric and then paid. Condition tasks
    /// are rechecked and the list on top is refreshed so the row reflects its new state.
    /// </summary>
    private void onPurchaseButtonClick(UIComplexImageButton button)
    {
        int completionPrice = task.I.GetBuyCompletionPrice(task);

        SocialStats.S.ReportDataGeneralMetric("complete_quest", task.Event.TemplateID, 1, PlayerContext.S.Level, completionPrice);

        task.I.BuyCompletion(completionPrice, task);
        EventsManager.S.CheckConditionTasks();

        if (WindowManager.IsOnTop<TasksWindow>())
            TasksWindow.Instance.RefreshTasks();
        else if (WindowManager.IsOnTop<QuestWindow>())
            QuestWindow.Instance.RefreshTasks();
        else if (WindowManager.IsOnTop<ContractsController>())
            ContractsController.Instance.UpdateInfo(false);
    }

    /// <summary>
    /// Checked is read after the click has toggled it: when checked, this task is tracked by
    /// template ID and index; when unchecked, tracking of the whole event stops.
    /// </summary>
    private void onTrackButtonClick(UIComplexImageButton button)
    {
        if (task == null)
            return;

        if (TrackButton.Checked)
            EventsManager.S.TrackEvent(task.Event.TemplateID, task.Event.TaskProgress.IndexOf(task), false);
        else
            EventsManager.S.StopEventTracking(task.Event.TemplateID, false, true);
    }
}
