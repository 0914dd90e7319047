/*
 * Keeps the player's game-event state and moves events through their life cycle: launching,
 * tracking task progress, completing, cooldowns and main chronicle progression. The whole state is
 * saved through Newtonsoft.Json opt-in serialization. Only members marked for saving are written,
 * so the lookup sets, the launch candidates and the pending delayed launches are rebuilt each
 * session. The constructor sets the static S and builds the root launch candidates. OnDeserialized
 * and Init then rebuild and repair loaded data, and Start runs 0.2-second polling loops once
 * loading ends. Gameplay hooks such as KillEnemy or TradeSell find matching unfinished tasks
 * through GetTasks and advance them. The dialog and window methods queue their UI through the
 * single-slot WindowsLock and the Can* checks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

using Newtonsoft.Json;

using Events.TaskStaticInfos;

/// <summary>
/// Opt-in mode writes only members marked JsonProperty, so Opt, CanBeLaunchedEventsWithoutOwner,
/// delayedLaunchEvents and the Async handles start fresh after every load.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class EventsManager
{
	/// <summary>
	/// Hash-set mirrors of ActiveEvents (by TemplateID) and CompletedEvents, used for quick
	/// Contains checks in the polling loops. Every add or remove on those lists in this class is
	/// paired with the same change here, and OnDeserialized rebuilds both sets after a load.
	/// </summary>
	public class Optimization
	{
		public HashSet<int> ActiveEventIDs;
		public HashSet<int> CompletedEventIDs;
	}
	public Optimization Opt { get; private set; }

	/// <summary>
	/// Set in the constructor, so it points at the most recently constructed instance, including
	/// one created while a save is deserialized.
	/// </summary>
	public static EventsManager S { get; private set; }

	/// <summary>
	/// Template IDs whose launch is already scheduled after a delay. The Contains check stops a
	/// second schedule from the next 0.2-second tick. Removing an ID before the timer fires cancels
	/// that launch, because the delayed callback launches only when its own Remove succeeds.
	/// </summary>
	private List<int> delayedLaunchEvents = new List<int>();

	/// <summary>
	/// Count of 1, so only one holder at a time. Free-space dialogs and the chronicle finish window
	/// acquire it through WaitOne. Dialogs release it when their panel closes; the finish window
	/// releases it when its opening transition ends.
	/// </summary>
	public AsyncSemaphore WindowsLock = new AsyncSemaphore("WindowsLock", 1);

	/// <summary>
	/// Handles for the polling loops created in startAsync, kept so OnDestroy can dispose them.
	/// </summary>
	private Async eventsWithoutOwnerCheck;
	private Async contractsExpirationCheck;
	private Async chronicleQuestLaunch;

	[JsonProperty]
	private Dictionary<int, int> chronicleGeneratedIDs;

	[JsonProperty]
	public int GeneratedContractNextID { get; set; }
	public Events.TaskProgress CurrentShownTask { get; set; }

	/// <summary>
	/// Template IDs of finished non-repeating events, in completion order; Opt.CompletedEventIDs
	/// mirrors it for lookups.
	/// </summary>
	[JsonProperty]
	public List<int> CompletedEvents { get; private set; }
	/// <summary>
	/// Running event instances. Init drops instances that failed to load.
	/// </summary>
	[JsonProperty]
	public List<GameEvent> ActiveEvents { get; private set; }
	/// <summary>
	/// Cooldown records for repeating events. CompleteEvent adds one through
	/// RepeatedEventAddToCooldown, and RepeatedEventCanBeLaunched consumes it once it reports it
	/// can be launched.
	/// </summary>
	[JsonProperty]
	public List<Events.RepeatedEventStatus> RepeatedEventStatuses { get; private set; }
	[JsonProperty]
	public ContractsManager Contracts { get; private set; }
	[JsonProperty]
	public MessagesManager Messages { get; private set; }

	/// <summary>
	/// Next quest of each race's main chronicle chain, or -1 after the last chronicle. A race with
	/// no key has not been set up yet; the chronicleQuestLaunch loop fills it in.
	/// </summary>
	[JsonProperty]
	public Dictionary<Races, int> NextChronicleQuest { get; private set; }
	/// <summary>
	/// Per race, whether the chronicleQuestLaunch loop may launch NextChronicleQuest. It is cleared
	/// when a chronicle ends and set again when the next first quest is auto-started.
	/// </summary>
	[JsonProperty]
	public Dictionary<Races, bool> IsChronicleStarted { get; private set; }

	/// <summary>
	/// Saved references to event actions, each stored as an event ID plus an action UUID and
	/// resolved on demand.
	/// </summary>
	[JsonProperty]
	public List<PermanentAction> PermanentActions { get; private set; }

	[JsonProperty]
	public int LastViewTabIndex { get; set; }
	[JsonProperty]
	public int? LastViewChronicleID { get; set; }
	[JsonProperty]
	public int LastViewContractID { get; set; }

	/// <summary>
	/// For every NEW event with starting dialog this contains how many ongoing processes ends with
	/// calling PlayDialogInWindow (seen in log). It's a kind of rough "calling stack depth"
	/// to limit linear/recursive call of dialog starts.
	/// </summary>
	private int startingDialogForEventCount;
	/// <summary>
	/// Incremented by PlayDialogForEvent whenever it queues a dialog behind a wait. Decremented,
	/// never below 0, when a window dialog activates or a waiting station dialog starts. Every
	/// change is logged by the setter.
	/// </summary>
	public int StartingDialogForEventCount
	{
		get { return startingDialogForEventCount; }
		private set
		{
			startingDialogForEventCount = value;
			Log.Info(Log.Subsystems.Interface, "StartingDialogForEventCount: " + StartingDialogForEventCount);
		}
	}

	/// <summary>
	/// Candidates the eventsWithoutOwnerCheck loop scans every 0.2 seconds. Entries are only ever
	/// appended: chain roots in the constructor, followers of completed events in Init and
	/// AddToCompleted. Completed or active entries are skipped by the loop instead of removed.
	/// </summary>
	public List<GameEventLaunchInfo> CanBeLaunchedEventsWithoutOwner { get; private set; }

	/// <summary>
	/// Ordered list of events tracked (clickable) at FreeSpace tasks list.
	/// </summary>
	[JsonProperty]
	private List<TrackedEventData> trackedEventsList = new List<TrackedEventData>();
	/// <summary>
	/// Exposes the same list instance, so changes made through it bypass the tracking requests that
	/// TrackEvent and StopEventTracking send to the free-space UI.
	/// </summary>
	public List<TrackedEventData> TrackedEventsList { get { return trackedEventsList; } }

	/// <summary>
	/// Json.NET constructs the manager through this constructor before filling in saved members, so
	/// a loaded game also gets the root launch candidates and the empty Opt sets built here.
	/// </summary>
	public EventsManager()
	{
		S = this;
		Opt = new Optimization()
		{
			ActiveEventIDs = new HashSet<int>(),
			CompletedEventIDs = new HashSet<int>()
		};
		// Keeps events that launch without an owner: no contracts, quests or dialog contracts, and
		// no dialogs belonging to a main chronicle. Each must have no owners or be flagged to
		// auto-launch away from its owner's station, and must be a chain root (no
		// PreviousEventID). Followers join later, once their predecessor completes.
		CanBeLaunchedEventsWithoutOwner =
			new List<GameEventLaunchInfo>(
				from a in Data.EditorParsedData.S.GameEventLaunchInfos.Values
				where (a.Type != GameEventType.Dialog || (!a.ChronicleID.HasValue || !Data.EditorParsedData.S.Chronicles[a.ChronicleID.Value].IsMain)) &&
					a.Type != GameEventType.Contract && a.Type != GameEventType.Quest && a.Type != GameEventType.DialogContract
					&& (a.Owners == null || a.AutoLaunchEventNotOnOwnerStation)
					&& a.PreviousEventID == null
				select a);
		ActiveEvents = new List<GameEvent>();
		CompletedEvents = new List<int>();
		RepeatedEventStatuses = new List<Events.RepeatedEventStatus>();
		Contracts = new ContractsManager();
		Messages = new MessagesManager();

		chronicleGeneratedIDs = new Dictionary<int, int>();
		// Only initial value assigned here; GeneratedContractNextID is otherwise read and written
		// from outside this class.
		GeneratedContractNextID = int.MinValue;
		NextChronicleQuest = new Dictionary<Races, int>();
		IsChronicleStarted = new Dictionary<Races, bool>();

		PermanentActions = new List<PermanentAction>();
	}

	/// <summary>
	/// Runs after Json.NET has populated the lists, rebuilding the unsaved lookup sets from them.
	/// Init depends on these sets, so it must run afterwards.
	/// </summary>
	[System.Runtime.Serialization.OnDeserialized]
	private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
	{
		Opt.ActiveEventIDs = new HashSet<int>(ActiveEvents.Select(a => a.TemplateID));
		Opt.CompletedEventIDs = new HashSet<int>(CompletedEvents);
	}

	/// <summary>
	/// Repairs a loaded game; a new game has nothing to repair. The steps run in order: restore
	/// contract and event instances, add followers whose predecessor is already completed, drop
	/// broken events, refresh contract rewards, repair completion chains, finish events whose tasks
	/// were already done, then make sure main chronicle quests are tracked.
	/// </summary>
	public void Init(bool isNew)
	{
		if (isNew)
			return;

		Contracts.OnDeserializedInit();
		foreach (var evnt in ActiveEvents)
			evnt.OnDeserializedInit();

		// Same filter as the constructor, but for chain followers: events not yet completed whose
		// PreviousEventID is already in the completed set.
		CanBeLaunchedEventsWithoutOwner.AddRange(
				from a in Data.EditorParsedData.S.GameEventLaunchInfos.Values
				where !Opt.CompletedEventIDs.Contains(a.ID) &&
					(a.Type != GameEventType.Dialog || (!a.ChronicleID.HasValue || !Data.EditorParsedData.S.Chronicles[a.ChronicleID.Value].IsMain)) &&
					a.Type != GameEventType.Contract && a.Type != GameEventType.Quest && a.Type != GameEventType.DialogContract
					&& (a.Owners == null || a.AutoLaunchEventNotOnOwnerStation)
					&& a.PreviousEventID != null && Opt.CompletedEventIDs.Contains(a.PreviousEventID.Value)
				select a);

		//No reason to have broken active events
		foreach (var a in ActiveEvents.Where(a => a.IsFailedToLoad).ToArray())
		{
			ActiveEvents.Remove(a);
			Opt.ActiveEventIDs.Remove(a.TemplateID);
		}

		//Experiment: updates the rewards
		foreach (var a in ActiveEvents.Where(a => a.I.Type == GameEventType.Contract))
			a.I.FixRewardForContract();
		// Walks a copy, because the loop removes unknown IDs and appends missing ancestors.
		// Completed IDs missing from static data are dropped. Every ancestor along PreviousEventID
		// is then forced into the completed set. Example: chain 10→20→30 with only 30 saved as
		// completed adds 20 and then 10. Each walk always goes up to the chain root.
		foreach (var templateId in CompletedEvents.ToArray())
		{
			GameEventLaunchInfo launchInfo;
			if (!Data.EditorParsedData.S.GameEventLaunchInfos.TryGetValue(templateId, out launchInfo))
			{
				CompletedEvents.Remove(templateId);
				Opt.CompletedEventIDs.Remove(templateId);
				// Any change to the completed set flags the contracts manager to rebuild its check
				// list.
				Contracts.IsCheckListNeedsUpdate = true;
				continue;
			}
			while (launchInfo.PreviousEventID != null)
			{
				launchInfo = Data.EditorParsedData.S.GameEventLaunchInfos[launchInfo.PreviousEventID.Value];
				if (!Opt.CompletedEventIDs.Contains(launchInfo.ID))
				{
					Log.Print("Event " + launchInfo.ID + " should be already completed, adding to completed");
					CompletedEvents.Add(launchInfo.ID);
					Opt.CompletedEventIDs.Add(launchInfo.ID);
					Contracts.IsCheckListNeedsUpdate = true;
				}
			}
		}

		// Events saved with all tasks done get their completion handler now. Ordinary contracts
		// are left alone, and adventure contracts claim their reward directly. Both selections are
		// copied to arrays because the handlers may remove events from ActiveEvents.
		var allTasksCompleted = ActiveEvents.Where(a => a.I.Type != GameEventType.Contract && a.IsAllTasksCompleted).ToArray();
		foreach (var evnt in allTasksCompleted)
			evnt.OnAllTasksCompleted();
		var advAllTasksCompleted = ActiveEvents.Where(a => a.I.IsAdventureContract && a.IsAllTasksCompleted).ToArray();
		foreach (var evnt in advAllTasksCompleted)
			((ContractGameEvent)evnt).TakeReward();

		// Every active main chronicle quest must appear in the tracked list; a missing one is put
		// at the front.
		foreach (var mainChronicleEvent in ActiveEvents.OfType<ChronicleQuestGameEvent>())
		{
			if (!TrackedEventsList.Any(te => te.EventID == mainChronicleEvent.TemplateID))
			{
				TrackedEventsList.Insert(0, new TrackedEventData
				{
					EventID = mainChronicleEvent.TemplateID
				});
			}
		}
	}

	/// <summary>
	/// Iterates a copy, since resuming an event may complete it and remove it from ActiveEvents.
	/// </summary>
	public void ContinueAfterLoad()
	{
		foreach (var eventInstance in ActiveEvents.ToArray())
			eventInstance.ContinueAfterLoad();
	}

	/// <summary>
	/// Defers the polling loops until PlayerContext finishes loading, so they never see a
	/// half-loaded state.
	/// </summary>
	public void Start()
	{
		new Async().Wait(() => !PlayerContext.S.IsLoading).Do(startAsync).Run();
	}

	/// <summary>
	/// Starts four loops that each run every 0.2 seconds: ownerless event launch, contract expiry,
	/// main chronicle launch and condition-task checks. It then starts the contracts manager.
	/// questDelay comes from settings and is 0 when the setting is missing.
	/// </summary>
	private void startAsync()
	{
		var questDelay = Data.EditorParsedData.S.Settings["questDelay"].ValueDefaultIfNull(0.0f);
		eventsWithoutOwnerCheck = new Async("EventsManager.eventsWithoutOwnerCheck")
			.Repeat(() => new Async().Do(() =>
			{
				// Uses an index loop so that entries appended to the list while it runs do not
				// break iteration, as they would for a foreach.
				for (int i = 0; i < CanBeLaunchedEventsWithoutOwner.Count; ++i)
				{
					var evnt = CanBeLaunchedEventsWithoutOwner[i];
					// Short-circuit order matters. RepeatedEventCanBeLaunched removes an expired
					// cooldown record as a side effect, so it runs only after the completed and
					// active checks pass. ShouldLaunchEventWithOwner applies only to events
					// flagged to launch away from their owner's station.
					if (!Opt.CompletedEventIDs.Contains(evnt.ID) &&
						!Opt.ActiveEventIDs.Contains(evnt.ID) &&
						RepeatedEventCanBeLaunched(evnt.ID) &&
						(!evnt.AutoLaunchEventNotOnOwnerStation || ShouldLaunchEventWithOwner(evnt)) &&
						evnt.ActivationCondition)
					{
						var fullEvnt = Data.EditorParsedData.S.GameEvents[evnt.ID];
						// The event's own LaunchDelay wins, and the global questDelay applies to
						// everything except tutorials. Example: LaunchDelay 5 with questDelay 2
						// waits 5 seconds. LaunchDelay 0 with questDelay 2 waits 2 seconds for a
						// quest. A tutorial with LaunchDelay 0 launches at once.
						if (fullEvnt.LaunchDelay > 0.0f || (questDelay > 0.0f && evnt.Type != GameEventType.Tutorial))
						{
							var tmpEvntId = fullEvnt.ID;
							var tmpDelay = fullEvnt.LaunchDelay > 0.0f ? fullEvnt.LaunchDelay : questDelay;
							if (!delayedLaunchEvents.Contains(tmpEvntId))
							{
								delayedLaunchEvents.Add(tmpEvntId);
								new Async().Wait(tmpDelay).Do(() =>
								{
									// Remove fails if SkipToEvent or another caller already took
									// the ID out, which cancels the launch. The activation
									// condition is checked again because it may have changed
									// during the wait.
									if (delayedLaunchEvents.Remove(tmpEvntId) && fullEvnt.ActivationCondition)
										LaunchEvent(tmpEvntId);
								}).Run();
							}
						}
						else
							LaunchEvent(fullEvnt.ID);
					}
				}
			}).Wait(0.2f))
			.Run();

		// Only flags the contract as expired and asks the contracts controller to refresh. It
		// never removes the event. Contracts with unlimited duration or all tasks done are left
		// unchanged.
		contractsExpirationCheck = new Async("EventsManager.contractsExpirationCheck")
			.Repeat(() => new Async().Do(() =>
			{
				foreach (var evnt in ActiveEvents.OfType<ContractGameEvent>().Where(a => !a.I.IsContractUnlimitedDuration))
				{
					if (!evnt.IsAllTasksCompleted && DateTime.UtcNow > evnt.ContractFinishTime)
					{
						evnt.IsExpired = true;
						ContractsController.ShouldRefreshOnNextUpdate = true;
					}
				}
			}).Wait(0.2f))
			.Run();

		// Shared by all races and all ticks, so at most one main chronicle quest launch is pending
		// at a time. A new one is scheduled only when none exists or the previous one reports
		// IsDisposed.
		Async chronicleQuestLaunchDelayOperation = null;
		chronicleQuestLaunch = new Async("EventsManager.chronicleQuestLaunch")
			.Repeat(() => new Async().Do(() =>
			{
				// Per-race state machine. With no NextChronicleQuest key, the first quest of the
				// race's first ordered chronicle is registered once its condition and predecessor
				// allow. If the chronicle is started, the next quest launches when it is inactive
				// and its condition holds. If it is not started, it becomes started once that
				// quest is auto-started.
				foreach (var race in new[] { Races.Human, Races.Geredo, Races.Aury })
				{
					int nextQuest;
					if (NextChronicleQuest.TryGetValue(race, out nextQuest))
					{
						if (IsChronicleStarted[race])
						{
							if (!Opt.ActiveEventIDs.Contains(nextQuest))
							{
								var quest = Data.EditorParsedData.S.GameEvents[nextQuest];
								if (quest.ActivationCondition)
								{
									if (chronicleQuestLaunchDelayOperation == null || chronicleQuestLaunchDelayOperation.IsDisposed)
									{
										// Also holds off while the free-space tracked task list
										// still has queued requests.
										if (FreeSpaceModeController.Instance == null || !FreeSpaceModeController.Instance.IsAnyTrackingTaskQueued)
										{
											chronicleQuestLaunchDelayOperation = new Async().Wait(quest.LaunchDelay)
												.Do(() =>
												{
													// Checked again after LaunchDelay, since the
													// condition may no longer hold.
													if (quest.ActivationCondition)
														S.LaunchEvent(nextQuest);
												}).RunImmediate();
										}
									}
								}
							}
						}
						else if (!IsChronicleStarted[race])
						{
							var quest = Data.EditorParsedData.S.GameEvents[nextQuest];
							if (quest != null && quest.IsAutoStarted)
								IsChronicleStarted[race] = true;
						}
					}
					else
					{
						var firstChronicleId = ChronicleInfo.ChroniclesOrdered[race].First();
						var firstChronicleFirstQuest = Data.EditorParsedData.S.GameEvents[
							Data.EditorParsedData.S.Chronicles[firstChronicleId].OrderedQuestList.First()
							];
						var firstQuest = firstChronicleFirstQuest;
						if (firstQuest.ActivationCondition)
						{
							// Skips only this race and leaves its key unset, so the next tick
							// tries again.
							if (firstQuest.PreviousEventID != null && !S.Opt.CompletedEventIDs.Contains(firstQuest.PreviousEventID.Value))
								continue;
							S.NextChronicleQuest[race] = firstQuest.ID;
							if (firstQuest.IsAutoStarted)
								IsChronicleStarted[race] = true;
							else
							{
								// A non-auto-started chronicle waits for the player, so the global
								// menu refreshes its count of new chronicles.
								IsChronicleStarted[race] = false; //Just to be sure
								UIGlobalMenu.Instance.UpdateNewChroniclesCount();
							}
						}
					}
				}
			}).Wait(0.2f))
			.Run();

		// Condition tasks (items on board, a level reached...) follow their condition, polled like the checks above.
		new Async("EventsManager.conditionTasksCheck")
			.Repeat(() => new Async().Do(CheckConditionTasks).Wait(0.2f))
			.Run();

		Contracts.Start();
	}

	/// <summary>
	/// Stops the polling loops held in fields; each Dispose ends its repeating Async.
	/// </summary>
	public void OnDestroy()
	{
		eventsWithoutOwnerCheck.Dispose();
		contractsExpirationCheck.Dispose();
		chronicleQuestLaunch.Dispose();
	}

	/// <summary>
	/// For events flagged to auto-launch away from their owner. In free space it is always true. On
	/// a station it is true only when the first owner is an NPC and the docked station differs from
	/// that NPC's first location. On any other screen it is false. Example: the owner NPC lives at
	/// station 7 while docked at 7, so the event waits.
	/// </summary>
	private bool ShouldLaunchEventWithOwner(GameEventLaunchInfo evnt)
	{
		if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
			return true;
		if (PlayerContext.S.CurrentScreen == GameScreen.Station)
		{
			if (evnt.Owners == null || evnt.Owners.Length == 0 || evnt.Owners[0].Type != ObjectTypes.NPC)
				return false;
			var ownerStation = Data.EditorParsedData.S.NPCs[evnt.Owners[0].TemplateID].Locations[0];
			return (TradingWindow.Instance.Station.Type != ownerStation.Type ||
				TradingWindow.Instance.Station.TemplateID != ownerStation.TemplateID);
		}
		return false;
	}

	/// <summary>
	/// Creates the event subclass for the static type; Dialog and Scene share DialogueGameEvent and
	/// differ by the flag. A type with no case returns null and registers nothing. The event is
	/// added to ActiveEvents and Opt before Launch runs, so code triggered by Launch already sees
	/// it as active.
	/// </summary>
	public GameEvent LaunchEvent(int id, FreeSpaceObject source = null)
	{
		var info = Data.EditorParsedData.S.GameEvents[id];
		GameEvent evnt = null;
		switch (info.Type)
		{
			case GameEventType.DialogContract:
				evnt = new QuestGameEvent(id);
				break;
			case GameEventType.Quest:
				evnt = new ChronicleQuestGameEvent(id);
				// Quest and contract launches are reported to SocialStats with the player level;
				// generated contracts report their generation info ID instead of the event ID.
				SocialStats.S.ReportDataQuestGet(evnt.I.ID, PlayerContext.S.Level);
				break;
			case GameEventType.Dialog:
				evnt = new DialogueGameEvent(id, false);
				break;
			case GameEventType.Scene:
				evnt = new DialogueGameEvent(id, true);
				break;
			case GameEventType.Tutorial:
				evnt = new TutorialGameEvent(id);
				break;
			case GameEventType.Contract:
				evnt = new ContractGameEvent(id);
				if (evnt.I.IsAutoGenerated)
					SocialStats.S.ReportDataGeneratedContractGet(evnt.I.AutoGeneratedInfoID, PlayerContext.S.Level);
				else
					SocialStats.S.ReportDataContractGet(evnt.I.ID, PlayerContext.S.Level);
				break;
			case GameEventType.Message:
				evnt = new MessageGameEvent(id);
				break;
		}
		if (evnt != null)
		{
			Log.Print("Launching event: " + evnt.I.Name);
			Log.Info(Log.Subsystems.Events, "Launching event: " + evnt);

			evnt.Source = source;
			ActiveEvents.Add(evnt);
			Opt.ActiveEventIDs.Add(evnt.TemplateID);
			evnt.Launch();
		}
		return evnt;
	}

	/// <summary>
	/// Ends an event in this order: remove it from the active state, stop tracking, report stats,
	/// record completion or cooldown, play a sound, handle a finished adventure chronicle, save,
	/// then advance CompleteContracts tasks that name this event.
	/// </summary>
	public void CompleteEvent(GameEvent evnt)
	{
		Log.Print("Completing event: " + evnt.I.Name);
		Log.Info(Log.Subsystems.Events, "Completing event: " + evnt);

		ActiveEvents.Remove(evnt);
		Opt.ActiveEventIDs.Remove(evnt.TemplateID);

		// The second argument requests a completion animation for non-contracts and adventure
		// contracts, and a plain removal for other contracts. The third keeps the tracked entry
		// only for non-repeating, non-adventure contracts.
		StopEventTracking(evnt.TemplateID, evnt.I.Type != GameEventType.Contract || evnt.I.IsAdventureContract, evnt.I.Type != GameEventType.Contract || evnt.I.IsRepeating || evnt.I.IsAdventureContract);

		if (evnt.I.Type == GameEventType.Quest)
		{
			if (!evnt.I.IsAutoGenerated && !evnt.I.IsChronicleQuest)
			{
				//Wait until quest dialogue is finished to report quest completion
				new Async().Wait(() => CinematicsController.Instance == null).Do(() =>
				{
					SocialStats.S.ReportCompleteQuest(evnt.I.ID, evnt.I.Name);
					SocialStats.S.ReportDataQuestComplete(evnt.I.ID, PlayerContext.S.Level);
				}).Run();
			}
		}
		else if (evnt.I.Type == GameEventType.Contract)
		{
			if (evnt.I.IsAutoGenerated)
			{
				SocialStats.S.ReportCompleteContract(evnt.I.AutoGeneratedInfoID, evnt.I.Name);
				SocialStats.S.ReportDataGeneratedContractComplete(evnt.I.AutoGeneratedInfoID, PlayerContext.S.Level);
				// A generated contract also removes any tracked-list items for task indices 0 and
				// 1 that the free-space controller still holds.
				for (int i = 0; i < 2; i++)
				{
					var request = FreeSpaceModeController.Instance.GetTrackedTasksListData(evnt.TemplateID, i);
					if (request != null)
					{
						FreeSpaceModeController.Instance.RegisterTasksListRequest(new TrackedTasksListRequest()
						{
							Action = TrackedTasksListRequest.Actions.REMOVE,
							ListData = request
						});
					}
				}
			}
			else
			{
				SocialStats.S.ReportCompleteContract(evnt.I.ID, evnt.I.Name);
				SocialStats.S.ReportDataContractComplete(evnt.I.ID, PlayerContext.S.Level);
			}
		}
		// Generated events are deleted from static data together with their seed and fixed drops,
		// and are never added to the completed set. Non-repeating events become completed, which
		// also queues their chain followers. Repeating events get a cooldown record.
		if (evnt.I.IsAutoGenerated)
		{
			Data.EditorParsedData.S.GameEvents.Remove(evnt.I.ID);
			Contracts.RemoveAutoGeneratedSeed(evnt.I.ID);
			DropsManager.S.ClearFixedDrops(evnt.I.ID);
		}
		else if (!evnt.I.IsRepeating)
			AddToCompleted(evnt.TemplateID);
		else
			RepeatedEventAddToCooldown(evnt.TemplateID);

		if (!(evnt is TutorialGameEvent || evnt is MessageGameEvent))
			SoundManager.instance.PlayAudioUI(UISoundPreset.S.TaskComplete);

		// isLast is true only for an adventure contract that is the final entry of its chronicle's
		// OrderedQuestList.
		var isLast = false;
		var contractEvnt = evnt as ContractGameEvent;
		if (contractEvnt != null && contractEvnt.I.IsAdventureContract)
		{
			var quests = Data.EditorParsedData.S.Chronicles[contractEvnt.I.ChronicleID.Value].OrderedQuestList;
			isLast = quests[quests.Count - 1] == contractEvnt.TemplateID;
		}
		if (isLast)
		{
			var chronicle = Data.EditorParsedData.S.Chronicles[contractEvnt.I.ChronicleID.Value];
			// Looks for the first active complex event of the ExecuteChronicle, Halloween or Tgd
			// type that references this chronicle.
			var events = from ce in ComplexEventManager.S.ActiveEvents
						 where ce.I.Type == ComplexEventTypes.ExecuteChronicle || ce.I.Type == ComplexEventTypes.Halloween || ce.I.Type == ComplexEventTypes.Tgd
						 select ce;
			var chronicleEvnt = events.FirstOrDefault(ce => ce.I.ReferencedChronicleID == chronicle.ID);
			if (chronicleEvnt != null)
			{
				if (chronicleEvnt.I.Type == ComplexEventTypes.ExecuteChronicle)
				{
					//Complete immediately, because it is last and there is no need for finish window
					SaleActionsManager.S.CompleteActionOrComplexEvent(chronicleEvnt.TemplateID);
				}
				else
					chronicleEvnt.OnCompleted();
			}
			UIGlobalMenu.Instance.UpdateNewChroniclesCount();

			ChronicleCompletionWindow.CurrentChronic = chronicle;
			// Starts the saved reward-claim operation before queuing the finish window, and stores
			// both on ChronicleCompletionWindow for the window to use.
			ChronicleCompletionWindow.ClaimRewardAsyncOp = new SavedAsyncOps.ClaimObjectReward(SavedAsyncOps.ClaimObjectReward.Type.Chronicle, chronicle.ID);
			SavedAsyncOpsManager.S.LaunchOp(ChronicleCompletionWindow.ClaimRewardAsyncOp);
			ShowChronicleFinishWindow(chronicle);
		}

		// Chronicle quests and the last adventure contract skip this save; ProgressChronicle saves
		// on its own.
		if (!(evnt is ChronicleQuestGameEvent) && !isLast)
		{
			PlayerContext.S.AutoSaveToDisk("event_complete_" + evnt.TemplateID);
			PlayerContext.S.SaveToDisk(false);
		}

		// Each pending CompleteContracts task whose EventID equals this event's static ID gains 1.
		foreach (var task in GetTasks<CompleteContracts>())
		{
			var tt = (CompleteContracts)task.I;
			var contractEventID = tt.EventID;
			if (evnt.I.ID == contractEventID)
				((Events.CountTaskProgress)task).Increase(1);
		}
	}

	/// <summary>
	/// Each call appends a new record, even if one for the same ID already exists.
	/// </summary>
	public void RepeatedEventAddToCooldown(int id)
	{
		RepeatedEventStatuses.Add(new Events.RepeatedEventStatus(id));
	}

	/// <summary>
	/// Only the first record for the ID is checked. With no record the event can launch. A record
	/// that reports CanBeLaunched is removed and true is returned, so this call consumes the
	/// cooldown and should be made only when about to launch.
	/// </summary>
	public bool RepeatedEventCanBeLaunched(int id)
	{
		Events.RepeatedEventStatus targetStatus = null;
		for (int i = 0; i < RepeatedEventStatuses.Count; i++)
		{
			if (RepeatedEventStatuses[i].EventId == id)
			{
				targetStatus = RepeatedEventStatuses[i];
				break;
			}
		}

		//Early outs
		if (targetStatus == null)
			return true;
		if (targetStatus.CanBeLaunched())
		{
			RepeatedEventStatuses.Remove(targetStatus);
			return true;
		}
		return false;
	}

	public void RepeatedEventClearCooldown(int id)
	{
		// Removes every record for the ID, so the event can launch on the next check.
		RepeatedEventStatuses.RemoveAll(a => a.EventId == id);
	}

	/// <summary>
	/// A duplicate completion is only logged. The follower query runs in both branches and appends
	/// events whose PreviousEventID equals id, using the same filter as the constructor.
	/// </summary>
	public void AddToCompleted(int id)
	{
		if (Opt.CompletedEventIDs.Contains(id))
		{
			Log.Error(Log.Subsystems.Events, "Abnormal completing already completed event: " + id);
		}
		else
		{
			CompletedEvents.Add(id);
			Opt.CompletedEventIDs.Add(id);
			Contracts.IsCheckListNeedsUpdate = true;
		}
		CanBeLaunchedEventsWithoutOwner.AddRange(
			 from a in Data.EditorParsedData.S.GameEventLaunchInfos.Values
			 where (a.Type != GameEventType.Dialog || (!a.ChronicleID.HasValue || !Data.EditorParsedData.S.Chronicles[a.ChronicleID.Value].IsMain)) &&
				a.Type != GameEventType.Contract && a.Type != GameEventType.Quest && a.Type != GameEventType.DialogContract
				 && (a.Owners == null || a.AutoLaunchEventNotOnOwnerStation)
				 && a.PreviousEventID != null && a.PreviousEventID.Value == id
			 select a);
	}

	/// <summary>
	/// Acts only for main chronicles, and only when the completed event is the race's current
	/// NextChronicleQuest. Example: with OrderedQuestList [a,b,c], finishing b moves next to c.
	/// Finishing c (index 3 equals Count) moves next to the first quest of the following chronicle
	/// in ChroniclesOrdered, or to -1 after the last chronicle.
	/// </summary>
	public void ProgressChronicle(GameEventStaticInfo completedEvent)
	{
		if (completedEvent.ChronicleID == null)
		{
			return;
		}

		var chronicle = Data.EditorParsedData.S.Chronicles[completedEvent.ChronicleID.Value];
		if (!chronicle.IsMain) return;
		var race = Data.EditorParsedData.S.Chronicles[completedEvent.ChronicleID.Value].Race;

		if (completedEvent.ID == S.NextChronicleQuest[race])
		{
			bool isOver = false;
			var questIndex = chronicle.OrderedQuestList.IndexOf(completedEvent.ID) + 1;
			if (questIndex == chronicle.OrderedQuestList.Count)
			{
				isOver = true;
				var chroniclesReverseOrderdAvailable = ChronicleInfo.ChroniclesOrdered[race];
				var chroniclesReverseOrderdAvailableIndex = chroniclesReverseOrderdAvailable.IndexOf(chronicle.ID) + 1;
				if (chroniclesReverseOrderdAvailableIndex == chroniclesReverseOrderdAvailable.Count)
				{
					S.NextChronicleQuest[race] = -1;
				}
				else
				{
					var nextId = chroniclesReverseOrderdAvailable[chroniclesReverseOrderdAvailableIndex];
					S.NextChronicleQuest[race] = Data.EditorParsedData.S.Chronicles[nextId].OrderedQuestList.First();
				}
			}
			else
			{
				S.NextChronicleQuest[race] = chronicle.OrderedQuestList[questIndex];
			}
			if (isOver)
			{
				// The chronicle stops, so the launch loop starts the next one by itself only if
				// that quest is auto-started.
				IsChronicleStarted[race] = false;
				UIGlobalMenu.Instance.UpdateNewChroniclesCount();

				ChronicleCompletionWindow.CurrentChronic = chronicle;
				ChronicleCompletionWindow.ClaimRewardAsyncOp = new SavedAsyncOps.ClaimObjectReward(SavedAsyncOps.ClaimObjectReward.Type.Chronicle, chronicle.ID);
				SavedAsyncOpsManager.S.LaunchOp(ChronicleCompletionWindow.ClaimRewardAsyncOp);
				ShowChronicleFinishWindow(chronicle);

				SocialStats.S.ReportCompleteChronicle(chronicle.ID, chronicle.Name);
				SocialStats.S.ReportDataChronicleComplete(chronicle.ID, PlayerContext.S.Level, (int)chronicle.Race);

				// An ExecuteChronicle complex event tied to this chronicle is completed right away
				// through SaleActionsManager.
				var chronEvent = ComplexEventManager.S.ActiveEvents.FirstOrDefault(ev => ev.I.Type == ComplexEventTypes.ExecuteChronicle && ev.I.ReferencedChronicleID == chronicle.ID);
				if (chronEvent != null)
				{
					//Complete immediately, because it is last and there is no need for finish window
					SaleActionsManager.S.CompleteActionOrComplexEvent(chronEvent.TemplateID);
				}
			}
			// The arrow guide is switched off when it points at the quest just completed.
			if (ArrowGuide.S.QuestID == completedEvent.ID)
				ArrowGuide.S.Deactivate();
			PlayerContext.S.AutoSaveToDisk("event_complete_" + completedEvent.ID);
			PlayerContext.S.SaveToDisk(false);
			Log.Print("Chronicle progress on " + race + " to " + S.NextChronicleQuest[race]);
		}
	}

	/// <summary>
	/// Waits to acquire WindowsLock while CanChronicleFinishWindowBeShown holds, then waits one
	/// more frame. It closes a trading window on top, or a fitting window on top that is docked or
	/// in hangar mode. The lock is released when the transition animation ends, not when the window
	/// closes.
	/// </summary>
	public void ShowChronicleFinishWindow(ChronicleInfo chronicle)
	{
		new Async()
			.WaitOne(S.WindowsLock, S.CanChronicleFinishWindowBeShown)
			.WaitFrames(1)
			.Do(() =>
			{
				if (WindowManager.IsOnTop<TradingWindow>())
					TradingWindow.RemoveFromScene();
				else if (WindowManager.IsOnTop<FittingModeControler>())
				{
					if (FittingModeControler.Instance.Station != null || FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.HANGAR)
						FittingModeControler.RemoveFromScene();
				}

				UITransitionManager.Instance.AnimationEndAction = () => S.WindowsLock.Release();
				UITransitionManager.Instance.StartTransition<ChronicleCompletionWindow>();
			}).Run();
	}

	public void GenerateChronicleQuests()
	{
	}

	public bool CanQuestsListBeUpdated()
	{
		// Same test as CanQuestWindowBeShown except it does not check loading. Free space or
		// station, no transition or cinematic, and either no windows or only the station-mode
		// trading window on top.
		if ((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace ||
			PlayerContext.S.CurrentScreen == GameScreen.Station) &&
			!UITransitionManager.IsAnimationInProgress &&
			CinematicsController.Instance == null &&
			(!WindowManager.HasWindows || (WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION)))
		{
			return true;
		}
		return false;
	}

	public bool CanQuestWindowBeShown()
	{
		if (PlayerContext.S.IsLoading) return false;
		if ((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace ||
			PlayerContext.S.CurrentScreen == GameScreen.Station) &&
			!UITransitionManager.IsAnimationInProgress &&
			CinematicsController.Instance == null &&
			(!WindowManager.HasWindows || (WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION)))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stricter than the awards check: free space only, no windows open, and no visible or
	/// animating dialog panel.
	/// </summary>
	public bool CanComplexEventFinishWindowBeShown()
	{
		if (PlayerContext.S.IsLoading) return false;
		if (PlayerContext.S.IsPrepareHyper)
			return false;
		if (FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.DialogPanel != null)
		{
			if (FreeSpaceModeController.Instance.DialogPanel.Visible || FreeSpaceModeController.Instance.DialogPanel.IsAnimating)
				return false;
		}
		return (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
			FreeSpaceModeController.IsInitialized &&
			!UITransitionManager.IsAnimationInProgress &&
			!BattleModeController.Instance.IsAnimationInProgress &&
			CinematicsController.Instance == null &&
			!WindowManager.HasWindows)
			;
	}

	/// <summary>
	/// Allows free space, or a station when the trading window is not on top or shows no dialog. It
	/// blocks when any listed window is on top, or a LevelEventWindow is anywhere in the stack.
	/// </summary>
	public bool CanAwardsWindowBeShown()
	{
		if (PlayerContext.S.IsLoading) return false;
		if (PlayerContext.S.IsPrepareHyper)
			return false;
		if (FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.DialogPanel != null)
		{
			if (FreeSpaceModeController.Instance.DialogPanel.Visible || FreeSpaceModeController.Instance.DialogPanel.IsAnimating)
				return false;
		}
		return (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace ||
			(PlayerContext.S.CurrentScreen == GameScreen.Station && (!WindowManager.IsOnTop<TradingWindow>() || !TradingWindow.Instance.IsDialogShown))) &&
			FreeSpaceModeController.IsInitialized &&
			!UITransitionManager.IsAnimationInProgress &&
			!BattleModeController.Instance.IsAnimationInProgress &&
			CinematicsController.Instance == null &&
			!UIGlobal.IsTopMostWindowOpened &&
			!WindowManager.IsOnTop<LevelUpWindow>() &&
			!WindowManager.IsOnTop<ReputationLevelWindow>() &&
			!WindowManager.IsOnTop<FuelWindow>() &&
			!WindowManager.IsOnTop<ChronicleCompletionWindow>() &&
			!WindowManager.IsOnTop<BonusWindow>() &&
			!UIGlobal.IsActionWindowOnTop &&
			!WindowManager.IsOnTop<CheatsController>() &&
			!WindowManager.IsOnTop<EventsWindow>() &&
			!WindowManager.IsInStack<LevelEventWindow>() &&
			!WindowManager.IsOnTop<RatingWindow>() &&
			!WindowManager.IsOnTop<CurrencyController>() &&
			!WindowManager.IsOnTop<GalaxyWindow>()
			&& !WindowManager.IsOnTop<PVPResultsWindow>()
			;
	}

	/// <summary>
	/// Adds to the awards check a requirement that the free-space dialog panel is missing or idle.
	/// </summary>
	public bool CanChronicleFinishWindowBeShown()
	{
		if (PlayerContext.S.IsLoading) return false;
		return CanAwardsWindowBeShown()
			&& CinematicsController.Instance == null
			&& (FreeSpaceModeController.Instance.DialogPanel == null || (!FreeSpaceModeController.Instance.DialogPanel.Visible && !FreeSpaceModeController.Instance.DialogPanel.IsAnimating))
			;
	}

	/// <summary>
	/// Free-space dialogs also need IsPvpGracePeriod to be true. Minimap mode blocks them unless
	/// bAllowMiniMapMode is set.
	/// </summary>
	public bool CanDialogBeShown(bool bAllowMiniMapMode = false)
	{
		if (PlayerContext.S.IsLoading) return false;
		return (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
			CinematicsController.Instance == null &&
			FreeSpaceModeController.IsInitialized &&
			!WindowManager.HasWindows &&
			!UITransitionManager.IsAnimationInProgress &&
			PlayerContext.S.IsPvpGracePeriod &&
			!BattleModeController.Instance.IsAnimationInProgress &&
			(bAllowMiniMapMode || !FreeSpaceLevel.S.IsInMinimapMode) &&
			(FreeSpaceModeController.Instance.DialogPanel == null || (!FreeSpaceModeController.Instance.DialogPanel.Visible && !FreeSpaceModeController.Instance.DialogPanel.IsAnimating))
			&& !TradingWindow.DisableTransition)
			;
	}

	public bool CanStartTutorial()
	{
		return FreeSpaceModeController.IsInitialized && !TutorialController.IsFinishing && !PlayerContext.S.IsLoading &&
			PlayerContext.S.FreeSpacePlayer.IsControlled
			;
	}

	/// <summary>
	/// Unfinished tasks of every active event whose static info is a T. The result is an array
	/// snapshot, so callers may complete tasks while iterating. Unlike the predicate overload,
	/// tasks of expired contracts are included.
	/// </summary>
	public Events.TaskProgress[] GetTasks<T>() where T : class
	{
		return (from a in ActiveEvents.SelectMany(a => a.TaskProgress)
				where !a.IsCompleted && a.I is T
				select a).ToArray();
	}

	public Events.TaskProgress[] GetTasks<T>(Func<T, bool> predicate) where T : class
	{
		// Skips every task of an expired contract before applying the type test and the predicate.
		return (from a in ActiveEvents.Where(a => a.I.Type != GameEventType.Contract || !((ContractGameEvent)a).IsExpired).SelectMany<GameEvent, Events.TaskProgress>(a => a.TaskProgress)
				where !a.IsCompleted && a.I is T && predicate(a.I as T)
				select a).ToArray();
	}

	/// <summary>
	/// Same as GetTasks&lt;T&gt;() but also returns tasks already completed.
	/// </summary>
	public Events.TaskProgress[] GetTasksWithCompleted<T>() where T : class
	{
		return (from a in ActiveEvents.SelectMany(a => a.TaskProgress)
				where a.I is T
				select a).ToArray();
	}

	/// <summary>
	/// A kill advances plain fleet-kill tasks, and item or ability kill tasks when the last battle
	/// used a listed item or ability. The ability case casts the last stats to BattleStats.
	/// Set-systems-free tasks and the devourers event advance only when the number of fleets of
	/// this template left in the level equals the number of its spawn records for the current free
	/// space.
	/// </summary>
	public void KillEnemy(int templateId)
	{
		// OfType skips matching tasks that are not count tasks, whereas the later loops cast and
		// would throw on one.
		foreach (var task in GetTasks<IHasTrait<FleetsTrait>>(a => !a.Trait.ShouldntCountKill && a.Trait.FleetTemplateIDs.Contains(templateId)).OfType<Events.CountTaskProgress>())
			task.Increase(1);
		foreach (var task in GetTasks<KillMultipleEnemiesUsingItems>(a => a.Fleets.FleetTemplateIDs.Contains(templateId) && PlayerContext.S.LastBattleOrMiningStats.ItemsConsumed.Keys.Any(b => a.ItemTemplateIDs.Contains(b))))
			((Events.CountTaskProgress)task).Increase(1);
		foreach (var task in GetTasks<KillMultipleEnemiesUsingAbilities>(a => a.Fleets.FleetTemplateIDs.Contains(templateId) && ((BattleStats)PlayerContext.S.LastBattleOrMiningStats).AbilitiesUsed.Keys.Any(b => a.AbilityIDs.Contains(b))))
			((Events.CountTaskProgress)task).Increase(1);

		var currentFleetCount = FreeSpaceLevel.S.Fleets.Count(a => a.TemplateID == templateId);
		var spawnedCount = FreeSpaceSpawnsManager.S.ObjectSpawns.Count(a => a.FreeSpaceID == PlayerContext.S.CurrentFreeSpaceID && a.TemplateID == templateId);

		if (currentFleetCount == spawnedCount)
		{
			foreach (var task in GetTasks<ComplexEventSetSystemsFree>(a => ((IHasTrait<FleetsTrait>)a).Trait.FleetTemplateIDs.Contains(templateId)).Cast<Events.CountTaskProgress>())
				task.Increase(1);

			var devourersEvent = ComplexEventManager.S.ActiveEvents.OfType<DevourersComplexEvent>().FirstOrDefault();
			if (devourersEvent != null)
			{
				if (devourersEvent.GameEvent.TaskProgress.Any(a => a.I is ComplexEventSetSystemsFree && ((IHasTrait<FleetsTrait>)a.I).Trait.FleetTemplateIDs.Contains(templateId)))
				{
					devourersEvent.OnLocationCleared(templateId, PlayerContext.S.CurrentFreeSpaceID);
				}
			}
		}
	}

	/// <summary>
	/// ShouldLoot false marks the open-only variant; looting containers is counted elsewhere. Cast
	/// throws InvalidCastException if a matching task is not a count task.
	/// </summary>
	public void OpenContainer(int templateId)
	{
		foreach (var task in GetTasks<IHasTrait<ContainersTrait>>(a => !a.Trait.ShouldLoot && a.Trait.ContainerTemplateIDs.Contains(templateId)).Cast<Events.CountTaskProgress>())
			task.Increase(1);
	}

	/// <summary>
	/// Counts the extraction itself; loot-gathering asteroid tasks (ShouldLoot true) are counted by
	/// ExtractMinerals.
	/// </summary>
	public void ExtractAsteroid(int templateId)
	{
		foreach (var task in GetTasks<IHasTrait<AsteroidsTrait>>(a => !a.Trait.ShouldLoot && a.Trait.AsteroidTemplateIDs.Contains(templateId)).Cast<Events.CountTaskProgress>())
			task.Increase(1);
	}

	public void ExtractMinerals(int asteroidTemplateId, int itemTemplateId, int count)
	{
		// Matches loot-gathering asteroid tasks for this asteroid and item, and adds the mined
		// count. Each matching task must also implement IHasTrait<GatherItemsTrait> because of the
		// cast.
		foreach (var task in GetTasks<IHasTrait<AsteroidsTrait>>(a => a.Trait.ShouldLoot && a.Trait.AsteroidTemplateIDs.Contains(asteroidTemplateId) && ((IHasTrait<GatherItemsTrait>)a).Trait.ItemTemplateID == itemTemplateId).OfType<Events.CountTaskProgress>())
			task.Increase(count);
	}

	public void BuyItems(int itemTemplateId, int count)
	{
		foreach (var task in GetTasks<BuyItems>(a => a.ItemTemplateID == itemTemplateId).Cast<Events.CountTaskProgress>())
			task.Increase(count);
	}

	/// <summary>
	/// Includes tasks already marked completed, so each install-items task is checked against its
	/// condition again.
	/// </summary>
	public void CheckInstallItemsTasks()
	{
		foreach (var task in GetTasksWithCompleted<InstallItems>())
			task.CheckConditionTaskCompleted();
	}

	/// <summary>
	/// One entry per install-items task, completed ones included, so an item ID can appear more
	/// than once.
	/// </summary>
	public int[] GetInstallItemsTasksTemplateIds()
	{
		var list = new List<int>();
		foreach (var task in GetTasksWithCompleted<InstallItems>())
		{
			list.Add((task.I as InstallItems).ItemTemplateID);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Called every 0.2 seconds by the loop in startAsync and skipped while loading. It walks a
	/// snapshot because a completion can change ActiveEvents.
	/// </summary>
	public void CheckConditionTasks()
	{
		if (PlayerContext.S.IsLoading)
			return;
		foreach (var task in ActiveEvents.SelectMany(a => a.TaskProgress).Where(a => a.I.IsConditionTask).ToArray())
			task.CheckConditionTaskCompleted();
	}

	public void ActivateShip(int id)
	{
		foreach (var task in GetTasks<ActivateShip>(a => a.ShipTemplateID == id))
			task.Complete(false);
	}
	public void BuyShip(int id)
	{
		foreach (var task in GetTasks<BuyShip>(a => a.ShipTemplateID == id))
			task.Complete(false);
	}

	/// <summary>
	/// Planets and Null objects never complete a go-to task. With no delivery, arrival is enough.
	/// DeliverLooted needs Count equal to NeededCount. DeliverFromInventory needs the on-board
	/// count to be at least Amount; example: Amount 5 with 7 on board completes. A task with a
	/// dialog trait completes only after its DeliverCargoDialogue closes.
	/// </summary>
	private void ProcessGoToObject(FreeSpaceObject obj, Events.TaskProgress tp)
	{
		var t = ((IHasTrait<GoToObjectTrait>)tp.I).Trait;
		var hasDialogue = tp.I as IHasTrait<DialogTrait>;
		switch (t.ItemsDeliveryType)
		{
			case GoToObjectTrait.ItemDeliveryType.None:
				if (obj.Type != ObjectTypes.Planet && obj.Type != ObjectTypes.Null)
				{
					if (hasDialogue != null && hasDialogue.Trait != null)
					{
						RunAfterDialogIsShown(hasDialogue.Trait.DeliverCargoDialogue, () =>
						{
							tp.Complete(false);
						});
					}
					else
						tp.Complete(false);
				}
				break;
			case GoToObjectTrait.ItemDeliveryType.DeliverLooted:
				var eventTask = (Events.CountTaskProgress)tp;
				if (eventTask != null && eventTask.Count == eventTask.NeededCount && obj.Type != ObjectTypes.Planet && obj.Type != ObjectTypes.Null)
				{
					if (hasDialogue != null && hasDialogue.Trait != null)
					{
						RunAfterDialogIsShown(hasDialogue.Trait.DeliverCargoDialogue, () =>
						{
							tp.Complete(false);
						});
					}
					else
						tp.Complete(false);
				}
				break;
			case GoToObjectTrait.ItemDeliveryType.DeliverFromInventory:
				var hasNeededItems = ((IHasTrait<GatherItemsTrait>)tp.I).Trait;
				if (ItemUtility.CountItems(hasNeededItems.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard) >= hasNeededItems.Amount && obj.Type != ObjectTypes.Planet && obj.Type != ObjectTypes.Null)
				{
					if (hasDialogue != null && hasDialogue.Trait != null)
					{
						RunAfterDialogIsShown(hasDialogue.Trait.DeliverCargoDialogue, () =>
						{
							tp.Complete(false);
						});
					}
					else
						tp.Complete(false);
				}
				break;
		}
	}

	public void VisitObject(FreeSpaceObject obj)
	{
		// Go-to tasks match on object type plus template ID, and only tasks with a location object
		// count.
		foreach (var task in GetTasks<IHasTrait<GoToObjectTrait>>(a => a.Trait.LocationObject != null
			&& a.Trait.LocationObject.Type == obj.Type && a.Trait.LocationObject.TemplateID == obj.TemplateID))
		{
			ProcessGoToObject(obj, task);
		}
		// Cargo givers act only on non-planet objects. A giver that has already given for this
		// task is skipped, and a give dialog, when present, plays before the items are handed
		// over.
		if (obj.Type != ObjectTypes.Planet && obj.Type != ObjectTypes.Null)
		{
			foreach (var tp in GetTasks<IGivesCargo>(a => a.GiveCargoObjectTrait.LocationObject != null && a.GiveCargoObjectTrait.LocationObject.Type == obj.Type &&
				a.GiveCargoObjectTrait.LocationObject.TemplateID == obj.TemplateID))
			{
				var giver = (IGivesCargo)tp.I;
				if (giver.IsAlreadyGiven(tp)) continue;
				var giveItemsDialog = giver.GiveCargoDialogueTrait;
				if (giveItemsDialog != null)
				{
					RunAfterDialogIsShown(giveItemsDialog.GiveCargoDialogue, () =>
					{
						giver.GiveItems(tp);
					});
				}
				else
					giver.GiveItems(tp);
			}
		}
	}

	/// <summary>
	/// Completes every pending loot-pickup task, whatever loot was picked up.
	/// </summary>
	public void PickUpLoot(FreeSpaceBattleLoot loot)
	{
		foreach (var task in GetTasks<FreeSpaceLootPickedUp>())
			task.Complete(false);
	}

	public void TutorialInterfaceActionDone()
	{
		// SingleOrDefault throws if more than one tutorial event is active, so at most one may run
		// at a time.
		var evnt = ActiveEvents.OfType<TutorialGameEvent>().SingleOrDefault();
		Log.Info(Log.Subsystems.Tutorial, evnt == null ? "[Unknown]" : evnt + " TutorialInterfaceActionDone");
		if (evnt != null)
			evnt.Finish();
	}

	public void FreeSpaceFleetSelect(NewFreeSpaceFleet fleet)
	{
		foreach (var task in GetTasks<FreeSpaceFleetSelected>(a => a.FleetTemplateID == fleet.TemplateID))
			task.Complete(false);
	}

	/// <summary>
	/// Completes chronicle tasks whose last quest is this event, and CompleteAnotherEvent tasks
	/// that do not wait for a reward claim. Those that wait are completed in
	/// ClaimContractRewardActivator.
	/// </summary>
	public void CompleteEventActivator(int templateId)
	{
		foreach (var task in GetTasks<CompleteChronicle>(a => a.LastQuestID == templateId))
			task.Complete(false);
		foreach (var task in GetTasks<CompleteAnotherEvent>(a => a.EventID == templateId && !a.ShouldCompleteAfterClaimingReward))
			task.Complete(false);
	}

	/// <summary>
	/// Completes CompleteAnotherEvent tasks that wait for this reward claim, then advances
	/// CompleteContracts tasks for generated or non-adventure contracts.
	/// </summary>
	public void ClaimContractRewardActivator(GameEvent gameEvent)
	{
		var id = gameEvent.TemplateID;
		foreach (var completeContractEvent in this.GetTasks<CompleteAnotherEvent>(a => a.EventID == id && a.ShouldCompleteAfterClaimingReward))
		{
			completeContractEvent.Complete(false);
		}

		GameEventStaticInfo info = null;
		ContractGenerationInfo genInfo = null;
		//Can happen if the quest is taken after deserialize (real case)
		if (gameEvent.I != null)
		{
			//Need for quests generated from event
			//Don't use here gameEvent.I.IsAutoGenerated, because it's not set yet
			genInfo = Data.EditorParsedData.S.ContractGenerationInfos[gameEvent.I.AutoGeneratedInfoID];
		}
		if (id > 0)
		{
			//Need this to filter events which only complete certain generated contracts
			info = Data.EditorParsedData.S.GameEvents[id];
		}
		if (genInfo != null || (info != null && !info.IsAdventureContract))
		{
			var completeContractEvents = this.GetTasks<CompleteContracts>();
			foreach (var task in completeContractEvents)
			{
				var tt = (CompleteContracts)task.I;
				//Tasks that don't specify the specific contract
				var type = tt.Type;
				//Specifics
				if ((info == null && genInfo != null && genInfo.Type == type) ||
					(type == ContractType.All && tt.EventID == default(int)) ||
					(info != null && genInfo == null && !info.IsAdventureContract && tt.EventID == info.ID))
				{
					((Events.CountTaskProgress)task).Increase(1);
				}
			}
		}
	}

	/// <summary>
	/// A buy counts only at the sales point whose object is the task's buy object; TradeSell
	/// matches the sell object the same way.
	/// </summary>
	public void TradeBuy(int commId, int amount, SalesPoint point)
	{
		foreach (var task in GetTasks<TradeItems>(a => a.CommodityID == commId && a.BuyObject.Object == point.I.Object))
			((Events.TradeItemsProgress)task).Buy(amount);
	}
	public void TradeSell(int commId, int amount, SalesPoint point)
	{
		foreach (var task in GetTasks<TradeItems>(a => a.CommodityID == commId && a.SellObject.Object == point.I.Object))
			((Events.TradeItemsProgress)task).Sell(amount);
		// A sale also feeds sell-only tasks for the same commodity at that point.
		foreach (var task in GetTasks<TradeSellItems>(a => a.CommodityID == commId && a.Object.Object == point.I.Object))
			((Events.CountTaskProgress)task).Increase(amount);
	}

	public void ArtifactUsed(int id)
	{
		foreach (var task in GetTasks<UseArtifact>(a => a.ItemTemplateID == id).Cast<Events.CountTaskProgress>())
			task.Increase(1);
	}

	public void ConsumableUsedInBattle(int fleetId, int id, int amount)
	{
		// Both battle hooks match on the fleet's template through the task's fleet trait as well
		// as on the item or ability.
		foreach (var task in GetTasks<UsedConsumablesInBattle>(a => ((IHasTrait<FleetsTrait>)a).Trait.FleetTemplateIDs.Contains(fleetId) && a.ItemTemplateIDs.Contains(id)))
			((Events.CountTaskProgress)task).Increase(amount);
	}
	public void AbilityUsedInBattle(int fleetId, int id)
	{
		foreach (var task in GetTasks<UsedAbilitiesInBattle>(a => ((IHasTrait<FleetsTrait>)a).Trait.FleetTemplateIDs.Contains(fleetId) && a.AbilityID == id))
			((Events.CountTaskProgress)task).Increase(1);
	}

	public void EngagedInPvp()
	{
		foreach (var task in GetTasks<EngageInPvp>())
			((Events.CountTaskProgress)task).Increase(1);
	}
	public void WonInPvp()
	{
		foreach (var task in GetTasks<WinInPvp>())
			((Events.CountTaskProgress)task).Increase(1);
	}
	public void LostInPvp()
	{
		// A PvP loss resets the count of win tasks that require winning without losses.
		foreach (var task in GetTasks<WinInPvp>(t => t.WithoutLosses))
			((Events.CountTaskProgress)task).ResetCount();
	}
	public void InflictedDamageInPvpUsingItem(int itemId, int amount)
	{
		foreach (var task in GetTasks<InflictDamageInPvpUsingItems>(t => t.ItemTemplateIDs.Contains(itemId)))
			((Events.CountTaskProgress)task).Increase(amount);
	}
	public void InflictedDamageInPvpUsingAbility(int abilityId, int amount)
	{
		foreach (var task in GetTasks<InflictDamageInPvpUsingAbilities>(t => t.AbilityTemplateIDs.Contains(abilityId)))
			((Events.CountTaskProgress)task).Increase(amount);
	}
	public void KilledShipInPvp(int templateID)
	{
		foreach (var task in GetTasks<KillShipTypesInPvp>(t => t.ShipTemplateIDs.Contains(templateID)))
			((Events.CountTaskProgress)task).Increase(1);

		//Common for FreeSpace and PVP
		var ship = ItemUtility.PackagedShipReferences[templateID];
		if (ship.Race != null)
		{
			foreach (var task in GetTasks<KillShipRacesInPvp>(t => t.ShipRaces.Contains(ship.Race.Value)))
				((Events.CountTaskProgress)task).Increase(1);
		}
	}

	public Events.TaskProgress[] GetQuestItemsRelatedTasks
	{
		get
		{
			// Unfinished gather-item tasks whose item belongs to the QuestItems group.
			return GetTasks<IHasTrait<GatherItemsTrait>>(a => ItemUtility.ItemReferences[a.Trait.ItemTemplateID].Group == ItemGroup.QuestItems);
		}
	}

	public IEnumerable<GameEvent> GetEventsTargetingArea(int areaId)
	{
		// A lazy query, evaluated when enumerated, so it reflects ActiveEvents at that moment
		// rather than at the call.
		return from a in ActiveEvents
			   where a.TaskProgress.Any
				(b => !b.IsCompleted && b.I.GetTargetObjectsWithAreas(b).Any(c => c.AreaID == areaId))
			   select a;
	}

	public Dictionary<int, List<Events.TaskProgress>> GetTasksTargetingAreas()
	{
		var retDict = new Dictionary<int, List<Events.TaskProgress>>();
		// A task is added once per target object in an area, so the same task can appear in a list
		// more than once.
		foreach (var tuple in from evnt in ActiveEvents from task in evnt.TaskProgress.Where(b => !b.IsCompleted) from toa in task.I.GetTargetObjectsWithAreas(task) select new { task, area = toa.AreaID })
		{
			if (!retDict.ContainsKey(tuple.area))
				retDict.Add(tuple.area, new List<Events.TaskProgress>());
			retDict[tuple.area].Add(tuple.task);
		}
		return retDict;
	}

	/// <summary>
	/// AnimationEndAction is set before the transition starts, so the dialog activates once
	/// DialogWindow's transition finishes. The Closed handler removes itself first, so the callback
	/// runs once. It then refreshes the tasks window if that is on top. Nothing here touches
	/// WindowsLock.
	/// </summary>
	private void PlayDialogInWindow(Events.Dialogue dialogue, Action<int> callback)
	{
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			var dpanel = DialogWindow.Instance.DialogPanel;
			Action<int> onClosed = null;
			onClosed = i =>
			{
				dpanel.Closed -= onClosed;
				Log.Info(Log.Subsystems.Interface, "PlayDialogInWindow: finished, calling callback");
				callback(i);
				if (WindowManager.IsOnTop<TasksWindow>() && TasksWindow.Instance != null)
				{
					TasksWindow.Instance.updateQuestsList();
				}
			};
			dpanel.Closed += onClosed;

			dpanel.Dialogue = dialogue;
			dpanel.Activate();

			StartingDialogForEventCount = Math.Max(0, StartingDialogForEventCount - 1);
		};
		UITransitionManager.Instance.StartTransition<DialogWindow>();
	}

	/// <summary>
	/// Unlike PlayDialogInWindow, this releases WindowsLock, acquired earlier by
	/// PlayDialogForEvent, before calling back. It also clears the player's target when the dialog
	/// activates.
	/// </summary>
	public void PlayFreespaceDialogInWindow(Events.Dialogue dialogue, Action<int> callback, FreeSpaceObject source)
	{
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			var dpanel = DialogWindow.Instance.DialogPanel;
			Action<int> onClosed = null;
			onClosed = i =>
			{
				dpanel.Closed -= onClosed;
				S.WindowsLock.Release();
				Log.Info(Log.Subsystems.Interface, "PlayFreespaceDialogInWindow: finished, calling callback");
				callback(i);
			};
			dpanel.Closed += onClosed;

			dpanel.Dialogue = dialogue;
			dpanel.Activate();

			PlayerContext.S.FreeSpacePlayer.ClearTarget();

			StartingDialogForEventCount = Math.Max(0, StartingDialogForEventCount - 1);
		};
		UITransitionManager.Instance.StartTransition<DialogWindow>();
	}

	/// <summary>
	/// Lighter than CanDialogBeShown: it only blocks on top-most windows, transitions and the
	/// level-up, reputation, chronicle-completion and bonus windows.
	/// </summary>
	private bool CanPlayDialogInAWindow()
	{
		//If you want to use StartCustomDialog check its location
		return !UIGlobal.IsTopMostWindowOpened &&
			!UITransitionManager.IsAnimationInProgress &&
			!WindowManager.IsOnTop<LevelUpWindow>() &&
			!WindowManager.IsOnTop<ReputationLevelWindow>() &&
			!WindowManager.IsOnTop<ChronicleCompletionWindow>() &&
			!WindowManager.IsOnTop<BonusWindow>();
	}

	/// <summary>
	/// Does nothing during hyper steps. Three station paths: dialogs whose speakers are all present
	/// go to the trading window; waiting dialogs go to the tasks window, free space or the station;
	/// the rest use a dialog window. Outside a station it waits, leaves the minimap, takes
	/// WindowsLock and opens the free-space dialog. Queued waits are added to asyncOperations when
	/// given.
	/// </summary>
	public void PlayDialogForEvent(int eventId, Events.Dialogue dialogue, Action<int> callback, bool waitForTasksWindowOrFreeSpaceOrStation = false, FreeSpaceObject source = null, List<Async> asyncOperations = null)
	{
		if (PlayerContext.S.IsPerformingHyperSteps)
			//It could get out of freespace screen when camera fly is interrupted
			return;
		Action act = () =>
		{
			if (PlayerContext.S.CurrentScreen == GameScreen.Station)
			{
				// A phrase counts as present when its NPC ID is 3466, its character is among the
				// station NPCs, or its character has a full-length image.
				var allDialogNPCsAreOnStation =
					dialogue.Phrases.All(a => a.NPCID == 3466 || TradingWindow.Instance.StationNPCs.Contains(a.Character) || !string.IsNullOrEmpty(a.Character.FullLengthImage));
				if (allDialogNPCsAreOnStation && WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION)
				{
					//events that are started on a station will complete callback immediately
					Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: launching station dialog");
					// The last argument re-runs this method with the same arguments, for the
					// trading window to call when it cannot start the dialog itself.
					TradingWindow.Instance.RegisterWantsToTalk(eventId, dialogue, callback, () => PlayDialogForEvent(eventId, dialogue, callback, waitForTasksWindowOrFreeSpaceOrStation, source, asyncOperations));
				}
				else if (waitForTasksWindowOrFreeSpaceOrStation)
				{
					StartingDialogForEventCount++;

					Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: on station waiting waitForTasksWindowOrFreeSpaceOrStation");
					var op = new Async().Wait(() =>
					{
						return !UITransitionManager.IsAnimationInProgress &&
							((!UIGlobal.IsTopMostWindowOpened && WindowManager.IsOnTop<TasksWindow>()) ||
							(PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && CinematicsController.Instance == null) ||
							(allDialogNPCsAreOnStation && WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION))
							;
					}).Do(() =>
					{
						// Re-checked after the wait, since the condition may have been met by the
						// tasks window or free space instead of the station.
						if (allDialogNPCsAreOnStation && WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION)
						{
							StartingDialogForEventCount--;
							Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: wait done, launching station dialog");
							TradingWindow.Instance.StartCustomDialog(dialogue, false, () => callback(0));
						}
						else
						{
							Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: wait done, PlayDialogInWindow");
							PlayDialogInWindow(dialogue, callback);
						}
					}).Run();
					if (asyncOperations != null)
						asyncOperations.Add(op);
				}
				else
				{
					StartingDialogForEventCount++;
					Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent:  on station waiting CanPlayDialogInAWindow");
					var op = new Async().Wait(CanPlayDialogInAWindow).Do(() =>
					{
						Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: wait done, PlayDialogInWindow");
						PlayDialogInWindow(dialogue, callback);
					}).Run();
					if (asyncOperations != null)
						asyncOperations.Add(op);
				}
			}
			else
			{
				StartingDialogForEventCount++;
				Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: in freespace waiting CanDialogBeShown");
				// The free-space path has two waits. The first needs free space ready, no windows
				// and no transition; the second acquires WindowsLock only once CanDialogBeShown
				// holds, and the dialog window releases it on close. Both conditions log their
				// inputs, throttled to every 0.1 seconds.
				var op =new Async().Wait(() => {
                    Log.LogThrottled("play dialog bug", Log.LogLevel.Info, Log.Subsystems.Interface, 0.1f,
                        "FreeSpaceModeController.IsInitialized: " + FreeSpaceModeController.IsInitialized +
                        ", WindowManager.HasWindows: " + WindowManager.HasWindows +
                        ", UITransitionManager.IsAnimationInProgress: " + UITransitionManager.IsAnimationInProgress); 
                    return FreeSpaceModeController.IsInitialized &&
				!WindowManager.HasWindows &&
				!UITransitionManager.IsAnimationInProgress;
                })
					.Do(() =>
					{
						if (FreeSpaceLevel.S.IsInMinimapMode)
						{
							FreeSpaceLevel.S.EndDisableMinimap();
						}
					})
				.WaitOne(S.WindowsLock, () =>
				{
                    Log.LogThrottled("play dialog bug 2", Log.LogLevel.Info, Log.Subsystems.Interface, 0.1f,
                        "PlayerContext.S.IsLoading: " + PlayerContext.S.IsLoading+
                        ", PlayerContext.S.CurrentScreen == GameScreen.FreeSpace: " + (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)+
                        ", CinematicsController.Instance == null: " + (CinematicsController.Instance == null)+
                        ", FreeSpaceModeController.IsInitialized: " + FreeSpaceModeController.IsInitialized+
                        ", WindowManager.HasWindows: " + WindowManager.HasWindows+
                        ", UITransitionManager.IsAnimationInProgress: " + UITransitionManager.IsAnimationInProgress+
                        ", BattleModeController.Instance.IsAnimationInProgress: " + BattleModeController.Instance.IsAnimationInProgress+
                        ", FreeSpaceLevel.S.IsInMinimapMode: " + FreeSpaceLevel.S.IsInMinimapMode+
                        ", FreeSpaceModeController.Instance.DialogPanel == null" + (FreeSpaceModeController.Instance.DialogPanel == null)+
                        (FreeSpaceModeController.Instance.DialogPanel == null ? string.Empty : 
                        ", FreeSpaceModeController.Instance.DialogPanel.Visible: " + FreeSpaceModeController.Instance.DialogPanel.Visible+
                        ", FreeSpaceModeController.Instance.DialogPanel.IsAnimating: " + FreeSpaceModeController.Instance.DialogPanel.IsAnimating)
                        ); 
                    return CanDialogBeShown();
                })
					.Do(() =>
					{
						Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: wait done, PlayFreespaceDialogInWindow");
						PlayFreespaceDialogInWindow(dialogue, callback, source);
					}).Run();
				if (asyncOperations != null)
					asyncOperations.Add(op);
			}
		};

		// When a transition is running, the wait is repeated (until idle, then 3 frames) while a
		// transition is still reported in progress, so act starts only after the UI has settled.
		if (!UITransitionManager.IsAnimationInProgress)
			act();
		else
		{
			Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: waiting for UITransitionManager.IsAnimationInProgress...");

			new Async()
				.Repeat(() => new Async().Wait(() => !UITransitionManager.IsAnimationInProgress).WaitFrames(3),
				() => UITransitionManager.IsAnimationInProgress)
				.Do(() =>
				{
					Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent: waiting done");
					act();
				}).RunImmediate();
		}
	}

	/// <summary>
	/// A null or empty dialogue runs the action at once, before returning. Otherwise it leaves the
	/// minimap, waits for CanDialogBeShown, takes WindowsLock and plays the dialog. On close it
	/// releases the lock and then runs the action.
	/// </summary>
	public void RunAfterDialogIsShown(Events.Dialogue dialogue, System.Action action)
	{
		if (dialogue == null || dialogue.Phrases.Count == 0)
		{
			action();
			return;
		}

		if (FreeSpaceLevel.S.IsInMinimapMode)
			FreeSpaceLevel.S.EndDisableMinimap();

		new Async()
			.Wait(() => S.CanDialogBeShown())
			.WaitOne(S.WindowsLock, () => S.CanDialogBeShown())
			.Do(() =>
			{
				UITransitionManager.Instance.AnimationEndAction = () =>
				{
					var dpanel = DialogWindow.Instance.DialogPanel;
					Action<int> onClosed = null;
					onClosed = buttonIndex =>
					{
						dpanel.Closed -= onClosed;
						S.WindowsLock.Release();
						action();
					};
					dpanel.Closed += onClosed;

					dpanel.Dialogue = dialogue;
					dpanel.Activate();

					PlayerContext.S.FreeSpacePlayer.ClearTarget();
				};
				UITransitionManager.Instance.StartTransition<DialogWindow>();
			}).Run();
	}

	/// <summary>
	/// Does nothing without the free-space controller or if the pair is already tracked. Main
	/// quests go to a race slot (Human 0, Geredo 1, Aury 2) and other events are appended. Example:
	/// with 1 entry, Aury's 2 is clamped to 0. With an empty list it becomes -1 and the entry is
	/// appended.
	/// </summary>
	public void TrackEvent(int eventID, int taskIndex, bool bShowIndicator = true)
	{
		if (FreeSpaceModeController.Instance == null)
			return;
		if (GetTrackedEventData(eventID, taskIndex) != null)
			return;

		TrackedEventData tracked = new TrackedEventData();
		tracked.EventID = eventID;
		tracked.TaskIndex = taskIndex;

		int index = -1;
		GameEvent evnt = ActiveEvents.FirstOrDefault(a => a.TemplateID == eventID);
		if (evnt != null && evnt.I.IsMainQuest)
		{
			ChronicleInfo info = Data.EditorParsedData.S.Chronicles[evnt.I.ChronicleID.Value];
			switch (info.Race)
			{
				case Races.Human:
					index = 0;
					break;
				case Races.Geredo:
					index = 1;
					break;
				case Races.Aury:
					index = 2;
					break;
			}
			if (index > trackedEventsList.Count)
				index = trackedEventsList.Count - 1;
		}

		// Cancels any still-queued request for the same data before queuing the new one.
		FreeSpaceModeController.Instance.CancelTasksListRequest(tracked, false);

		TrackedTasksListRequest request = new TrackedTasksListRequest();
		request.EventData = tracked;
		request.DisableIndicator = !bShowIndicator;
		if (index >= 0)
		{
			trackedEventsList.Insert(index, tracked);
			request.Action = TrackedTasksListRequest.Actions.INSERT;
			request.Index = index;
			// An insert waits until the tracked list has no running animation and no completion
			// animations are pending.
			request.Condition = () => !FreeSpaceModeController.Instance.TrackedTasksList.IsAnimationInProgress && UITrackedTaskListItemData.TasksWithCompletionAnimationsList.size == 0;
		}
		else
		{
			trackedEventsList.Add(tracked);
			request.Action = TrackedTasksListRequest.Actions.ADD;
		}
		FreeSpaceModeController.Instance.RegisterTasksListRequest(request);
		Log.Print("TrackEvent index: " + index + ", id: " + eventID + ", task index: " + taskIndex);
	}

	//For completions without active task
	public void TrackEvent(Events.TaskProgress tp)
	{
		// The task index is the task's position in its event; IndexOf gives -1 when the task is
		// not in that list.
		TrackEvent(tp.Event.TemplateID, tp.Event.TaskProgress.IndexOf(tp), bShowIndicator: true);
	}

	public void StopEventTracking(int eventID, bool bCompleteOnly = false, bool bRemoveFromList = true)
	{
		// Stops every entry for the event; i is stepped back after a removal so the shifted next
		// entry is not skipped. bCompleteOnly is passed on as bComplete.
		for (int i = 0; i < trackedEventsList.Count; ++i)
		{
			TrackedEventData data = trackedEventsList[i];
			if (data.EventID == eventID)
			{
				int count = trackedEventsList.Count;
				StopEventTracking(data, bCompleteOnly, bRemoveFromList);
				//data removed from list
				if (trackedEventsList.Count < count) i--;
			}
		}
	}

	public void StopEventTracking(int eventID, int taskIndex, bool bCompleteOnly = false, bool bRemoveFromList = true)
	{
		// Stops only the first entry matching both event and task index.
		for (int i = 0; i < trackedEventsList.Count; ++i)
		{
			TrackedEventData data = trackedEventsList[i];
			if (data.EventID == eventID && data.TaskIndex == taskIndex)
			{
				StopEventTracking(data, bCompleteOnly, bRemoveFromList);
				break;
			}
		}
	}

	public void StopEventTracking(TrackedEventData data, bool bComplete = false, bool bRemoveFromList = true)
	{
		// The entry leaves the list before any request is made, even if no request is sent
		// afterwards. A completion queues a COMPLETE request. A removal needs the controller and
		// an existing UI item, cancels queued requests for this data, and then queues a REMOVE
		// request.
		TrackedTasksListRequest request = new TrackedTasksListRequest();

		if (bRemoveFromList)
		{
			trackedEventsList.Remove(data);
		}

		if (bComplete)
		{
			request.Action = TrackedTasksListRequest.Actions.COMPLETE;
			request.EventData = data;
		}
		else
		{
			request.Action = TrackedTasksListRequest.Actions.REMOVE;
			if (FreeSpaceModeController.Instance == null)
				return;
			request.ListData = FreeSpaceModeController.Instance.GetTrackedTasksListData(data.EventID, data.TaskIndex);
			FreeSpaceModeController.Instance.CancelTasksListRequest(data, true);
			//return if item not found
			if (request.ListData == null)
				return;
		}

		if (FreeSpaceModeController.Instance != null)
		{
			FreeSpaceModeController.Instance.RegisterTasksListRequest(request);
			Log.Print("StopEventTracking id: " + data.EventID + ", task index: " + data.TaskIndex);
		}
	}

	public TrackedEventData GetTrackedEventData(int eventID)
	{
		// Returns the first entry for the event, whatever its task index, or null.
		for (int i = 0; i < trackedEventsList.Count; i++)
		{
			TrackedEventData data = trackedEventsList[i];
			if (data.EventID == eventID)
			{
				return data;
			}
		}
		return null;
	}

	public TrackedEventData GetTrackedEventData(int eventID, int taskIndex)
	{
		for (int i = 0; i < trackedEventsList.Count; i++)
		{
			TrackedEventData data = trackedEventsList[i];
			if (data.EventID == eventID && data.TaskIndex == taskIndex)
			{
				return data;
			}
		}
		return null;
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class TrackedEventData
	{
		[JsonProperty]
		public int EventID;
		[JsonProperty]
		public int TaskIndex;

		public TrackedEventData()
		{
		}
	}

	public int FirstEventAfterTutorial
	{
		get
		{
			return 1746;//Will do for any faction since first chronicles merged into one & same quest for all factions
		}
	}

	/// <summary>
	/// For a main chronicle with advanceChronicle set, the target becomes the race's next quest and
	/// is launched. Predecessors are then walked back: active ones are finished, and inactive ones
	/// have any delayed launch cancelled and are marked completed. The walk stops at the chain root
	/// or at the first predecessor already completed. The event must have a ChronicleID, or .Value
	/// throws.
	/// </summary>
	public void SkipToEvent(int id, bool advanceChronicle = true)
	{
		GameEventStaticInfo info = Data.EditorParsedData.S.GameEvents[id];
		var chronicle = Data.EditorParsedData.S.Chronicles[info.ChronicleID.Value];
		if (chronicle.IsMain && advanceChronicle)
		{
			NextChronicleQuest[chronicle.Race] = id;
			LaunchEvent(id);
		}
		while (true)
		{
			var prevId = Data.EditorParsedData.S.GameEventLaunchInfos[id].PreviousEventID;
			if (prevId == null)
				break;
			var act = ActiveEvents.SingleOrDefault(a => a.TemplateID == prevId.Value);
			if (act != null)
				act.Finish();
			else
			{
				if (Opt.CompletedEventIDs.Contains(prevId.Value))
					break;
				delayedLaunchEvents.Remove(prevId.Value);
				AddToCompleted(prevId.Value);
			}
			id = prevId.Value;
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class PermanentAction 
	{
		public PermanentAction()
		{
		}

		[JsonProperty]
		public int EventID { get; set; }
		[JsonProperty]
		public string ActionUUID { get; set; }
		public Actions.Action Action
		{
			get
			{
				var evnt = Data.EditorParsedData.S.GameEvents[EventID];
				// Searches launch actions before finish actions and returns the first UUID match,
				// or null when none matches.
				return evnt.LaunchActions.Concat(evnt.FinishActions).FirstOrDefault(a => a.UUID == ActionUUID);
			}
		}

	}
}
