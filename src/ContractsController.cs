/*
 * Runs a modal window that lists either contracts or messages in a virtual list and shows the
 * selected entry's title, description, up to two tasks, rewards and a background picture, plus an
 * action button that takes, completes or extends a contract. Static AddToScene and RemoveFromScene
 * open and close it; with Preload set, one instance is kept alive and hidden by shifting its
 * widgets far off-screen instead of being destroyed. Setting Mode or ContractsMode rebuilds the
 * list through updateList, which picks the selection and then calls UpdateInfo to fill the detail
 * panel. Update runs the refresh countdown and the active contract's timer, and refreshes list
 * items once per real-time second. Static fields such as RequestedMode, RequestedContractID and
 * ShouldRefreshOnNextUpdate carry requests from callers into the next opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ContractsController : GameEventWindow
{
    public UIVirtualList ContractsList;

    public QuestWindowTask FirstTask;
    public QuestWindowTask SecondTask;

    public UIComplexImageButton CloseButton;
    public UIEquipmentActionButton ContractActionButton;
    public UIComplexImageButton RefreshContractsButton;
    public UIComplexImageButton MarkAllMessagesButton;
    public UIComplexImageButton DebugContractFinishButton;

    public UISprite LeftFrame;
    public UISprite RightFrame;
    public UISprite YellowFrame;
    public UISprite ContractFrame;
    public UISprite AwardsLeftOverlay;
    public UISprite AwardsRightOverlay;
    public UISprite ContractAwardsBackground;
    public UISprite ContractDurationIcon;
    public UISprite ContractInfoBackground;
    public UISprite TasksOverlay;

    public UILabel TitleLabel;
    public UILabel SelectedContractTitleLabel;
    public UILabel ContractDescriptionLabel;
    public UILabel ContractAwardsLabel;
    public UILabel ContractStateLabel;
    public UILabel ContractDurationTextLabel;
    public UILabel ContractDurationTimeLabel;
    public UILabel AvailableContractsLabel;
    public UILabel AvailableContractsCountLabel;
    public UILabel ConcludedContractsLabel;
    public UILabel ConcludedContractsCountLabel;
    public UILabel CompletedContractsLabel;
    public UILabel CompletedContractsCountLabel;
    public UILabel NewContractsLabel;
    public UILabel NewContractsTimeMinutesLabel;
    public UILabel NewContractsTimeSecondsLabel;

    public UITable CategoriesTable;

    public UITexture BackgroundImage;
    public UITexture Shade;

    public Material[] ContractsListMaterials;

    /// <summary>
    /// Returns null while no instance exists, so callers must check the result.
    /// </summary>
    public static UITexture WindowShade { get { return Instance != null ? Instance.Shade : null; } }

    UIPanel ContractsPanel;
    UIPanel ContractsScrollIndicatorsPanel;

    /// <summary>
    /// Assigned by AddToScene and cleared in OnDestroy.
    /// </summary>
    public static ContractsController Instance { get; private set; }
    /// <summary>
    /// Applied to Mode only on the preload reopen path of AddToScene.
    /// </summary>
    public static Modes RequestedMode { get; set; }
    /// <summary>
    /// Chooses between keeping one hidden instance (true) and pushing a fresh window on each open
    /// (false), in both AddToScene and RemoveFromScene.
    /// </summary>
    public static bool Preload { get; set; }
    /// <summary>
    /// Read once by Update, which then does a full item and info refresh and clears it; a fresh
    /// non-preload window sets it to true, a preload reopen sets it to false.
    /// </summary>
    public static bool ShouldRefreshOnNextUpdate { get; set; }

    /// <summary>
    /// Contract that updateList should select when it rebuilds; updateList sets it to null if no
    /// listed contract matches, and always after a contracts rebuild.
    /// </summary>
    public static int? RequestedContractID { get; set; }

    /// <summary>
    /// Lets Update center the duration row only the first time the duration icon is shown; nothing
    /// in this class sets it back to true.
    /// </summary>
    bool bUpdateDurationTimeLabel = true;
    UICamera OverlayCamera;
    UIPanel OverlayPanel;

    /// <summary>
    /// The setter limits the description to the prefab's default line count for contracts and sets
    /// 0 for messages. It rebuilds the list only in MESSAGES mode; for contracts the caller sets
    /// ContractsMode, whose setter does the rebuild.
    /// </summary>
    public Modes Mode 
    {
        get { return mode; }
        set
        {
            mode = value;
            ContractDescriptionLabel.maxLineCount = (Mode == Modes.CONTRACTS) ? defaultContractDescriptionLabelLinesCount : 0;

            TitleLabel.text = Mode == Modes.CONTRACTS ? Localization.Instance.Get("Contracts.Title") : Localization.Instance.Get("Messages.Title");
            MarkAllMessagesButton.Visible = mode == Modes.MESSAGES;
            updateWidgetsVisibility(mode == Modes.CONTRACTS);

            // Every mode change resets the frames to show only the yellow one.
            LeftFrame.Visible = false;
            RightFrame.Visible = false;
            YellowFrame.Visible = true;

            if (Mode == Modes.MESSAGES)
            {
                updateList();
                UpdateCounts();
            }
        }
    }

    /// <summary>
    /// The setter rebuilds the list even when the assigned value equals the current one.
    /// </summary>
    public ContractsModes ContractsMode 
    {
        get { return contractsMode; }
        set
        {
            contractsMode = value;

            updateList();
            UpdateCounts();
        }
    }

    Modes mode; // don't use mode - use property
    ContractsModes contractsMode; // don't use contractsMode - use property

    GameObject listItemPrefab;

    /// <summary>
    /// Horizontal gap between the duration time label and the duration icon, measured in Awake from
    /// the prefab layout and used by Update to lay out the duration row.
    /// </summary>
    float xOffsetBetweenDurationLabelAndIcon;
    /// <summary>
    /// Prefab x position of the rewards table, used to re-center it after each rewards rebuild.
    /// </summary>
    float xDefaultRewardsTablePos;
    /// <summary>
    /// Becomes true at the end of Start; until then no background texture is loaded, prevSelected
    /// is not tracked and switchVisibility skips the forced widget update.
    /// </summary>
    bool bInitialized;
    /// <summary>
    /// Captured in Start before any Mode change so the Mode setter can restore it in contracts
    /// mode.
    /// </summary>
    int defaultContractDescriptionLabelLinesCount;
    /// <summary>
    /// Item selected before the current one; when the selection moves away from it, its new-message
    /// flag or exclamation mark is cleared.
    /// </summary>
    UIContractsListItemData prevSelected;

    /// <summary>
    /// Handles three cases: first preload creates the instance under the main UI camera and leaves
    /// it hidden (Start hides it); a later preload call shows that instance again as a modal
    /// window; without Preload a new window is pushed unless one already exists.
    /// </summary>
    public static void AddToScene()
    {
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject testPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractsUI", typeof(GameObject));
                Instance = UITools.AddUIObject<ContractsController>(WindowManager.MainUICamera.gameObject, testPrefab);

                EventsManager.S.Contracts.CheckRefreshGeneratedContracts();
            }
            else
            {
                UIGlobal.OnWindowOpened(Instance);

                // In the preload path, when the contract system is not activated the method
                // returns here unless messages were requested.
                if (!ContractSystemSettings.S.ContractSystemActivationCondition && RequestedMode != Modes.MESSAGES)
                    return;

                EventsManager.S.Contracts.CheckRefreshGeneratedContracts();
                WindowManager.PushWindow<ContractsController>("Prefabs/UI/Contracts/ContractsUI", WindowManager.ShowFlags.Modal, Instance);

                ShouldRefreshOnNextUpdate = false;
                // Falls back to the last viewed contract so reopening restores the previous
                // selection.
                if (!RequestedContractID.HasValue)
                {
                    RequestedContractID = EventsManager.S.LastViewContractID;
                }

                // The preloaded instance was hidden by Start or RemoveFromScene, so this toggle
                // brings it back on-screen.
                Instance.switchVisibility();
                // Cleared so the first selection after reopening does not clear the marker of
                // whatever was selected when the window closed.
                Instance.prevSelected = null;
                Instance.Mode = RequestedMode;
                if (Instance.Mode == Modes.CONTRACTS)
                {
                    // The ID is copied first because the ContractsMode setter runs updateList,
                    // which sets RequestedContractID to null in contracts mode.
                    var t = RequestedContractID;
                    Instance.ContractsMode = ContractsModes.TIMED;
                    if (t != null)
                    {
                        // updateList already selected the matching item; this loop only scrolls
                        // the list to it.
                        for (int i = 0; i < Instance.ContractsList.ItemsList.size; ++i)
                        {
                            UIContractsListItemData item = (UIContractsListItemData)Instance.ContractsList.ItemsList[i];
                            if (item.Contract != null)
                            {
                                if (item.Contract.I.ID == t && t != null)
                                {
                                    Instance.ContractsList.ScrollToItem(item);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Refreshes draw-call materials of the panels whose updates were re-enabled by
                // switchVisibility.
                Instance.ContractsPanel.UpdateDrawcallsMaterials();
                Instance.ContractsList.Panel.UpdateDrawcallsMaterials();
                Instance.OverlayPanel.UpdateDrawcallsMaterials();
            }
        }
        else
        {
            // The generated-contract refresh check runs even when the window is already open; then
            // the method returns without pushing another window.
            EventsManager.S.Contracts.CheckRefreshGeneratedContracts();
            if (Instance != null)
                return;

            // Makes the first Update after opening do a full item and info refresh.
            ShouldRefreshOnNextUpdate = true;
            Instance = WindowManager.PushWindow<ContractsController>("Prefabs/UI/Contracts/ContractsUI", WindowManager.ShowFlags.Modal);
            UIGlobal.OnWindowOpened(Instance);
        }
    }

    /// <summary>
    /// Does nothing unless this window is on top. The selected entry counts as seen on close: its
    /// exclamation mark is removed in contracts mode and its message is marked as not new in
    /// messages mode.
    /// </summary>
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<ContractsController>())
            return;

        if (Instance.ContractsList.SelectedListItem != null)
        {
            UIContractsListItemData item = Instance.ContractsList.SelectedListItem as UIContractsListItemData;
            if (item.Message != null || item.Contract != null)
            {
                if (Instance.Mode == Modes.CONTRACTS)
                    EventsManager.S.Contracts.ContractsThatHaveExclamationMark.Remove(item.Contract.I.ID);
                else
                    item.Message.IsNew = false;
            }
        }

        Instance.ContractActionButton.Visible = true;
        // In preload mode the instance survives, so rewards and textures are released here and the
        // window is shifted off-screen before popping.
        if (Preload)
        {
            Instance.clearRewards();

            UITexturesManager.UnloadTexture(Instance.BackgroundImage);
            UITexturesManager.UnloadTexture(Instance.FirstTask.IconTexture);
            UITexturesManager.UnloadTexture(Instance.SecondTask.IconTexture);
            Instance.unloadContractsListTextures();
            Instance.switchVisibility();
        }

        WindowManager.PopWindow<ContractsController>(!Preload);
        // Unused assets are released after the window is popped, and PlayerContext is told about
        // it.
        Resources.UnloadUnusedAssets();
        PlayerContext.S.OnResourcesUnload();
        
        // Assigning the fitting window's RequestedMode to its own value has an effect only through
        // that property's setter.
        if (WindowManager.IsOnTop<FittingModeControler>())
        {
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        }
    }

    /// <summary>
    /// Closes the same way as the close button and expects Instance to be set.
    /// </summary>
    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    /// <summary>
    /// Returns null when the contract has no list item or the item has no cached button.
    /// </summary>
    public UIComplexImageButton GetContractsListButton(ListedContract contract)
    {
        UIVirtualListItemData item = ContractsList.GetItem(contract);
        return item != null ? item.cachedButton : null;
    }

    /// <summary>
    /// Routes to the contract or message detail view. In messages mode, once Start has finished,
    /// moving the selection away from an item marks that message as read, redraws its row and
    /// updates the counts.
    /// </summary>
    public void UpdateInfo(bool bUpdateBackground)
    {
        if (Mode == Modes.CONTRACTS)
            UpdateContractInfo(bUpdateBackground);
        else if (Mode == Modes.MESSAGES)
        {
            UpdateMessageInfo(bUpdateBackground);
            UIContractsListItemData item = ContractsList.SelectedListItem as UIContractsListItemData;
            if (bInitialized)
            {
                if (prevSelected != null && prevSelected != item)
                {
                    prevSelected.Message.IsNew = false;
                    ContractsList.UpdateItem(prevSelected);
                    UpdateCounts();
                }
                prevSelected = item;
            }
        }
    }

    /// <summary>
    /// Fills the detail panel for the selected contract, or shows an empty panel with a random
    /// background when no contract is selected.
    /// </summary>
    void UpdateContractInfo(bool bUpdateBackground)
    {
        UIContractsListItemData item = ContractsList.SelectedListItem as UIContractsListItemData;
        bool btakenState = item != null && item.Contract != null;
        updateWidgetsVisibility(btakenState);

        clearRewards();

        // The count labels stay hidden here even when updateWidgetsVisibility has just shown them.
        AvailableContractsLabel.Visible = false;
        AvailableContractsCountLabel.Visible = false;

        ConcludedContractsLabel.Visible = false;
        ConcludedContractsCountLabel.Visible = false;

        CompletedContractsLabel.Visible = false;
        CompletedContractsCountLabel.Visible = false;

        // The refresh button and its countdown show only for the timed list while contracts are
        // active.
        bool isTimedContracts = ContractsMode == ContractsModes.TIMED && PlayerContext.S.IsContractsActive;

        RefreshContractsButton.Visible = isTimedContracts;
        NewContractsLabel.Visible = isTimedContracts;
        NewContractsTimeMinutesLabel.Visible = isTimedContracts;
        NewContractsTimeSecondsLabel.Visible = isTimedContracts;

        if (!btakenState)
        {
            if (bUpdateBackground)
            {
                string[] arr = new string[] { "cbg_Mine", "cbg_Fight", "cbg_Trade", "cbg_Courier" };
                // Picks one of the four contract backgrounds at random, since there is no contract
                // type to match.
                string tstr = arr[UnityEngine.Random.Range(0, arr.Length)];

                setBackgroundTexture(tstr);
            }

            SelectedContractTitleLabel.text = string.Empty;
            ContractDescriptionLabel.text = string.Empty;
            ContractActionButton.Visible = false;

            return;
        }

        ListedContract contract = item.Contract;

        // Extraction maps to the mine picture, Destroy and Knockout to the fight picture, Trade to
        // trade and Delivery to courier; any other type passes null to setBackgroundTexture.
        if (bUpdateBackground)
        {
            ContractType type = Useful.GetContractType(contract.I);
            string tstr = null;

            switch (type)
            {
                case ContractType.Extraction:
                    tstr = "cbg_Mine";
                    break;
                case ContractType.Destroy:
                    tstr = "cbg_Fight";
                    break;
                case ContractType.Knockout:
                    tstr = "cbg_Fight";
                    break;
                case ContractType.Trade:
                    tstr = "cbg_Trade";
                    break;
                case ContractType.Delivery:
                    tstr = "cbg_Courier";
                    break;
            }

            setBackgroundTexture(tstr);
        }

        SelectedContractTitleLabel.text = contract.I.Name;
        ContractDescriptionLabel.text = contract.I.QuestDescription;

        // Active contracts have no action; otherwise the button phase is OVERDUE (0) for overdue
        // contracts and NORMAL (1) for the rest.
        ContractActionButton.Visible = item.Contract.Status != UIContractButton.ContractStatus.ACTIVE;
        if (ContractActionButton.Visible)
            ContractActionButton.Phase = (int)(item.Contract.Status == UIContractButton.ContractStatus.OVERDUE ? ActionButtonState.OVERDUE : ActionButtonState.NORMAL);

        string extendText = string.Empty;
        string acceptText = string.Empty;
        string extendPriceText = string.Empty;

        // The button has three text slots: slot 0 holds the extend text, slot 1 the extend price
        // and slot 2 the accept text. Only OVERDUE fills the first two, NORMAL and COMPLETED fill
        // slot 2, and other statuses leave all three empty.
        switch (item.Contract.Status)
        {
            case UIContractButton.ContractStatus.NORMAL:
                acceptText = Localization.Instance.Get("Contracts.ConcludeContract");
                break;
            case UIContractButton.ContractStatus.COMPLETED:
                acceptText = Localization.Instance.Get("Contracts.GrabRewards");
                break;
            case UIContractButton.ContractStatus.OVERDUE:
                extendPriceText = contract.I.ContractExtendPrice.ToString();
                extendText = Localization.Instance.Get("Contracts.ExtendContract");
                break;
        }

        // Cleared here because Update rewrites these labels every frame for active contracts.
        ContractDurationTextLabel.text = string.Empty;
        ContractDurationTimeLabel.text = string.Empty;

        ContractDurationIcon.alpha = 0;

        ContractActionButton.SetText(extendText);
        ContractActionButton.SetText(2, acceptText);
        ContractActionButton.SetText(1, extendPriceText);

        // Both task slots are filled: a taken contract shows its live progress, an untaken one
        // shows fresh progress built from its task definitions. A slot without a task is hidden,
        // so a one-task contract hides SecondTask.
        Events.TaskProgress taskProgress = null;
        for (int i = 0; i < 2; ++i)
        {
            QuestWindowTask windowTask = i == 0 ? FirstTask : SecondTask;
            if (contract.IsTaken)
            {
                taskProgress = i < contract.TakenContract.TaskProgress.Count ? contract.TakenContract.TaskProgress[i] : null;
            }
            else
            {
                taskProgress = i < contract.I.Tasks.Length ? contract.I.Tasks[i].CreateProgress() : null;
            }

            windowTask.Visible = taskProgress != null;
            if (windowTask.Visible)
            {
                windowTask.ShowButton.Clickable = true;
                windowTask.SetData(taskProgress, item.Contract);
            }
        }

        // The same reward list is passed twice with different flags, and fixed rewards are
        // converted into item rewards by ID and amount before being added.
        addRewards(RewardsTable, contract.I.Reward.Rewards, false);
        addItemRewards(RewardsTable, contract.I.Reward.Rewards, true);
        if (contract.I.ContractFixedReward != null)
        {
            addItemRewards(RewardsTable, contract.I.ContractFixedReward.Select(ida => (Rewards.Reward)new Rewards.ItemReward(ida.ID, ida.Amount)).ToList(), true);
        }

        // Lay the table out first so its width is known, then center it on the prefab x position.
        RewardsTable.Reposition();
        RewardsTable.CenterHorizontally(xDefaultRewardsTablePos);

        // Same selection rule as messages: leaving a contract removes its exclamation mark and
        // redraws its row.
        if (bInitialized)
        {
            if (prevSelected != null && prevSelected != item)
            {
                EventsManager.S.Contracts.ContractsThatHaveExclamationMark.Remove(prevSelected.Contract.I.ID);
                ContractsList.UpdateItem(prevSelected);
                UpdateCounts();
            }

            prevSelected = item;
        }
        // AddToScene uses this ID when no contract is requested.
        EventsManager.S.LastViewContractID = contract.I.ID;
    }

    public void UpdateCounts()
    {
    }

    /// <summary>
    /// Always sets the messages background; when no message is selected, title and text are
    /// cleared.
    /// </summary>
    void UpdateMessageInfo(bool bUpdateBackground)
    {
        if (bUpdateBackground)
            setBackgroundTexture("Messages");

        clearRewards();

        UIContractsListItemData item = ContractsList.SelectedListItem as UIContractsListItemData;
        if (item == null || item.Contract == null && item.Message == null)
        {
            SelectedContractTitleLabel.text = string.Empty;
            ContractDescriptionLabel.text = string.Empty;
            return;
        }

        SelectedContractTitleLabel.text = item.Message.Title;
        ContractDescriptionLabel.text = item.Message.Text;
    }

    /// <summary>
    /// Acts on the selected contract by status: NORMAL takes it and swaps the row's contract for
    /// the taken one, COMPLETED completes it and rebuilds the list, OVERDUE pays the extend price
    /// or opens the bank window when real money is short. prevSelected is cleared first so the
    /// following refresh does not treat the current row as the one left behind.
    /// </summary>
    void onContractActionButtonClick(UIComplexImageButton button)
    {
        if (Mode == Modes.CONTRACTS && ContractsList.SelectedListItem != null)
        {
            prevSelected = null;

            UIContractsListItemData item = (UIContractsListItemData)ContractsList.SelectedListItem;
            var contr = item.Contract;
            switch (contr.Status)
            {
                case UIContractButton.ContractStatus.NORMAL:
                    {
                        ContractGameEvent takenContract = contr.Take();
                        item.Contract = new ListedContract(takenContract, takenContract.ReceivedIndex);
                        ContractsList.UpdateItem(item);
                        UpdateInfo(false);
                        UpdateCounts();
                        break;
                    }
                case UIContractButton.ContractStatus.COMPLETED:
                    {
                        // The button animation is skipped because completing the contract rebuilds
                        // the whole list.
                        button.skipAnimation();
                        contr.Complete();
                        updateList();
                        UpdateCounts();
                        break;
                    }
                case UIContractButton.ContractStatus.OVERDUE:
                    {
                        if (PlayerContext.S.RealMoney < contr.I.ContractExtendPrice)
                        {
                            UIGlobal.ShowGoToBankWindow();
                        }
                        else
                        {
                            PlayerContext.S.RealMoney -= contr.I.ContractExtendPrice;
                            SocialStats.S.ReportDataGeneralMetric("extend_contract", contr.I.IsAutoGenerated ? contr.I.AutoGeneratedInfoID : contr.I.ID, 1, PlayerContext.S.Level, contr.I.ContractExtendPrice);
                            contr.Extend();
                            ContractsList.UpdateItem(item);
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Charges ListReloadCost in real money, or opens the bank window when the player has less,
    /// then regenerates contracts and rebuilds the list.
    /// </summary>
    void onRefreshButtonClick(UIComplexImageButton button)
    {
        if (PlayerContext.S.RealMoney < ContractSystemSettings.S.ListReloadCost)
        {
            UIGlobal.ShowGoToBankWindow();
        }
        else
        {
            PlayerContext.S.RealMoney -= ContractSystemSettings.S.ListReloadCost;
            SocialStats.S.ReportDataGeneralMetric("reload_contract", 0, 1, PlayerContext.S.Level, ContractSystemSettings.S.ListReloadCost);
            EventsManager.S.Contracts.RefreshGeneratedContracts();

            updateList();
            UpdateCounts();
        }
    }

    /// <summary>
    /// Marks every message as read and redraws all rows in one pass.
    /// </summary>
    void onMarkAllMessagesButtonClick(UIComplexImageButton button)
    {
        foreach (MessagesManager.Message message in EventsManager.S.Messages.Messages)
        {
            message.IsNew = false;
        }
        ContractsList.UpdateItems();
        UpdateCounts();
    }

    void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    /// <summary>
    /// Closes through a transition instead of popping the window directly.
    /// </summary>
    private void closeWindow()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<ContractsController>(false);
    }

    /// <summary>
    /// Loads from "Textures/" + quality path + "/Stations/" with the given name only while the
    /// window is visible and initialized; otherwise it unloads, so a hidden preloaded window keeps
    /// no background loaded.
    /// </summary>
    void setBackgroundTexture(string textureName)
    {
        if (bVisible && bInitialized)
            UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath() + "/Stations/", textureName);
        else
            UITexturesManager.UnloadTexture(BackgroundImage);
    }

    /// <summary>
    /// Measures the label-to-icon gap before Update moves either widget, and finds the overlay
    /// camera and panel used by switchVisibility and AddToScene.
    /// </summary>
    void Awake()
    {
        bInvertTooltipX = true;

        xOffsetBetweenDurationLabelAndIcon = ContractDurationTimeLabel.cachedTransform.localPosition.x - ContractDurationIcon.cachedTransform.localPosition.x;

        OverlayCamera = GetComponentInChildren<UICamera>();
        OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
    }

    /// <summary>
    /// Loads the list and reward prefabs (a missing one is only logged), captures layout defaults,
    /// wires the buttons and sets static texts. It builds the first list while bInitialized is
    /// still false, so no background loads and no selection marker is cleared. Under Preload it
    /// then hides the window and releases task and list textures.
    /// </summary>
    void Start()
    {
        listItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractsListItem", typeof(GameObject));
        rewardButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractEquipmentRewardButton", typeof(GameObject));
        largeRewardButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Contracts/ContractSimpleRewardButton", typeof(GameObject));
        if (listItemPrefab == null || rewardButtonPrefab == null || largeRewardButtonPrefab == null)
        {
            Log.Print("List item prefab was not found!");
        }

        defaultContractDescriptionLabelLinesCount = ContractDescriptionLabel.maxLineCount;

        xDefaultRewardsTablePos = RewardsTable.cachedTransform.localPosition.x;

        CloseButton.onClick = onCloseButtonClick;
        ContractActionButton.onClick = onContractActionButtonClick;
        RefreshContractsButton.onClick = onRefreshButtonClick;
        MarkAllMessagesButton.onClick = onMarkAllMessagesButtonClick;

        DebugContractFinishButton.Visible = false;

        ContractAwardsLabel.text = Localization.Instance.Get("QuestWindow.Awards");
        RefreshContractsButton.SetText(Localization.Instance.Get("Contracts.RefreshFor"));
        RefreshContractsButton.SetText(1, ContractSystemSettings.S.ListReloadCost.ToString());

        MarkAllMessagesButton.SetText(Localization.Instance.Get("Messages.MarkAllMessages"));

        AvailableContractsLabel.text = Localization.Instance.Get("Contracts.AvailableContracts");
        ConcludedContractsLabel.text = Localization.Instance.Get("Contracts.ConcludedContracts");
        CompletedContractsLabel.text = Localization.Instance.Get("Contracts.CompletedContracts");
        NewContractsLabel.text = Localization.Instance.Get("Contracts.NewContracts");

        ContractStateLabel.text = string.Empty;
        ContractsPanel = GetComponent<UIPanel>();
        ContractsScrollIndicatorsPanel = ContractsList.ScrollIndicators.GetComponent<UIPanel>();
        ContractsList.Initialize(listItemPrefab, 5, ContractsListMaterials);
        CategoriesTable.ForceReposition();
        CategoriesTable.DisableHeightReposition = true;

        updateList();
        UpdateCounts();

        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);

        if (Preload)
        {
            switchVisibility();
            UITexturesManager.UnloadTexture(FirstTask.IconTexture);
            UITexturesManager.UnloadTexture(SecondTask.IconTexture);
            unloadContractsListTextures();
        }

        bInitialized = true;
    }

    /// <summary>
    /// Real time at which Update next does a light item refresh; 0 means none has been scheduled
    /// yet.
    /// </summary>
    float listRefreshTime;

    /// <summary>
    /// Works only while the window is visible, on top and in contracts mode; the refresh countdown
    /// updates even when no contract is selected.
    /// </summary>
    void Update()
    {
        if (!bVisible || !WindowManager.IsOnTop<ContractsController>() || Mode != Modes.CONTRACTS)
            return;

        TimeSpan updateTime = EventsManager.S.Contracts.NextContractsListRefresh - DateTime.UtcNow;
        if (NewContractsTimeMinutesLabel.Visible && NewContractsTimeSecondsLabel.Visible)
        {
            NewContractsTimeMinutesLabel.text = UITools.GetMinutes(updateTime);
            NewContractsTimeSecondsLabel.text = UITools.GetSeconds(updateTime);
        }

        UIContractsListItemData item = ContractsList.SelectedListItem as UIContractsListItemData;
        // Everything below, including the pending refresh, runs only while a contract is selected.
        if (item == null || item.Contract == null)
            return;

        ListedContract contract = item.Contract;
        
        // A pending full refresh runs once and then schedules light refreshes every real-time
        // second; for example, a refresh at time 10.0 schedules the next one for 11.0.
        if (ShouldRefreshOnNextUpdate)
        {
            ContractsList.RefreshItems();
            UpdateInfo(false);
            UpdateCounts();
            ShouldRefreshOnNextUpdate = false;
            listRefreshTime = SpaceTime.realtimeSinceStartup + 1;
        }
        else if (listRefreshTime != 0 && SpaceTime.realtimeSinceStartup >= listRefreshTime)
        {
            ContractsList.RefreshItems(false);
            listRefreshTime = SpaceTime.realtimeSinceStartup + 1;
        }

        // An active timed contract shows the time-left caption and hours, minutes and seconds; the
        // caption is followed by one space when the quality multiplier is not 1 and two spaces
        // when it is.
        if (item != null && item.Contract.Status == UIContractButton.ContractStatus.ACTIVE)
        {
            if (item.Contract.I.IsContractUnlimitedDuration)
            {
                ContractDurationIcon.alpha = 0;
            }
            else
            {
                ContractDurationTextLabel.text = Localization.Instance.Get("Contracts.ActiveContractTTL") + (UIQuality.GetMultiplier() != 1 ? " " : "  ");

                ContractDurationTimeLabel.text =
                    UITools.GetHours(contract.TakenContract.TimeLeft) + " " +
                    UITools.GetMinutes(contract.TakenContract.TimeLeft) + " " +
                    UITools.GetSeconds(contract.TakenContract.TimeLeft);

                ContractDurationIcon.alpha = 1;
            }

            // One-time centering on the contract frame: width = caption width + time width + 2 ×
            // gap − icon scale. With widths 100 and 80, gap 30 and icon scale 20, width is 220 and
            // the caption starts at frame x − 110.
            if (bUpdateDurationTimeLabel && ContractDurationIcon.alpha == 1)
            {
                bUpdateDurationTimeLabel = false;
                float width = UITools.getLabelWidth(ContractDurationTextLabel) + UITools.getLabelWidth(ContractDurationTimeLabel) + xOffsetBetweenDurationLabelAndIcon * 2 - ContractDurationIcon.cachedTransform.localScale.x;
                UITools.RepositionX(
                    ContractDurationTextLabel.cachedTransform,
                    Mathf.Round(ContractFrame.cachedTransform.localPosition.x - width * 0.5f))
                    ;
            }

            // Each frame the icon is placed after the caption and the time after the icon, so
            // changing text widths keep the same gaps.
            float widthOffset = Mathf.Round(UITools.getLabelWidth(ContractDurationTextLabel));
            UITools.RepositionX(
                ContractDurationIcon.cachedTransform,
                Mathf.Round(ContractDurationTextLabel.cachedTransform.localPosition.x +
                widthOffset + xOffsetBetweenDurationLabelAndIcon - ContractDurationIcon.cachedTransform.localScale.x));

            UITools.RepositionX(ContractDurationTimeLabel.cachedTransform,
                Mathf.Round(ContractDurationIcon.cachedTransform.localPosition.x + xOffsetBetweenDurationLabelAndIcon));
        }
    }

    /// <summary>
    /// Starts true; switchVisibility flips it, so calls must alternate between hiding and showing.
    /// </summary>
    bool bVisible = true;
    /// <summary>
    /// Hides or shows the window without deactivating it by moving every direct child of the window
    /// and of the overlay camera 120000 units along x. It then forces widget updates (only after
    /// Start), switches the overlay camera and stops or resumes updates of the four panels.
    /// </summary>
    void switchVisibility()
    {
        bVisible = !bVisible;

        int i;
        for (i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? 120000 : -120000));
        }

        for (i = 0; i < OverlayCamera.transform.childCount; ++i)
        {
            Transform child = OverlayCamera.transform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? 120000 : -120000));
        }

        if (bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(transform);
            UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
        }

        UITools.SetCameraState(OverlayCamera, bVisible);

        ContractsList.Panel.DisableUpdates = !bVisible;
        ContractsScrollIndicatorsPanel.DisableUpdates = !bVisible;
        ContractsPanel.DisableUpdates = !bVisible;
        OverlayPanel.DisableUpdates = !bVisible;
    }

    /// <summary>
    /// Releases all textures and clears Instance so the next AddToScene builds a new window.
    /// </summary>
    void OnDestroy()
    {
        UITexturesManager.UnloadTexture(BackgroundImage);
        UITexturesManager.UnloadTexture(FirstTask.IconTexture);
        UITexturesManager.UnloadTexture(SecondTask.IconTexture);
        unloadContractsListTextures();

        Instance = null;
    }

    /// <summary>
    /// The message object is the row ID; a null message uses the controller itself as ID.
    /// </summary>
    private UIContractsListItemData AddMessage(MessagesManager.Message message)
    {
        UIContractsListItemData item = new UIContractsListItemData();
        item.ID = message;
        item.Message = message;
        item.Owner = ContractsList;
        item.Mode = Mode;

        if (message == null)
            item.ID = this;
        ContractsList.Add(item);

        return item;
    }

    /// <summary>
    /// The contract is the row ID; AddContract(null) adds an empty placeholder row with the
    /// controller as ID, used when a list has no entries.
    /// </summary>
    private UIContractsListItemData AddContract(ListedContract contract)
    {
        UIContractsListItemData item = new UIContractsListItemData();
        item.ID = contract;
        item.Contract = contract;
        item.Owner = ContractsList;
        item.Mode = Mode;

        if (contract == null)
            item.ID = this;

        ContractsList.Add(item);

        return item;
    }
	
    /// <summary>
    /// Sprites are shown or hidden through alpha and the other widgets through Visible; the
    /// duration icon is always hidden here and Update shows it again for active contracts.
    /// </summary>
    void updateWidgetsVisibility(bool bVisible)
	{
        AwardsLeftOverlay.alpha = bVisible ? 1 : 0;
        AwardsRightOverlay.alpha = bVisible ? 1 : 0;
        ContractAwardsBackground.alpha = bVisible ? 1 : 0;
        ContractInfoBackground.alpha = bVisible ? 1 : 0;
        TasksOverlay.alpha = bVisible ? 1 : 0;
        ContractDurationIcon.alpha = 0;

        FirstTask.Visible = bVisible;
        SecondTask.Visible = bVisible;

        RefreshContractsButton.Visible = bVisible;
        ContractActionButton.Visible = bVisible;

        ContractAwardsLabel.Visible = bVisible;

        AvailableContractsLabel.Visible = bVisible;
        AvailableContractsCountLabel.Visible = bVisible;

        ConcludedContractsLabel.Visible = bVisible;
        ConcludedContractsCountLabel.Visible = bVisible;

        CompletedContractsLabel.Visible = bVisible;
        CompletedContractsCountLabel.Visible = bVisible;

        ContractDurationTextLabel.Visible = bVisible;
        ContractDurationTimeLabel.Visible = bVisible;
        ContractStateLabel.Visible = bVisible;

        NewContractsLabel.Visible = bVisible;
        NewContractsTimeMinutesLabel.Visible = bVisible;
        NewContractsTimeSecondsLabel.Visible = bVisible;
    }

    /// <summary>
    /// Rebuilds the list between Lock and Unlock. With bSaveSelection it keeps the scroll position
    /// and the selected contract's ID, which requires a selected row holding a contract. The
    /// requested contract is selected while rows are added; with no request, or in messages mode,
    /// the first row is selected. An empty list gets a placeholder row, and UpdateInfo(true) then
    /// refreshes the details.
    /// </summary>
    public void updateList(bool bSaveSelection = false)
    {
        float scrollPos = 0;

        if (bSaveSelection)
        {
            scrollPos = ContractsList.GetScrollPos();
            RequestedContractID = ((UIContractsListItemData)ContractsList.SelectedListItem).Contract.I.ID;
        }


        ContractsList.Lock();
        ContractsList.ClearAll();
        ContractsList.ResetScrolling();
        ContractsList.SelectedListItem = null;
        if (Mode == Modes.CONTRACTS)
        {
            IEnumerable<ListedContract> list = null;
            if (ContractsMode == ContractsModes.TIMED)
            {
                list = EventsManager.S.Contracts.AllContracts;
            }
            else if (ContractsMode == ContractsModes.UNLIMITED)
            {
                list = EventsManager.S.Contracts.UnlimitedTimeContracts;
            }

            bool found = false;

            foreach (var taken in list)
            {
                var item = AddContract(taken);
                if (RequestedContractID.HasValue)
                {
                    if (taken.I.ID == RequestedContractID.Value && RequestedContractID != null)
                    {
                        found = true;
                        item.UpdateSelection = (ContractsList.SelectedListItem != item);
                        ContractsList.SelectedListItem = item;
                    }
                }
            }
            if (!found)
            {
                RequestedContractID = null;
            }
            // A placeholder row keeps the list from being empty, so the first-row selection below
            // always finds a row.
            if (ContractsList.Items == 0)
                AddContract(null);
        }
        else if (Mode == Modes.MESSAGES)
        {
            foreach (var message in EventsManager.S.Messages.Messages)
            {
                AddMessage(message);
            }
            if (ContractsList.Items == 0)
                AddContract(null);
        }

        if (!RequestedContractID.HasValue || Mode == Modes.MESSAGES)
        {
            UIContractsListItemData newSelectListItem = (UIContractsListItemData)ContractsList.GetItemByIndex(0);
            if (newSelectListItem != null)
                newSelectListItem.UpdateSelection = (ContractsList.SelectedListItem != newSelectListItem);
            ContractsList.SelectedListItem = newSelectListItem;
        }

        if (bSaveSelection)
        {
            ContractsList.SetScrollPos(scrollPos);
        }
        ContractsList.Unlock();

        UpdateInfo(true);

        // The request is used up by this rebuild, and the first light refresh is scheduled one
        // second later.
        if (Mode == Modes.CONTRACTS)
        {
            RequestedContractID = null;
            listRefreshTime = SpaceTime.realtimeSinceStartup + 1;
        }
    }

    /// <summary>
    /// Releases each list button's icon texture, skipping buttons that are gone, and marks the
    /// texture as changed when it still exists.
    /// </summary>
    void unloadContractsListTextures()
    {
        for (int i = 0; i < ContractsList.ButtonsList.size; ++i)
        {
            var button = (UIContractButton) ContractsList.ButtonsList[i];
            if (button == null || button.gameObject == null )
                continue;
            UITexturesManager.UnloadTexture(button.IconTexture);
            if(button.IconTexture != null)
                button.IconTexture.MarkAsChangedLite();
        }
    }

    /// <summary>
    /// Values are used as the phase index of ContractActionButton.
    /// </summary>
    private enum ActionButtonState
    {
        OVERDUE = 0,
        NORMAL = 1,
    }

    private enum ContractLabelState
    {
        COMPLETED = 0,
        OVERDUE = 1,
    }

    /// <summary>
    /// Selects which contract collection updateList shows: AllContracts for TIMED,
    /// UnlimitedTimeContracts for UNLIMITED.
    /// </summary>
    public enum ContractsModes
    {
        TIMED = 0,
        UNLIMITED = 1,
    }

    public enum Modes
    {
        CONTRACTS = 0,
        MESSAGES = 1,
    }
}
