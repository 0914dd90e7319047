/*
 * Runs the sale-action lifecycle: it activates configured sale actions when their conditions and
 * timelines allow, retires them when they lapse, and opens their windows under a global cooldown
 * plus per-action intervals. Init stores the singleton and starts two endless loops once the game
 * is unpaused. One loop calls FirstUpdate once, then Update repeatedly. The other calls
 * RefreshTimes. Active action ids, launch times, periodic indices, blocks, last-shown times and
 * the cooldown state are the only members serialized (opt-in), so they survive reloads. Every id
 * is resolved through EditorParsedData.S.SaleActions.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;

using Data;

#endregion



[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public class SaleActionsManager
{
    /// <summary>
    /// Time of the last window opened through the global cooldown. DateTime.MinValue makes the
    /// first check pass at once, because the hours elapsed since it are huge.
    /// </summary>
    [JsonProperty]
    private DateTime globalCooldownLastWindowShow;
    /// <summary>
    /// When the priority ladder was last reset to -1. It is compared against the
    /// updatingTimeForActionsList setting.
    /// </summary>
    [JsonProperty]
    private DateTime globalCooldownLastReset;
    /// <summary>
    /// Priority of the last globally shown action. Only actions with a strictly higher priority are
    /// candidates until the next reset. -1 means nothing has been shown yet.
    /// </summary>
    [JsonProperty]
    private int globalCooldownLastActionPriority;

    public SaleActionsManager()
    {
        this.SingleStartActionsLaunchTimes = new Dictionary<int, DateTime>();
        this.PeriodicActionsIndex = new Dictionary<int, int>();
        this.ActionsBlockedTillTimes = new Dictionary<int, DateTime>();
        this.ActionWindowLastShown = new Dictionary<int, DateTime>();
        this.globalCooldownLastWindowShow = DateTime.MinValue;
        this.globalCooldownLastReset = DateTime.MinValue;
        this.globalCooldownLastActionPriority = -1;
    }

    /// <summary>
    /// Ids of currently running actions, kept in insertion order. ActiveActions and all the filters
    /// below resolve them to SaleAction objects on each call.
    /// </summary>
    [JsonProperty]
    private List<int> activeActions = new List<int>();
    public IEnumerable<SaleAction> ActiveActions => this.activeActions.Select(a => EditorParsedData.S.SaleActions[a]);

    public static SaleActionsManager S { get; private set; }

    [JsonProperty]
    public Dictionary<int, DateTime> SingleStartActionsLaunchTimes { get; private set; }
    [JsonProperty]
    public Dictionary<int, int> PeriodicActionsIndex { get; private set; }
    [JsonProperty]
    public Dictionary<int, DateTime> ActionsBlockedTillTimes { get; private set; }
    [JsonProperty]
    public Dictionary<int, DateTime> ActionWindowLastShown { get; private set; }
    [JsonProperty]
    public DateTime? FuelActionEndTime { get; set; }
    /// <summary>
    /// Not marked JsonProperty, so it is not saved. Init sets it to float.MinValue.
    /// </summary>
    public float LastActionWindowClosedTime { get; set; }

    public void Init()
    {
        // The singleton must be set before the loops start, because Update and callers elsewhere
        // reach the manager through S.
        S = this;
        this.LastActionWindowClosedTime = float.MinValue;

        // Nothing is scheduled until the player context is unpaused. Then the update loop starts
        // after WaitGameTime(1) and repeats forever, since its condition always returns true, with
        // a Wait(1) before each Update.
        new Async().Wait(() => !PlayerContext.S.IsPaused)
                   .Do(() =>
                   {
                       new Async("SaleActionsManager.Update").WaitGameTime(1)
                          .Do(this.FirstUpdate)
                          .Repeat(() => new Async().Wait(1).Do(() => this.Update()), () => true)
                          .Run();
                       new Async("SaleActionsManager.RefreshTimes").Repeat(() => new Async().Wait(1).Do(this.RefreshTimes), () => true).Run();
                   })
                   .Run();
    }

    /// <summary>
    /// Reconciles actions restored from the save. Lapsed or disabled ones are removed with
    /// OnRemove, and the rest are restarted with OnStart(false), unlike the OnStart(true) used for
    /// fresh activations in Update.
    /// </summary>
    private void FirstUpdate()
    {
        // ToArray materializes the matches first, so removing from activeActions inside the loop
        // does not change the sequence being enumerated.
        var removeEnum = this.activeActions.Select(a => EditorParsedData.S.SaleActions[a]).Where(a => !a.TimeLine.IsActiveNow || !a.IsEnabled).ToArray();
        foreach (var act in removeEnum)
        {
            this.activeActions.Remove(act.ID);
            act.OnRemove();
        }

        foreach (var act in this.activeActions.Select(a => EditorParsedData.S.SaleActions[a]))
        {
            act.OnStart(false);
        }

        this.RefreshList();
    }

    /// <summary>
    /// Each tick it adds newly eligible actions, removes lapsed ones, refreshes the list if either
    /// happened, then tries one global-cooldown window and any due non-cooldown windows.
    /// </summary>
    private void Update()
    {
        bool isRefreshingList = false;
        // Add if needed
        if (!PlayerContext.S.IsCommonCheater)
        {
            // Candidates are visited by ascending Priority. Because activeActions grows during the
            // loop, the first action of a UniqueGroupID to pass wins, and its group-mates are
            // skipped. For example, with priorities 2 and 5 in one group, only the priority-2
            // action starts.
            foreach (var act in EditorParsedData.S.SaleActions.Values.Where(a => a.IsEnabled).OrderBy(a => a.Priority))
            {
                if (this.activeActions.Any(id => id == act.ID))
                    continue;

                if (!act.IsActive || !(bool)act.ActivationCondition)
                    continue;

                if (!(bool)act.InstantActivationCondition)
                    continue;

                if (!act.TimeLine.IsActiveNow)
                    continue;

                if (!string.IsNullOrEmpty(act.UniqueGroupID) && this.activeActions.Any(id => EditorParsedData.S.SaleActions[id].UniqueGroupID == act.UniqueGroupID))
                    continue;

                // Single and Simple actions stamp their launch time only once. A later run keeps
                // the original stamp.
                if (act.TimeLine.Type == BonusAndSaleTimeLine.Types.Single || act.TimeLine.Type == BonusAndSaleTimeLine.Types.Simple)
                {
                    if (!S.SingleStartActionsLaunchTimes.ContainsKey(act.ID))
                    {
                        S.SingleStartActionsLaunchTimes[act.ID] = DateTime.UtcNow;
                    }
                }
                else if (act.TimeLine.Type == BonusAndSaleTimeLine.Types.Repeatable || act.TimeLine.Type == BonusAndSaleTimeLine.Types.Weekly || act.TimeLine.Type == BonusAndSaleTimeLine.Types.Periodic)
                {
                    DateTime last;
                    bool b = S.SingleStartActionsLaunchTimes.TryGetValue(act.ID, out last);
                    // Repeatable, Weekly and Periodic actions restart when no stamp exists or the
                    // previous run has ended. For example, a launch at hour 0 with
                    // DurationAfterLaunch of 24h restamps only after hour 24.
                    if (!b || DateTime.UtcNow > last + act.TimeLine.DurationAfterLaunch)
                    {
                        S.SingleStartActionsLaunchTimes[act.ID] = DateTime.UtcNow;

                        // A Periodic action counts its launches: 0 on the first, then 1, 2 and so
                        // on, on each restamp.
                        if (act.TimeLine.Type == BonusAndSaleTimeLine.Types.Periodic)
                        {
                            if (!this.PeriodicActionsIndex.ContainsKey(act.ID))
                            {
                                this.PeriodicActionsIndex[act.ID] = 0;
                            }
                            else
                            {
                                this.PeriodicActionsIndex[act.ID] = this.PeriodicActionsIndex[act.ID] + 1;
                            }
                        }
                    }
                }
                else if (act.TimeLine.Type == BonusAndSaleTimeLine.Types.Fueling)
                {
                    // A Fueling action's end time is the current time plus how long the player
                    // needs to reach full fuel.
                    this.FuelActionEndTime = DateTime.UtcNow + PlayerContext.S.TimeLeftTillFullFuel;
                }

                this.activeActions.Add(act.ID);
                act.OnStart(true);
                isRefreshingList = true;
            }
        }

        // Removal also fires when InstantActivationCondition turns false, so an action can drop
        // out while its timeline is still running.
        var removeArr = this.activeActions.Select(a => EditorParsedData.S.SaleActions[a]).Where(a => !a.TimeLine.IsActiveNow || !a.IsEnabled || !(bool)a.InstantActivationCondition).ToArray();
        foreach (var act in removeArr)
        {
            this.activeActions.Remove(act.ID);
            isRefreshingList = true;
            act.OnRemove();
        }

        if (isRefreshingList)
            this.RefreshList();

        // The global window is considered only when at least timeBetweenActions hours have passed
        // since the last one. Both settings are cast to int hours.
        if (((DateTime.UtcNow - globalCooldownLastWindowShow).TotalHours) >= (int)EditorParsedData.S.Settings["timeBetweenActions"])
        {
            // Once updatingTimeForActionsList hours pass, the threshold returns to -1 and every
            // priority becomes eligible again.
            if ((DateTime.UtcNow - globalCooldownLastReset).TotalHours >= (int)EditorParsedData.S.Settings["updatingTimeForActionsList"])
            {
                globalCooldownLastReset = DateTime.UtcNow;
                globalCooldownLastActionPriority = -1;
            }

            SaleAction fullscreenAction = null;

            //Group global cooldown actions by priority. Get first group
            var firstMinimalPriorityGroup = this.activeActions.Select(a => EditorParsedData.S.SaleActions[a]).
                Where(a => !a.IsNotGlobalCooldownAction && a.Priority > globalCooldownLastActionPriority).GroupBy(a => a.Priority).
                    MinBy(ag => ag.Key);

            //Get random action from the group
            if (firstMinimalPriorityGroup != null)
            {
                // One action is picked at random from the lowest eligible priority. For example,
                // with active priorities 1, 1 and 3, one of the two priority-1 actions shows
                // first. The next cooldown then offers 3, and after that nothing until the reset.
                fullscreenAction = firstMinimalPriorityGroup.ToArray().Random();
            }

            if (fullscreenAction != null)
            {
                bool isShowCond = (fullscreenAction.ShowWindowCondition == null || (bool)fullscreenAction.ShowWindowCondition);

                bool isHyper = PlayerContext.S.IsPrepareHyper;

                bool isPvp = PlayerContext.S.IsPvpCondition;
                // The cooldown stamp and priority are recorded only when every gate passes, so a
                // blocked attempt retries on the next tick.
                if (isShowCond && EventsManager.S.CanDialogBeShown(false) && !this.IsSomeNetworkOpInProgress() && !isHyper && !isPvp)
                {
                    this.globalCooldownLastActionPriority = fullscreenAction.Priority;
                    this.globalCooldownLastWindowShow = DateTime.UtcNow;
                    this.ShowActionWindow(fullscreenAction.ID);
                }
            }
        }

        // Actions flagged IsNotGlobalCooldownAction bypass the cooldown and are shown in priority
        // order. Each is throttled by its own last-shown time.
        foreach (var smallAction in this.activeActions.Select(a => EditorParsedData.S.SaleActions[a]).Where(a => a.IsNotGlobalCooldownAction).OrderBy(a => a.Priority))
        {
            DateTime lastShowTime;
            bool lastShowTimeExists = this.ActionWindowLastShown.TryGetValue(smallAction.ID, out lastShowTime);

            // With no recorded show, the action is due at once. Otherwise strictly more than
            // WindowShowMinIntervalHours must have elapsed.
            if (lastShowTimeExists)
            {
                if (!((DateTime.UtcNow - lastShowTime).TotalHours > smallAction.WindowShowMinIntervalHours))
                    continue;
            }

            bool isShowCond = (smallAction.ShowWindowCondition == null || (bool)smallAction.ShowWindowCondition);

            bool isHyper = PlayerContext.S.IsPrepareHyper;

            bool isPvp = PlayerContext.S.IsPvpCondition;

            if (isShowCond && EventsManager.S.CanDialogBeShown(false) && !this.IsSomeNetworkOpInProgress() && !isHyper && !isPvp)
            {
                this.ShowActionWindow(smallAction.ID);
            }
        }
    }

    /// <summary>
    /// Reports whether a Twitter sign-in, a Twitter post or a Facebook post is in progress. Any of
    /// them suppresses automatic windows.
    /// </summary>
    private bool IsSomeNetworkOpInProgress()
    {
        return TwitterPlugin.S.IsAuthInProgress || SocialStats.S.IsTwPostInProgress || SocialStats.S.IsFbPostInProgress;
    }

    /// <summary>
    /// Defers the list rebuild until the free-space screen is current and its actions list is
    /// visible with no window or transition active. It then rebuilds the list and refreshes the
    /// timers.
    /// </summary>
    public void RefreshList()
    {
        new Async()
            .Wait(() => FreeSpaceModeController.IsInitialized && FreeSpaceModeController.Instance.ActionsList.Visible && !WindowManager.HasWindows &&
                         !UITransitionManager.IsAnimationInProgress && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
            .Do(() =>
            {
                FreeSpaceModeController.Instance.UpdateActionsList();
                this.RefreshTimes();
            }).RunImmediate();
    }

    /// <summary>
    /// The same visibility gate as RefreshList, minus the screen check. When it fails, this tick
    /// simply does nothing.
    /// </summary>
    private void RefreshTimes()
    {
        if (FreeSpaceModeController.IsInitialized && FreeSpaceModeController.Instance.ActionsList.Visible && !WindowManager.HasWindows &&
            !UITransitionManager.IsAnimationInProgress)
        {
            FreeSpaceModeController.Instance.ActionsList.RefreshItems(false);
        }
    }

    public void ShowActionWindow(int id)
    {
        var data = EditorParsedData.S;
        var action = data.SaleActions[id];

        // Re-checks the dialog permission with true, the hyper preparation state, the enabled flag
        // and the instant condition. Automatic and external callers share this guard.
        if (!EventsManager.S.CanDialogBeShown(true) || PlayerContext.S.IsPrepareHyper || !action.IsEnabled || !(bool)action.InstantActivationCondition)
            return;

        // The last-shown time is stamped before dispatch. So a global-cooldown action also gets an
        // entry, and a runtime type with no branch below only has its time recorded.
        this.ActionWindowLastShown[id] = DateTime.UtcNow;

        if (action is BankSaleAction)
        {
            this.ShowBankSaleActionWindow(action as BankSaleAction);
        }
        else if (action is BonusBoxAction)
        {
            this.ShowBoxBonusActionWindow(action as BonusBoxAction);
        }
        else if (action is SocialAction)
        {
            // Social actions reuse the bank-sale window, ActionWindow.
            this.ShowBankSaleActionWindow(action as SocialAction);
        }
        else if (action is StarterPackAction)
        {
            this.ShowStarterPackWindow(action as StarterPackAction);
        }
        else if (action is VotingAction)
        {
            RatingWindow.ActionInfo = action as VotingAction;
            RatingWindow.WindowMode = RatingWindow.WindowModes.DEFAULT;
            UITransitionManager.Instance.StartTransition<RatingWindow>();
        }
        else if (action is FuelAction)
        {
            this.ShowFuelActionWindow(action as FuelAction);
        }
        else if (action is DirectItemBuyAction)
        {
            this.ShowInAppWindow(action as DirectItemBuyAction);
        }
        else if (action is PvpTournamentAction)
        {
            this.ShowPvpActionWindow(action as PvpTournamentAction, false, 0);
        }
    }

    public void ShowFuelActionWindow(FuelAction action)
    {
        ActionWindow.ActionInfo = action;
        UITransitionManager.Instance.StartTransition<ActionWindow>();
    }
    private void ShowBankSaleActionWindow(SaleAction action)
    {
        ActionWindow.ActionInfo = action;
        UITransitionManager.Instance.StartTransition<ActionWindow>();
    }

    private void ShowBoxBonusActionWindow(BonusBoxAction action)
    {
        SuperActionWindow.ActionInfo = action;
        UITransitionManager.Instance.StartTransition<SuperActionWindow>();
    }

    private void ShowStarterPackWindow(StarterPackAction action)
    {
        PackActionWindow.ActionInfo = action;
        UITransitionManager.Instance.StartTransition<PackActionWindow>();
    }

    /// <summary>
    /// No in-app purchase window opens while a purchase is already in progress.
    /// </summary>
    private void ShowInAppWindow(DirectItemBuyAction action)
    {
        if (!SocialStats.S.IsBuyInProgress)
        {
            InAppWindow.ActionInfo = action;
            UITransitionManager.Instance.StartTransition<InAppWindow>();
        }
    }

    public void ShowPvpActionWindow(PvpTournamentAction action, bool isFinished, int finishPlace)
    {
        PVPActionWindow.ActionInfo = action;
        PVPActionWindow.IsFinished = isFinished;
        PVPActionWindow.FinishPlace = finishPlace;
        UITransitionManager.Instance.StartTransition<PVPActionWindow>();
    }

    /// <summary>
    /// Returns the Multiplier of the first active BankSaleAction in activation order, or 1 when
    /// none is active.
    /// </summary>
    public float GetCurrencyMultiplier(Currency type)
    {
        return this.ActiveActions.OfType<BankSaleAction>().FirstOrDefault()?.Multiplier ?? 1;
    }

    /// <summary>
    /// The id is first looked up as a sale action, then as an active complex event's TemplateID.
    /// First throws when neither matches.
    /// </summary>
    public void CompleteActionOrComplexEvent(int id)
    {
        BonusAndSaleTimeLine timeLine;

        SaleAction action;
        if (EditorParsedData.S.SaleActions.TryGetValue(id, out action))
        {
            timeLine = action.TimeLine;
        }
        else
        {
            var complexEvent = ComplexEventManager.S.ActiveEvents.First(a => a.TemplateID == id);
            complexEvent.OnCompleted();
            timeLine = complexEvent.I.TimeLine;
        }

        // Simple and Single actions get their launch time reset to DateTime.MinValue. Calendar
        // actions are blocked forever. Any other type is blocked until its recorded launch plus
        // DurationAfterLaunch, and the dictionary indexer throws if no launch was recorded for the
        // id.
        if (timeLine.Type == BonusAndSaleTimeLine.Types.Simple || timeLine.Type == BonusAndSaleTimeLine.Types.Single)
            this.SingleStartActionsLaunchTimes[id] = DateTime.MinValue;
        else if (timeLine.Type == BonusAndSaleTimeLine.Types.Calendar)
            this.ActionsBlockedTillTimes[id] = DateTime.MaxValue;
        else
            this.ActionsBlockedTillTimes[id] = this.SingleStartActionsLaunchTimes[id] + timeLine.DurationAfterLaunch;
    }

    internal void OnSaleActionsUpdated()
    {
        EditorParsedData.S.RefreshActions();
    }
}
