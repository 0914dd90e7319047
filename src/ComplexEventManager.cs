/*
 * Keeps the list of running complex events. It starts them from editor templates, stops them when
 * they lapse and decides when their windows appear. Init sets the static instance, re-initializes
 * events restored from a save and starts a repeating job that calls Update after each one-second
 * wait. Each Update pass runs in a fixed order: start new events, remove disabled or expired ones
 * and run their finish actions, tick the rest, refresh the sale actions list if anything changed,
 * then show windows. Windows are shown first under a shared global cooldown and then under each
 * event's own interval. Launch times and window show times are kept in SaleActionsManager, and
 * every add or remove is mirrored into EventsManager. ComplexEventStaticInfo holds the template
 * data read from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Conditions;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Only members marked JsonProperty are saved: the active events and the three global cooldown
/// fields, so the cooldown survives a reload.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ComplexEventManager
{
    /// <summary>
    /// Assigned only in Init, so it stays null until Init has run.
    /// </summary>
    public static ComplexEventManager S { get; private set; }
    [JsonProperty] public List<ComplexEvent> ActiveEvents { get; private set; }
    /// <summary>
    /// MinValue makes the first global cooldown check pass at once.
    /// </summary>
    [JsonProperty] private DateTime globalCooldownLastWindowShow;
    [JsonProperty] private DateTime globalCooldownLastReset;
    /// <summary>
    /// Only events with a priority value above this one qualify for the next global window, until
    /// the periodic reset puts it back to -1.
    /// </summary>
    [JsonProperty] private int globalCooldownLastEventPriority;

    public ComplexEventManager()
    {
        ActiveEvents = new List<ComplexEvent>();

        globalCooldownLastWindowShow = DateTime.MinValue;
        globalCooldownLastReset = DateTime.MinValue;
        // -1 lets events with priority 0 or higher pass the strict greater-than filter.
        globalCooldownLastEventPriority = -1;
    }

    public void Init()
    {
        S = this;

        // The repeat predicate returns true on every check, so the wait-then-Update step has no
        // end condition.
        new Async("ComplexEventManager.Update")
            .Repeat(
                () => new Async()
                    .Wait(1)
                    .Do(Update),
                () => true)
            .Run();

        // Runs after S is assigned, so restored events can reach the manager during their setup.
        foreach (var e in ActiveEvents)
        {
            e.OnDeserializedInit();
        }
    }

    private void Update()
    {
        // While loading, or before free space mode is ready, nothing starts, stops, ticks or
        // shows.
        if (PlayerContext.S.IsLoading || !FreeSpaceModeController.IsInitialized)
            return;

        // Collects changes so the sale actions list is refreshed only once, at the end of the
        // pass.
        bool activeEventsChanged = false;

        // Start new conditionally activated events
        if (!PlayerContext.S.IsCommonCheater)
        {
            // A template starts when it is enabled, not already active by template ID, its
            // condition holds and its timeline is active now. It also needs either no unique
            // group, or no active event in its group and no Simple or Single template of that
            // group with a recorded launch time. A one-shot group member that has launched once
            // therefore blocks the rest of its group for as long as that entry stays.
            foreach (
                var e in
                EditorParsedData.S.ComplexEvents.Values.Where(
                    a =>
                        a.IsEnabled && !ActiveEvents.Any(b => b.TemplateID == a.ID) && a.ActivationCondition &&
                        a.TimeLine.IsActiveNow && (string.IsNullOrEmpty(a.UniqueGroupID) ||
                                                   !ActiveEvents.Any(b => b.I.UniqueGroupID == a.UniqueGroupID)
                                                   &&
                                                   !SaleActionsManager.S.SingleStartActionsLaunchTimes.Keys.Any(b =>
                                                       EditorParsedData.S.ComplexEvents.ContainsKey(b) &&
                                                       EditorParsedData.S.ComplexEvents[b].UniqueGroupID ==
                                                       a.UniqueGroupID &&
                                                       (EditorParsedData.S.ComplexEvents[b].TimeLine.Type ==
                                                        BonusAndSaleTimeLine.Types.Simple ||
                                                        EditorParsedData.S.ComplexEvents[b].TimeLine.Type ==
                                                        BonusAndSaleTimeLine.Types.Single)))))
            {
                // One-shot timelines keep their first launch time; a later restart does not
                // overwrite it.
                if (e.TimeLine.Type == BonusAndSaleTimeLine.Types.Single ||
                    e.TimeLine.Type == BonusAndSaleTimeLine.Types.Simple)
                {
                    if (!SaleActionsManager.S.SingleStartActionsLaunchTimes.ContainsKey(e.ID))
                        SaleActionsManager.S.SingleStartActionsLaunchTimes[e.ID] = DateTime.UtcNow;
                }
                else if (e.TimeLine.Type == BonusAndSaleTimeLine.Types.Repeatable ||
                         e.TimeLine.Type == BonusAndSaleTimeLine.Types.Weekly ||
                         e.TimeLine.Type == BonusAndSaleTimeLine.Types.Periodic)
                {
                    // The launch time is refreshed only if none exists or the previous run has
                    // passed. Example: launched at 10:00 with DurationAfterLaunch of 2h, a restart
                    // at 11:00 keeps 10:00, while one at 12:30 records 12:30.
                    DateTime dtLastTime;
                    var success = SaleActionsManager.S.SingleStartActionsLaunchTimes.TryGetValue(e.ID, out dtLastTime);
                    if (!success || DateTime.UtcNow > dtLastTime + e.TimeLine.DurationAfterLaunch)
                    {
                        SaleActionsManager.S.SingleStartActionsLaunchTimes[e.ID] = DateTime.UtcNow;
                        // The periodic index is 0 on the first launch and grows by one on each
                        // later refreshed launch.
                        if (e.TimeLine.Type == BonusAndSaleTimeLine.Types.Periodic)
                        {
                            if (!SaleActionsManager.S.PeriodicActionsIndex.ContainsKey(e.ID))
                                SaleActionsManager.S.PeriodicActionsIndex[e.ID] = 0;
                            else
                                SaleActionsManager.S.PeriodicActionsIndex[e.ID]++;
                        }
                    }
                }

                // Added here and to both EventsManager lists so they stay in step; the removal
                // loop below undoes all three.
                var ce = ComplexEvent.Create(e.ID, e.Type);
                ActiveEvents.Add(ce);
                EventsManager.S.ActiveEvents.Add(ce.GameEvent);
                EventsManager.S.Opt.ActiveEventIDs.Add(ce.GameEvent.TemplateID);
                activeEventsChanged = true;
            }
        }

        // Stop conditionally lost events
        // Either by complete or by conditions
        ComplexEvent[] eventsToClear =
            ActiveEvents.Where(a => !a.I.IsEnabled || !a.I.TimeLine.IsActiveNow)
                .ToArray();
        // Loops over a copied array because ActiveEvents is changed inside the loop.
        foreach (ComplexEvent ce in eventsToClear)
        {
            ActiveEvents.Remove(ce);
            EventsManager.S.ActiveEvents.Remove(ce.GameEvent);
            EventsManager.S.Opt.ActiveEventIDs.Remove(ce.GameEvent.TemplateID);
            EventsManager.S.StopEventTracking(ce.GameEvent.TemplateID, false, true);
            activeEventsChanged = true;
            // Finish actions run whether the event was disabled or its timeline ended, each with a
            // null argument.
            if (ce.I.FinishActions != null)
                foreach (Actions.Action a in ce.I.FinishActions)
                {
                    a.Execute(null);
                }
        }

        // Tick all active events
        foreach (ComplexEvent ce in ActiveEvents)
        {
            // Ticking comes after removal, so an event dropped in this pass is not ticked.
            ce.Update();
        }

        if (activeEventsChanged)
            PlayerContext.S.SaleActions.RefreshList();

        // Show windows in sequence if there is no cooldown on global window
        if ((DateTime.UtcNow - globalCooldownLastWindowShow).TotalHours >=
            (int) EditorParsedData.S.Settings["timeBetweenActions"])
        {
            // Сбрасываем приоритет эвента только в том случае, если прошло достаточно времени с момента предыдущего сброса
            if ((DateTime.UtcNow - globalCooldownLastReset).TotalHours >=
                (int) EditorParsedData.S.Settings["updatingTimeForActionsList"])
            {
                // Example: with timeBetweenActions 2 and updatingTimeForActionsList 24, a global
                // window appears at most every 2 hours. The priority floor resets at most once per
                // 24 hours, and only inside a pass where the global cooldown has elapsed.
                globalCooldownLastReset = DateTime.UtcNow;
                globalCooldownLastEventPriority = -1;
            }

            // The candidates are global-cooldown events whose priority is above the floor. They
            // are grouped by priority, the group with the smallest value is taken and one member
            // is picked at random. Example: floor 2 and active priorities 1, 3, 3, 5 gives group
            // 3, and one of its two events is picked.
            ComplexEvent eTarget = null;

            // Find events with priority higher than last global cooldown event priority
            var geGroup =
                ActiveEvents.Where(a => !a.I.IsNotGlobalCooldownEvent && a.I.WindowShowPriority > globalCooldownLastEventPriority)
                    .GroupBy(a => a.I.WindowShowPriority)
                    .MinBy(ag => ag.Key);

            // Universal group of events with same windowPriority - random option selection
            if (geGroup != null)
                eTarget = Useful.Random(geGroup.ToArray());

            // Show most prioritized event
            if (eTarget != null && EventsManager.S.CanDialogBeShown(false) &&
                !PlayerContext.S.IsPrepareHyper && !PlayerContext.S.Pvp.IsOpponentSearchNotAvailable)
            {
                // Floor and cooldown are recorded before ShowEventWindow, so they apply even when
                // that method returns without opening a window.
                globalCooldownLastEventPriority = eTarget.I.WindowShowPriority;
                globalCooldownLastWindowShow = DateTime.UtcNow;

                ShowEventWindow(eTarget);
            }
        }

        // Show windows with own minimum intervals
        foreach (ComplexEvent ce in ActiveEvents.Where(a => a.I.IsNotGlobalCooldownEvent).OrderBy(a => a.I.WindowShowPriority))
        {
            // Events that skip the global cooldown are walked in ascending priority, and every one
            // that passes its checks is shown in the same pass. The check is inclusive: if last
            // shown at 10:00 with a 4h interval, the event is skipped until after 14:00.
            DateTime windowLastShow;
            // Keyed by template ID, the same dictionary ShowEventWindow writes to.
            bool exist = SaleActionsManager.S.ActionWindowLastShown.TryGetValue(ce.TemplateID, out windowLastShow);

            // Event window was shown at least once
            if (exist)
            {
                // Min interval between the same event not passed yet
                if ((DateTime.UtcNow - windowLastShow).TotalHours <= ce.I.WindowShowMinIntervalHours)
                {
                    continue;
                }
            }

            if (EventsManager.S.CanDialogBeShown(false) &&
                !PlayerContext.S.IsPrepareHyper && !PlayerContext.S.Pvp.IsOpponentSearchNotAvailable)
            {
                // All conditions satisfied - showing event window
                ShowEventWindow(ce);
            }
        }
    }

    /// <summary>
    /// Checks enablement, timeline and dialog state again, then opens the window for the event's
    /// type. The last-shown time is recorded for any event that gets past the early returns,
    /// including types that match no branch and open nothing.
    /// </summary>
    public void ShowEventWindow(ComplexEvent evnt)
    {
        if (!evnt.I.IsEnabled || !evnt.I.TimeLine.IsActiveNow || !EventsManager.S.CanDialogBeShown(true) || PlayerContext.S.IsPrepareHyper)
        {
            return;
        }

        if (evnt.I.Type == ComplexEventTypes.DestroyFleets ||
            evnt.I.Type == ComplexEventTypes.ReceiveLevelAndDestroyBoss)
        {
            EventsWindow.Event = evnt;
            UITransitionManager.Instance.StartTransition<EventsWindow>(true, null);
        }
        else if (evnt.I.Type == ComplexEventTypes.ExecuteChronicle)
        {
            AdventureActionWindow.Event = evnt;
            UITransitionManager.Instance.StartTransition<AdventureActionWindow>(true, null);
        }
        else if (evnt.I.Type == ComplexEventTypes.Halloween)
        {
            // Counts as active if an EventsManager event carries the referenced non-null chronicle
            // ID, or the chronicle is among the not-started adventure chronicles. Otherwise the
            // method returns before the last-shown time is written.
            bool activeChronicle = EventsManager.S.ActiveEvents.Any(e => e.I.ChronicleID == evnt.I.ReferencedChronicleID &&
                                                                   e.I.ChronicleID != null) ||
                                   EventsManager.S.Contracts.NotStartedAdventureChronicles.Contains(evnt.I.ReferencedChronicleID);

            if (!activeChronicle)
                return;

            HalloweenActionWindow.Event = evnt;
            UITransitionManager.Instance.StartTransition<HalloweenActionWindow>(true, null);
        } 
        else if (evnt.I.Type == ComplexEventTypes.Tgd)
        {
            // Same chronicle check as the Halloween branch, and the same window class is opened.
            bool activeChronicle = EventsManager.S.ActiveEvents.Any(e => e.I.ChronicleID == evnt.I.ReferencedChronicleID &&
                                                                   e.I.ChronicleID != null) ||
                                EventsManager.S.Contracts.NotStartedAdventureChronicles.Contains(evnt.I.ReferencedChronicleID);

            if (!activeChronicle)
                return;

            HalloweenActionWindow.Event = evnt;
            UITransitionManager.Instance.StartTransition<HalloweenActionWindow>(true, null);
        }

        SaleActionsManager.S.ActionWindowLastShown[evnt.TemplateID] = DateTime.UtcNow;
    }

    public ItemsNeededToInteract GetCurrentItemsNeededToAttackFleets(int fleetId)
    {
        // Only the first Halloween event is looked at. The requirement comes back only when the
        // fleet template ID is listed in it; null means no requirement.
        var halloweenEvent = ActiveEvents.OfType<HalloweenComplexEvent>().FirstOrDefault();

        if (halloweenEvent == null)
            return null;

        var itemsNeededToAttackFleets =
            ((HalloweenComplexEventStaticInfo) halloweenEvent.I.SpecificInfo).ItemsNeededToAttackFleets;

        if (itemsNeededToAttackFleets.ObjectTemplateIDs.Contains(fleetId))
            return itemsNeededToAttackFleets;

        return null;
    }

    public ItemsNeededToInteract GetCurrentItemsNeededToMineAsteroid(int astId)
    {
        // Mirrors the fleet lookup, using the first ThanksGivingEvent and its asteroid list.
        var thanksGivingEvent = ActiveEvents.OfType<ThanksGivingEvent>().FirstOrDefault();

        if (thanksGivingEvent == null)
            return null;

        var itemsNeededToMineAsteroid =
            ((ThanksEventStaticInfo) thanksGivingEvent.I.SpecificInfo).ItemsNeededToMineAsteroids;

        if (itemsNeededToMineAsteroid.ObjectTemplateIDs.Contains(astId))
            return itemsNeededToMineAsteroid;

        return null;
    }
}

/// <summary>
/// TimeLine and SpecificInfo carry no JsonProperty; they are filled in AdditionalDeserialize from
/// the raw JSON object.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ComplexEventStaticInfo>))]
public class ComplexEventStaticInfo : IAdditionalDeserializable
{
    public ComplexEventStaticInfo()
    {
    }

    [JsonProperty("id")]
    public int ID { get; private set; }

    public BonusAndSaleTimeLine TimeLine { get; private set; }

    [JsonConverter(typeof(ConditionJsonConverter))]
    [JsonProperty("conditions")]
    public Condition ActivationCondition { get; private set; }

    [JsonProperty("active")]
    public bool IsEnabled { get; private set; }

    [JsonConverter(typeof(RewardJsonConverter))]
    [JsonProperty("awards")]
    public Rewards.MultipleRewards Reward { get; private set; }

    [JsonProperty("description")]
    public string Description { get; private set; }

    [JsonProperty("rewardDescription")]
    public string RewardDescription { get; private set; }

    [JsonProperty("title")]
    private string systemName;

    [JsonProperty("shortName")]
    private string gameName;

    /// <summary>
    /// Prefers shortName and falls back to title when shortName is null or empty. The setter writes
    /// only the short name, so setting it empty brings title back.
    /// </summary>
    public string Name
    {
        get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; }
        set { gameName = value; }
    }

    [JsonProperty("quests")]
    public Events.TaskStaticInfo[] Tasks { get; set; }

    [JsonProperty("icon")]
    public string Icon { get; private set; }

    [JsonProperty("windowImage")]
    public string PersonaImageName { get; private set; }

    [JsonProperty("background")]
    public string BackgroundImageName { get; private set; }

    [JsonProperty("unique")]
    public string UniqueGroupID { get; private set; }

    //min hours for showing a window after closure
    [JsonProperty("timeBetweenGameEventsDisplays")]
    public float WindowShowMinIntervalHours { get; private set; }

    //window priority
    [JsonProperty("priority")]
    public int WindowShowPriority { get; private set; }

    //global cooldown
    [JsonProperty("common")]
    public bool IsNotGlobalCooldownEvent { get; private set; }

    /// <summary>
    /// Executed with a null argument by the manager when the event is removed.
    /// </summary>
    [JsonProperty("finishAction")]
    public Actions.Action[] FinishActions { get; private set; }

    /// <summary>
    /// Matched against chronicle IDs before Halloween and Tgd windows are opened.
    /// </summary>
    [JsonProperty("chronicle")]
    public int ReferencedChronicleID { get; private set; }

    [JsonProperty("type")]
    [JsonConverter(typeof(StringEnumConverter))]
    public ComplexEventTypes Type { get; private set; }

    [JsonProperty("taskAfterTask")]
    public bool ShowInfoOnlyForCompletedTasks { get; private set; }

    /// <summary>
    /// Stays null for types without a case in the switch, such as ExecuteChronicle.
    /// </summary>
    public SpecificComplexEventStaticInfo SpecificInfo { get; private set; }

    /// <summary>
    /// Relies on ID and Type being set already: the timeline is built from the first element of the
    /// settings array, and Type picks the specific info class.
    /// </summary>
    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        TimeLine = new BonusAndSaleTimeLine(ID, serializer, obj["settigs"][0]);
        JToken specificSetting = obj["gameEventSettings"];

        switch (Type)
        {
            case ComplexEventTypes.DestroyFleets:
            case ComplexEventTypes.ReceiveLevelAndDestroyBoss:
                SpecificInfo = new SimpleComplexEventStaticInfo((JObject) specificSetting);
                break;
            case ComplexEventTypes.Halloween:
                SpecificInfo = new HalloweenComplexEventStaticInfo((JObject) specificSetting);
                break;
            case ComplexEventTypes.Tgd:
                SpecificInfo = new ThanksEventStaticInfo((JObject) specificSetting);
                break;
        }
    }
}
