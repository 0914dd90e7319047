/*
 * Drives a computer-controlled fleet in free space. Init, or InitPvpOpponent for an arena
 * opponent, builds the leader ship, wingmen, visuals, movement tuning and owned events from editor
 * data. After that, each Update runs one fleet behavior at a time, taken from a behavior set
 * picked at random among the sets that apply to the current area. When a behavior reports
 * ShouldEnd, the next one is filtered by the permitted types of the behavior that just ended, or
 * of PreviousBehaviorType when it was canceled. Update also rechecks now and then which owned
 * events may launch on player contact, and moves the fleet with its highest-priority active
 * navigator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Events;
using Events.TaskStaticInfos;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json.Converters;
using Rewards;

/// <summary>
/// With opt-in serialization only the members marked JsonProperty are written. Init later reads the
/// restored isBehaviorsWorking, IsSetAggressiveByAction and Behavior values.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class NewFreeSpaceFleet : FreeSpaceObject
{
	public static readonly BehaviorTypes[] BehaviorTypesForbiddenForSelectedFleet =
	{
		BehaviorTypes.DepartureFromArea,
		BehaviorTypes.LandingOnStation
	};

	/// <summary>
	/// Holder created in Init and released in OnDestroy through TestCollectReference.
	/// </summary>
	public class ExperimentalCollectClass
	{
		public string BlaBlaBla;
		public int K;
	}

	public FleetStaticInfo I { get; private set; }

	/// <summary>
	/// Decides whether the next behavior comes from AttackedBehaviors or from Behaviors.
	/// OnAttackedInFreeSpace sets it. It is cleared when the attack stops, when the fleet is dead
	/// during Update, and when no behavior can be found.
	/// </summary>
	private bool isAttackedInFreeSpace;
	/// <summary>
	/// Tracks whether the template's activation condition held at the last check, so Update can
	/// start behaviors when it becomes true and tear them down when it becomes false.
	/// </summary>
	[JsonProperty]
	private bool isBehaviorsWorking;
	/// <summary>
	/// Set by ChooseBehaviorSet and null before that. Kill and the selection branch of Update
	/// dereference it, so a set must already have been chosen.
	/// </summary>
	private BehaviorSetInfo behaviorSet;

	/// <summary>
	/// Type of the last behavior that ended without being canceled. When the current behavior was
	/// canceled, this type supplies the filter instead, so a cancel cannot open up types that the
	/// earlier behavior did not permit.
	/// </summary>
	[JsonProperty]
	[JsonConverter(typeof(StringEnumConverter))]
	public BehaviorTypes? PreviousBehaviorType;
	/// <summary>
	/// Index into behaviorSet.CinematicsBehaviors of the running cinematic entry.
	/// StartCinematicsBehavior resets it to 0 and Update advances it.
	/// </summary>
	private int cinematicsBehaviorIndex;

	public bool IsBehaviorsWorking { get { return isBehaviorsWorking; } }

	[JsonProperty]
	public FleetBehavior Behavior { get; private set; }

	public FleetTypes FleetType { get; private set; }

	public NPCContext Context { get; private set; }
	public List<FreeSpaceWingman> Wingmans { get; set; }

	public ExperimentalCollectClass TestCollectReference;
	
	public bool IsAttackedInFreeSpace
	{
		get { return isAttackedInFreeSpace; }

		set
		{
			if (isAttackedInFreeSpace != value)
			{
				isAttackedInFreeSpace = value;
			}
		}
	}

	/// <summary>
	/// Set by OnAttackedInFreeSpace. OnStoppedAttackInFreeSpace does not clear it; only OnDestroy
	/// does.
	/// </summary>
	public NavigationBase AttackedInFreeSpaceAttacker { get; private set; }

	/// <summary>
	/// True while an after-death behavior runs (the one started by Kill, or the wait behavior
	/// restored in Init). Update clears it when that behavior ends.
	/// </summary>
	[JsonProperty]
	public bool IsAfterDeath { get; private set; }

	/// <summary>
	/// While true, attack notifications are ignored and Update steps through the cinematic list
	/// instead of selecting freely.
	/// </summary>
	public bool IsCinematicsBehaviorEnabled{ get; private set; }

	/// <summary>
	/// When true, Update keeps calling the current behavior even after it reports ShouldEnd and
	/// never picks a replacement.
	/// </summary>
	public bool IsBehaviorsManuallyControlled { get; set; }

	/// <summary>
	/// Set by Hide when no alive fleet of this template remains in the level. Cleared by Show.
	/// </summary>
	public bool WasLastLeaving { get; set; }

	public bool StartedWarpingOut { get; set; }

	public NewFreeSpaceFleet FreeSpaceAttacker { get; set; }

	/// <summary>
	/// Order matters: Friendly beats boss, and boss beats group. For example, a hostile boss with
	/// two wingmen shows ENEMY_BOSS. Wingmans must not be null here, so Init or InitPvpOpponent
	/// must have run.
	/// </summary>
	public override UIMinimapButton.Types MinimapButtonType
	{
		get
		{
			if (FleetType == FleetTypes.Friendly)
			{
				return UIMinimapButton.Types.ALLY;
			}

			if (I != null && I.IsBoss)
			{
				return UIMinimapButton.Types.ENEMY_BOSS;
			}

			if (Wingmans.Count > 0)
			{
				return UIMinimapButton.Types.GROUP_ENEMY;
			}

			return UIMinimapButton.Types.SINGLE_ENEMY;
		}
	}

	public override int Level { get { return IsPvpOpponent ? PvpOpponent.Level : I.Level; } }

	public Ship LeaderShip { get { return Context.Ship; } }
	public NavigationBase BehaviorTarget { get; set; }

	public override NavigationBase BaseTarget { get { return BehaviorTarget; } }

	[JsonProperty]
	public bool WasFriendlyWhenSetAggressiveByAction { get; set; }
	[JsonProperty]
	public bool IsSetAggressiveByAction { get; set; }

	/// <summary>
	/// Counts every alive fleet in the level with this TemplateID, including this one while it is
	/// alive.
	/// </summary>
	public int AmountOfFleetsOfTheSameTemplateInArea
	{
		get { return FreeSpaceLevel.S.Fleets.Count(a => a.IsAlive && a.TemplateID == TemplateID); }
	}

	/// <summary>
	/// False before a set is chosen unless the fleet was made aggressive by an action. With a set,
	/// any PlayerAttack entry in AllBehaviors makes it true.
	/// </summary>
	public bool HasFirstMoveInBattle
	{
		get
		{
			return IsSetAggressiveByAction ||
			       (behaviorSet != null && behaviorSet.AllBehaviors.Any(a => a.Type == BehaviorTypes.PlayerAttack));
		}
	}

	public bool IsPvpOpponent { get; set; }

	public netshared.PvpArenaPlayer PvpOpponent { get; private set; }
	/// <summary>
	/// The order is fixed. Visibility and interaction ticking always run. Everything after that
	/// (activation changes, behavior switching, the behavior's own update, the owned-event check
	/// and navigation) is skipped on the Battle and Mining screens and for arena opponents.
	/// </summary>
	public override void Update()
	{
		if (IsDisableUpdate)
			return;
		
		// A dead fleet stays flagged visible until its renderer is gone or off-screen.
		if (!IsAlive && IsVisible)
		{
			if (render == null || !render.isVisible)
			{
				IsVisible = false;
			}
		}

		Interactable.tick();

		var scrType = PlayerContext.S.CurrentScreen;
		if (scrType == GameScreen.Battle || scrType == GameScreen.Mining)
			return;
		if (IsPvpOpponent)
			return;
		// When the activation condition becomes true, this starts either the cinematic sequence or
		// a starting behavior. When it becomes false, the current behavior is ended and dropped,
		// the type history is cleared and the fleet hides.
		if (!isBehaviorsWorking)
		{
			if (I.ActivationCondition.Evaluate(this))
			{
				isBehaviorsWorking = true;

				if (IsCinematicsBehaviorEnabled)
				{
					StartCinematicsBehavior();
				}

				else
				{
					SetStartBehavior();
				}
			}
		}

		else if (!I.ActivationCondition.Evaluate(this))
		{
			isBehaviorsWorking = false;
			Behavior.End();
			Behavior = null;
			PreviousBehaviorType = null;
			Hide();
		}

		// Returning here while paused or inactive means Behavior is never dereferenced while it
		// may be null.
		if (!isBehaviorsWorking || PlayerContext.S.IsPaused)
		{
			return;
		}

		// A dead fleet cannot stay marked as attacked, so after-death selection draws from the
		// normal Behaviors list.
		if (!IsAlive)
		{
			IsAttackedInFreeSpace = false;
		}

		// The old behavior's End always runs before the replacement's Start.
		if (Behavior.ShouldEnd && !IsBehaviorsManuallyControlled)
		{
			Behavior.End();

			if (IsAfterDeath)
			{
				IsAfterDeath = false;
			}

			FleetBehaviorStaticInfo selectedBehavior = null;

			// Example with three cinematic entries: the index moves 0→1→2, playing entries 1 and
			// 2. On the next end, 3 equals Length, so the sequence switches off, a MoveInArea
			// behavior is forced, and the normal selection below runs with that behavior as the
			// current one.
			if (IsCinematicsBehaviorEnabled)
			{
				cinematicsBehaviorIndex++;

				if (cinematicsBehaviorIndex == behaviorSet.CinematicsBehaviors.Length)
				{
					IsCinematicsBehaviorEnabled = false;
					ForceSetBehavior(new FleetBehaviors.MoveInAreaBehaviorStaticInfo(1, 100, 200));
				}

				else
				{
					PreviousBehaviorType = Behavior.I.Type;
					selectedBehavior = behaviorSet.CinematicsBehaviors[cinematicsBehaviorIndex];
				}
			}

			if (!IsCinematicsBehaviorEnabled)
			{
				// IsAttackedInFreeSpace chooses between the attacked list and the normal list, and
				// the permitted-types filter below is applied to the chosen list.
				var behaviors = IsAttackedInFreeSpace ? behaviorSet.AttackedBehaviors : behaviorSet.Behaviors;

				var wasCanceled = Behavior.WasCanceled;
				Log.Debug("Selecting next beh for fleet: " + this + ", was canceled: " + wasCanceled +
				          ", isAttacked: " + IsAttackedInFreeSpace, stackPrint: false);

				BehaviorTypeInfo info = null;

				// Filter source: if the behavior ended normally, its own type. If it was canceled,
				// PreviousBehaviorType. If it was canceled with no history, no filter is applied.
				// For example, a PlayerAttack canceled after a MoveInArea is filtered by
				// MoveInArea's permitted types.
				if (!wasCanceled)
				{
					info = Data.EditorParsedData.S.BehaviorTypes[Behavior.I.Type];
				}

				else if (PreviousBehaviorType.HasValue)
				{
					info = Data.EditorParsedData.S.BehaviorTypes[PreviousBehaviorType.Value];
				}

				if (info != null)
				{
					behaviors = behaviors.Where(a => info.PermittedBehaviorTypes.Contains(a.Type)).ToArray();
				}

				// History moves forward only on a normal end, so repeated cancels keep filtering
				// by the same earlier type.
				if (!wasCanceled)
				{
					PreviousBehaviorType = Behavior.I.Type;
				}

				selectedBehavior = FleetBehavior.SelectBehavior(behaviors, this);

				// The fallback replaces the behavior, and the return skips the behavior update,
				// the event check and navigation for this frame.
				if (selectedBehavior == null)
				{
					OnFailedToFindBehavior(info, wasCanceled);
					return;
				}
			}

			// Same sequence as ForceSetBehavior and SetStartBehavior: create, load the static
			// info, attach the fleet, then Start.
			var bh = selectedBehavior.CreateBehavior();
            bh.LoadStaticInfo(selectedBehavior);
			bh.Fleet = this;
			bh.Start();
			Behavior = bh;
		}

		Behavior.Update();

		// The owned-event check runs at most once per ownedEventsCheckInterval of SpaceTime, not
		// every frame. Any overshoot below zero is discarded when the timer resets.
		ownedEventsCheckTimer -= SpaceTime.deltaTime;

		if (ownedEventsCheckTimer <= 0.0f)
		{
			ownedEventsCheckTimer = ownedEventsCheckInterval;

			foreach (var evnt in OwnedEvents)
			{
				// An event may launch only if all of these hold: the quest can be given; its
				// prerequisite is completed or it has none; it is not active; it is not completed;
				// repeat rules allow it; and its ActivationCondition holds. For a DialogContract
				// with a launch event ID, that launch event must also be uncompleted, inactive and
				// repeatable. Because && binds tighter than ||, those three checks form a single
				// alternative.
				evnt.CanBeLaunched = CanGiveQuest(evnt.Event) && (!evnt.Event.PreviousEventID.HasValue ||
				                                                  EventsManager.S.Opt.CompletedEventIDs.Contains(
					                                                  evnt.Event.PreviousEventID.Value)) &&
				                     !EventsManager.S.ActiveEvents.Any(a => a.TemplateID == evnt.Event.ID) && EventsManager.S.RepeatedEventCanBeLaunched(evnt.Event.ID) &&
				                     !EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.Event.ID) &&
				                     evnt.Event.ActivationCondition &&
				                     (evnt.Event.Type != GameEventType.DialogContract ||
				                      !evnt.Event.DialogContractLaunchEventID.HasValue ||
				                      !EventsManager.S.Opt.CompletedEventIDs.Contains(
					                      evnt.Event.DialogContractLaunchEventID.Value) &&
				                      !EventsManager.S.ActiveEvents.Any(a => a.TemplateID == evnt.Event.DialogContractLaunchEventID.Value) && EventsManager.S.RepeatedEventCanBeLaunched(evnt.Event.DialogContractLaunchEventID.Value));
			}
		}

		if (!PlayerContext.S.IsPaused)
		{
			// Picks the active navigator with the highest Priority. Ties keep the earlier
			// navigator in the list, because the comparison is strict.
			Navigators.INavigator mostPriority = null;
			var mostPriorityValue = -Int32.MaxValue;

			for (var i = 0; i < Navigators.Count; i++)
			{
				var navigator = Navigators[i];

				if (navigator.IsActive && navigator.Priority > mostPriorityValue)
				{
					mostPriority = navigator;
					mostPriorityValue = navigator.Priority;
				}
			}

			if (mostPriority != null)
			{
				mostPriority.Move(SpaceTime.deltaTime);
			}
		}
	}

	/// <summary>
	/// Destroys the visual ship and context components created in Init, then drops the references
	/// this component holds.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		Destroy(Context.VisualShip);
		Destroy(Context);

		TestCollectReference = null;
		I = null;
		behaviorSet = null;
		Behavior = null;
		Context = null;
		Wingmans = null;
		AttackedInFreeSpaceAttacker = null;
		FreeSpaceAttacker = null;
		BehaviorTarget = null;
	}
	/// <summary>
	/// Returns false and destroys the game object when the template is missing or not placed in the
	/// current area. Otherwise it builds the fleet and returns true. It reads isBehaviorsWorking,
	/// IsSetAggressiveByAction and Behavior, which may already hold deserialized values.
	/// </summary>
	public bool Init()
	{
		TestCollectReference = new ExperimentalCollectClass()
		{
			BlaBlaBla = "1232132132131",
			K = 5
		};
		var updInfo = Data.EditorParsedData.S.NewFleets[TemplateID];

		if (updInfo == null || !updInfo.Areas.Contains(PlayerContext.S.CurrentFreeSpaceID))
		{
			Log.PrintError("Non-existant fleet: " + TemplateID);
			Destroy(gameObject);

			return false;
		}

		I = updInfo;

		gameObject.name = I.Name + " " + this;

		Context = gameObject.AddComponent<NPCContext>();

		// The leader is the first ship flagged IsLeaderShip, or else the first ship. First throws
		// if the template lists no ships.
		var leaderShip = I.Ships.FirstOrDefault(a => a.IsLeaderShip);
		if (leaderShip == null)
		{
			leaderShip = I.Ships.First();
		}

		Context.Ship = new Ship(Context);

		// Order: load the editor data, apply the fleet-specific changes, give weapon abilities
		// using the template's PvP AI flag, save the inventory, add NPC abilities, and finally
		// build the visual ship.
		Context.Ship.LoadFromEditorData(Data.EditorParsedData.S.Ships[leaderShip.ShipTemplateID.ToString()]);
		Context.Ship.ModifyByFleetShipInfo(leaderShip);
		Context.Ship.GiveWeaponAbilitiesToNPC(I.IsUsingPvpAI);
        ((NPCShipSlotInventory)Context.Ship.ItemsInSlots).SaveInventory();
        Context.AddAbilitiesNPC();
		RecreateVisualShip();

		// Worked example: setting 100, Speed 50 gives 100*0.01*50*0.1 = 5, and LinearAcceleration
		// = 200. With TurnRadius 10, AngularAcceleration = 25/10 = 2.5. With RollTime 2, RollSpeed
		// = 0.25. A zero TurnRadius or RollTime yields infinity under float division.
		SustainedSpeed = Data.EditorParsedData.S.Settings["decShipSpeed"].ValueDefaultIfNull(100f) * 0.01f *
		                 Context.Ship.Speed * 0.1f;
		LinearAcceleration = Context.Ship.Speed * 4f;
		AngularAcceleration = SustainedSpeed * SustainedSpeed / Context.Ship.TurnRadius;
		RollSpeed = 0.5f / Context.Ship.RollTime;
		RollMaxAngle = Context.Ship.RollAngle;

		Wingmans = new List<FreeSpaceWingman>();

		var wingmanIndex = 0;

		// The comparison is by reference, so only the chosen leader entry is skipped. Wingmen are
		// numbered 0, 1, … in list order, and each lives on its own GameObject under the fleet's
		// parent.
		foreach (var fleetShipInfo in I.Ships.Where(a => a != leaderShip))
		{
			var wingmanGo = new GameObject(I.Name + "'s wingman");
			wingmanGo.transform.parent = gameObject.transform.parent;

			var wingman = wingmanGo.AddShimComponent<FreeSpaceWingman>();

			var wingmanContext = wingmanGo.AddComponent<NPCContext>();

			var ship = Data.EditorParsedData.S.LoadEntry(Data.EditorParsedData.S.Ships, fleetShipInfo.ShipTemplateID.ToString(), new Ship(wingmanContext));
		    
			wingmanContext.Ship = ship;
			wingmanContext.Ship.ModifyByFleetShipInfo(fleetShipInfo);
			wingmanContext.Ship.GiveWeaponAbilitiesToNPC(I.IsUsingPvpAI);
            ((NPCShipSlotInventory)wingmanContext.Ship.ItemsInSlots).SaveInventory();
			wingmanContext.AddAbilitiesNPC();

			wingmanContext.VisualShip = wingman.gameObject.AddComponent<VisualShip>();
			wingmanContext.VisualShip.Init(wingmanContext, wingman, false);

			wingman.Init(this, ship, wingmanIndex++);
			Wingmans.Add(wingman);

			// A fleet restored as dead starts with its wingmen invisible.
			if (!IsAlive)
			{
				wingman.Context.VisualShip.IsVisible = false;
			}
		}

		ActivationType = ObjectActivation.ConstantActivation;

		// Hostile templates start as Enemy, and so do fleets restored as aggressive by an action.
		FleetType = I.IsHostile || IsSetAggressiveByAction ? FleetTypes.Enemy : FleetTypes.Friendly;

		isVisible = true;

		InteractionSize = new InteractionSize(new Vector2(125f, 125f), new Vector2(250f, 250f), 500f, 1000f);

		ArrowIconName = Context.Ship.Icon;

		// Same type-to-UI mapping as ChangeType.
		switch (FleetType)
		{
			case FleetTypes.Enemy:
				UIArrowType = ArrowType.AGGRESSIVE_FLEET;
				FrameType = FramePrefabController.FrameType.Hostile;
				FrameTypeNew = FrameManager.FrameManagerType.Enemy;
				FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapHostile;
				break;

			case FleetTypes.Friendly:
				UIArrowType = ArrowType.ALLIED_FLEET;
				FrameType = FramePrefabController.FrameType.Friendly;
				FrameTypeNew = FrameManager.FrameManagerType.FrendlyTalk;
				FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFriendlyTalk;

				break;
		}

		Visual = Context.VisualShip.Model;
		render = Visual.transform.GetComponentInChildren<MeshRenderer>();

		Interactable = new FreeSpaceArrowed(gameObject, UIArrowType, I.IsElite, ArrowIconName);
		Interactable.Init(Visual);

		Title = I.Name;

		// Owned events are the launch infos with a Fleet owner that lists this TemplateID, minus
		// events already completed. Update recomputes their CanBeLaunched flags.
		OwnedEvents = Data.EditorParsedData.S.GameEventLaunchInfos.Values.Where(a => a.Owners != null &&
		                                                                         a.Owners.Any(b =>
			                                                                         b.Type == ObjectTypes.Fleet &&
			                                                                         b.TemplateIDs.Contains(
				                                                                         TemplateID)) &&
		                                                                         !EventsManager.S.Opt.CompletedEventIDs
			                                                                         .Contains(a.ID)).Select(a => new OwnedEventWithStatus(a)).ToList();

		// A restored working flag is dropped if the condition no longer holds. The behavior is
		// discarded without calling End.
		if (isBehaviorsWorking && !I.ActivationCondition.Evaluate(this))
		{
			isBehaviorsWorking = false;
			Behavior = null;
			PreviousBehaviorType = null;
		}

		// Behavior is nulled first so that ForceSetBehavior does not End a deserialized behavior.
		// The set is chosen afterwards, so later selection has a list to draw from.
		if (IsSetAggressiveByAction)
		{
			Behavior = null;
			ForceSetBehavior(new FleetBehaviors.PlayerAttackBehaviorStaticInfo(true, Single.PositiveInfinity));
			ChooseBehaviorSet();
		}
		else
		{
			if (I.ActivationCondition.Evaluate(this))
			{
				isBehaviorsWorking = true;

				// A pending respawn record for this area, template and UID means the fleet comes
				// back as dead and waiting. Example: a SpawnTime 42.6 s ahead gives 43 seconds; a
				// past time gives a negative value. The record is removed from both collections so
				// it is used once.
				var spawn = FreeSpaceSpawnsManager.S.ObjectSpawns.FirstOrDefault(a =>
					a.FreeSpaceID == PlayerContext.S.CurrentFreeSpaceID && a.TemplateID == TemplateID &&
					a.UIDSameTemplate == UIDAmongObjectsOfSameTemplate);

				if (spawn != null)
				{
					ChooseBehaviorSet();
					IsAfterDeath = true;

					var spawningSeconds = Mathf.RoundToInt((float) (spawn.SpawnTime - DateTime.UtcNow).TotalSeconds);

					FreeSpaceSpawnsManager.S.ObjectSpawns.Remove(spawn);
					FreeSpaceSpawnsManager.S.ObjectSpawnsMapping.Remove(spawn);

					// First throws unless the set has a LocatedOutOfArea or LocatedAtStation
					// after-death behaviour.
					var newBehType = behaviorSet.AfterDeathBehaviors.Select(a => a.Type)
						.First(a => a == BehaviorTypes.LocatedOutOfArea || a == BehaviorTypes.LocatedAtStation);

					ForceSetBehavior(new FleetBehaviors.WaitNotInSpaceBehaviorStaticInfo(newBehType, spawningSeconds,
						spawningSeconds));
				}

				else
				{
					SetStartBehavior();
				}
			}
		}

		// A fleet whose behaviors are not running is hidden at once.
		if (!isBehaviorsWorking)
		{
			Hide(true);
		}

		IsSelectable = true;

		Context.Ship.ResetPools();

		foreach (var wingman in Wingmans)
		{
			wingman.Context.Ship.ResetPools();
		}

		return true;
	}

	public void InitPvpOpponent(netshared.PvpArenaPlayer opponent, bool shouldBeStrong)
	{
		IsPvpOpponent = true;
		PvpOpponent = opponent;
		var info = opponent.Ship;
		
		gameObject.name = "Pvp opponent";
		
		Context = gameObject.AddComponent<NPCContext>();

		Context.Ship = new Ship(Context);

		Context.Ship.LoadFromEditorData(Data.EditorParsedData.S.Ships[info.ShipTemplateID.ToString()]);
		Context.Ship.ModifyByPvpShipInfo(info, shouldBeStrong, opponent.Level);
		Context.Ship.GiveWeaponAbilitiesToNPC(false);
		Context.AddAbilitiesNPC();
		
		foreach (var i in info.AbilityIDs)
		{
			var staticInfo = Data.EditorParsedData.S.Abilities[i];
			var ab = Ability.Create(Context, staticInfo.Type, staticInfo.SubLevel);
			
			Context.Abilities.Add(ab);
		}
		
		RecreateVisualShip();

		SustainedSpeed = Data.EditorParsedData.S.Settings["decShipSpeed"].ValueDefaultIfNull(100f) * 0.01f *
		                 Context.Ship.Speed * 0.1f;
		LinearAcceleration = Context.Ship.Speed * 4f;
		AngularAcceleration = SustainedSpeed * SustainedSpeed / Context.Ship.TurnRadius;
		RollSpeed = 0.5f / Context.Ship.RollTime;
		RollMaxAngle = Context.Ship.RollAngle;

		ActivationType = ObjectActivation.ConstantActivation;

		FleetType = FleetTypes.Enemy;
		isVisible = true;

		InteractionSize = new InteractionSize(new Vector2(125f, 125f), new Vector2(250f, 250f), 500f, 1000f);

		ArrowIconName = Context.Ship.Icon;

		UIArrowType = ArrowType.AGGRESSIVE_FLEET;
		FrameType = FramePrefabController.FrameType.Hostile;
		FrameTypeNew = FrameManager.FrameManagerType.Enemy;
		FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapHostile;

		Visual = Context.VisualShip.Model;
		render = Visual.transform.GetComponentInChildren<MeshRenderer>();

		Interactable = new FreeSpaceArrowed(gameObject, UIArrowType, false, ArrowIconName);
		Interactable.Init(Visual);

		Title = opponent.Name;

		isBehaviorsWorking = false;
		IsSelectable = true;

		Context.Ship.ResetPools();
		
		Wingmans = new List<FreeSpaceWingman>();
		Show();
	}
	/// <summary>
	/// A set applies when its area list is null or empty, or contains the current area. The choice
	/// is re-rolled on every call, so each activation may get a different set. Throws when none
	/// applies.
	/// </summary>
	private void ChooseBehaviorSet()
	{
		var applicable =
			I.BehaviorSets.Where(a => a.ApplicableInFreeSpaceIDs == null || a.ApplicableInFreeSpaceIDs.Length == 0 ||
			                          a.ApplicableInFreeSpaceIDs.Contains(PlayerContext.S.CurrentFreeSpaceID)).ToArray();

		if (applicable.Length == 0)
		{
			throw new Exception("No applicable behavior sets for fleet " + TemplateID + " in location " +
			                    PlayerContext.S.CurrentFreeSpaceID);
		}

		behaviorSet = applicable.Random();
	}

	private void SetStartBehavior()
	{
		ChooseBehaviorSet();

		var selectedBehavior = FleetBehavior.SelectBehavior(behaviorSet.StartingBehaviors, this);

		Behavior = selectedBehavior.CreateBehavior();
        Behavior.LoadStaticInfo(selectedBehavior);
		Behavior.Fleet = this;
		Behavior.Start();
	}

	/// <summary>
	/// Clears the attacked flag so that the next selection uses the normal list. A living fleet
	/// falls back to a MoveInArea behavior. A dead one waits out of space, keeping its current wait
	/// type if it is already waiting and using LocatedOutOfArea otherwise.
	/// </summary>
	private void OnFailedToFindBehavior(BehaviorTypeInfo info, bool wasCanceled)
	{
		Log.PrintWarning("Can't find behavior for set: " + behaviorSet.ID + " after behavior " +
		                 (info == null ? "(none)" : info.Type.ToString()) + (wasCanceled ? " (canceled)" : string.Empty) +
		                 " for fleet: " + TemplateID + "[" + UIDAmongObjectsOfSameTemplate + "], attacked: " +
		                 IsAttackedInFreeSpace);

		IsAttackedInFreeSpace = false;

		if (IsAlive)
		{
			ForceSetBehavior(new FleetBehaviors.MoveInAreaBehaviorStaticInfo(3, 400, 800));
		}

		else
		{
			var previousType = BehaviorTypes.LocatedOutOfArea;

			if (Behavior != null && Behavior is FleetBehaviors.WaitNotInSpaceBehavior)
			{
				previousType = Behavior.I.Type;
			}

			ForceSetBehavior(new FleetBehaviors.WaitNotInSpaceBehaviorStaticInfo(previousType, 3, 3));
		}
	}

	/// <summary>
	/// Entry 0 starts only when the chosen set has cinematic entries. Otherwise the flag stays
	/// false and Behavior is left untouched.
	/// </summary>
	public void StartCinematicsBehavior()
	{
		ChooseBehaviorSet();

		if (behaviorSet.CinematicsBehaviors != null && behaviorSet.CinematicsBehaviors.Length > 0)
		{
			IsCinematicsBehaviorEnabled = true;

			cinematicsBehaviorIndex = 0;

			var info = behaviorSet.CinematicsBehaviors[0];

			Behavior = info.CreateBehavior();
            Behavior.LoadStaticInfo(info);
			Behavior.Fleet = this;
			Behavior.Start();
		}
	}

	/// <summary>
	/// The same engine visual state is forwarded to the leader and to every wingman.
	/// </summary>
	public void EngineOnStart()
	{
		Context.VisualShip.EngineOnStart();

		foreach (var wingman in Wingmans)
		{
			wingman.Context.VisualShip.EngineOnStart();
		}
	}

	public void EngineOnManoeuvre()
	{
		Context.VisualShip.EngineOnManoeuvre();

		foreach (var wingman in Wingmans)
		{
			wingman.Context.VisualShip.EngineOnManoeuvre();
		}
	}

	public void EngineOff()
	{
		Context.VisualShip.EngineOff();

		foreach (var wingman in Wingmans)
		{
			wingman.Context.VisualShip.EngineOff();
		}
	}

	/// <summary>
	/// Ignored when already attacked or during cinematics. The cancel makes Update choose from
	/// AttackedBehaviors, filtered by PreviousBehaviorType because the behavior was canceled.
	/// </summary>
	public void OnAttackedInFreeSpace(NewFreeSpaceFleet attacker)
	{
		if (!IsAttackedInFreeSpace && !IsCinematicsBehaviorEnabled)
		{
			IsAttackedInFreeSpace = true;

			AttackedInFreeSpaceAttacker = attacker;

			Log.Debug("OnAttackedInFreeSpace for fleet: " + this, stackPrint: false);

			CancelBehavior();
		}
	}

	/// <summary>
	/// Mirrors OnAttackedInFreeSpace and also drops BehaviorTarget, so the next selection returns
	/// to the normal list.
	/// </summary>
	public void OnStoppedAttackInFreeSpace()
	{
		if (IsAttackedInFreeSpace && !IsCinematicsBehaviorEnabled)
		{
			IsAttackedInFreeSpace = false;

			BehaviorTarget = null;

			Log.Debug("OnStoppedAttackInFreeSpace for fleet: " + this, stackPrint: false);

			CancelBehavior();
		}
	}

	/// <summary>
	/// Hides immediately, clears navigation, resets pools, ends the current behavior and starts one
	/// from AfterDeathBehaviors. IsAfterDeath is set before Start, so Start already sees it.
	/// </summary>
	public void Kill()
	{
		Hide(true);

		Navigators.Clear();
		Context.Ship.ResetPools();

		foreach (var wingman in Wingmans)
		{
			wingman.Context.Ship.ResetPools();
		}

		if (Behavior != null)
		{
			Behavior.End();
		}

		var info = FleetBehavior.SelectBehavior(behaviorSet.AfterDeathBehaviors, this);

		Behavior = info.CreateBehavior();
        Behavior.LoadStaticInfo(info);
		Behavior.Fleet = this;
		IsAfterDeath = true;
		Behavior.Start();
	}

	/// <summary>
	/// The position is read before ResetNavigation, and the sound object is placed there
	/// afterwards. WasLastLeaving is set only when the alive count is 0, which includes this fleet
	/// if it is still alive; two alive fleets hiding give a count of 2.
	/// </summary>
	public override void Hide(bool isImmediate = false)
	{
		base.Hide(isImmediate);

		foreach (var wingman in Wingmans)
		{
			wingman.Context.VisualShip.ResetTrails();
			wingman.Context.VisualShip.IsVisible = false;
		}

		var position = transform.position;

		ResetNavigation();

		if (Context.VisualShip.soundObject != null)
		{
			Context.VisualShip.soundObject.transform.position = position;
		}

		Context.VisualShip.ResetTrails();

		if (AmountOfFleetsOfTheSameTemplateInArea == 0)
		{
			WasLastLeaving = true;
		}
	}
	/// <summary>
	/// Puts the fleet into an inactive, dead state. The behavior is destroyed, not ended, and the
	/// behavior history is wiped.
	/// </summary>
	public void ClearComplexInfo()
	{
		ResetNavigation();
		DockingPos = Vector3.zero;
		DockingVector = Vector3.zero;

		_isActive = false;
		IsAlive = false;

		if (Behavior != null)
		{
			Behavior.Destroy();
			Behavior = null;
		}

		PreviousBehaviorType = null;
		isBehaviorsWorking = false;
	}

	/// <summary>
	/// Trails are reset before base.Show. While phased out of battle, wingmen stay hidden and
	/// WasLastLeaving is left unchanged.
	/// </summary>
	public override void Show()
	{
		Context.VisualShip.ResetTrails();

		base.Show();

		if (isPhasedOutOfBattle)
		{
			return;
		}

		foreach (var wingman in Wingmans)
		{
			wingman.Context.VisualShip.IsVisible = true;
			wingman.InitNavigation();
		}

		if (Context.VisualShip.soundObject != null)
		{
			Context.VisualShip.soundObject.transform.localPosition = Vector3.zero;
		}

		WasLastLeaving = false;
	}

	/// <summary>
	/// Pause and Continue only act while behaviors are running and one exists.
	/// </summary>
	public void PauseBehavior()
	{
		if (isBehaviorsWorking && Behavior != null)
		{
			Behavior.Pause();
		}
	}

	public void ContinueBehavior()
	{
		if (isBehaviorsWorking && Behavior != null)
		{
			Behavior.Continue();
		}
	}

	/// <summary>
	/// Ends the current behavior before starting the new one. PreviousBehaviorType and IsAfterDeath
	/// are left unchanged.
	/// </summary>
	public void ForceSetBehavior(FleetBehaviorStaticInfo info)
	{
		if (Behavior != null)
		{
			Behavior.End();
		}

		Behavior = info.CreateBehavior();
        Behavior.LoadStaticInfo(info);
		Behavior.Fleet = this;
		Behavior.Start();
	}

	/// <summary>
	/// A behavior already reporting ShouldEnd is not canceled. Otherwise Update sees WasCanceled
	/// when it picks the next behavior.
	/// </summary>
	public void CancelBehavior()
	{
		if (Behavior != null && !Behavior.ShouldEnd)
		{
			Behavior.Cancel();
		}
	}

	/// <summary>
	/// WasFriendlyWhenSetAggressiveByAction is set only when a Friendly fleet is converted. Both
	/// flags are serialized and read again by Init.
	/// </summary>
	public void ChangeTypeToAggressiveTillBattleEnds()
	{
		if (FleetType == FleetTypes.Friendly)
		{
			ChangeType(FleetTypes.Enemy);

			WasFriendlyWhenSetAggressiveByAction = true;
		}

		IsSetAggressiveByAction = true;
	}

	/// <summary>
	/// After remapping the UI types, tracking stops in whichever frame system is enabled, then
	/// _UpdateFramesState runs and the arrow is refreshed with the new type.
	/// </summary>
	public void ChangeType(FleetTypes type)
	{
		FleetType = type;

		switch (type)
		{
			case FleetTypes.Enemy:
				UIArrowType = ArrowType.AGGRESSIVE_FLEET;
				FrameType = FramePrefabController.FrameType.Hostile;
				FrameTypeNew = FrameManager.FrameManagerType.Enemy;
				FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapHostile;
				break;

			case FleetTypes.Friendly:
				UIArrowType = ArrowType.ALLIED_FLEET;
				FrameType = FramePrefabController.FrameType.Friendly;
				FrameTypeNew = FrameManager.FrameManagerType.FrendlyTalk;
				FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFriendlyTalk;

				break;
		}

		

		if (FrameManager.Enable)
		{
			FrameManager.Instance.StopTrack(InteractionEntry);
		} else
		{
			FrameSystem.Instance.StopTracking(gameObject);
		}

		_UpdateFramesState();

		Interactable.RefreshArrow(UIArrowType);
	}

	/// <summary>
	/// Wingmen of a living fleet are hidden before base.PhaseOutOfBattle runs.
	/// </summary>
	public override void PhaseOutOfBattle()
	{
		if (IsAlive)
		{
			foreach (var wingman in Wingmans)
			{
				wingman.Context.VisualShip.IsVisible = false;
			}
		}

		base.PhaseOutOfBattle();
	}

	/// <summary>
	/// isPhasedOutOfBattle is checked before base.PhaseInAfterBattle runs, so wingmen are restored
	/// only for a living fleet that was phased out.
	/// </summary>
	public override void PhaseInAfterBattle()
	{
		if (IsAlive && isPhasedOutOfBattle)
		{
			foreach (var wingman in Wingmans)
			{
				wingman.Context.VisualShip.IsVisible = true;
				wingman.InitNavigation();
			}
		}

		base.PhaseInAfterBattle();
	}

	/// <summary>
	/// At most one event launches per contact: the first one flagged CanBeLaunched. Its flag is
	/// cleared so that another contact before the next timed check cannot launch it again. The
	/// template is recorded as visited once.
	/// </summary>
	protected override bool OnPlayerContact()
	{
		var ownedEvent = OwnedEvents.FirstOrDefault(a => a.CanBeLaunched);

		if (ownedEvent != null)
		{
			ownedEvent.CanBeLaunched = false;
			EventsManager.S.LaunchEvent(ownedEvent.Event.ID, this);
		}

		if (!PlayerContext.S.Stats.VisitedFleets.Contains(TemplateID))
		{
			PlayerContext.S.Stats.VisitedFleets.Add(TemplateID);
		}

		return true;
	}
	/// <summary>
	/// The old model and component are removed immediately, before the new VisualShip is added and
	/// initialized.
	/// </summary>
	public void RecreateVisualShip(bool isMining = false)
	{
		if (Context.VisualShip != null)
		{
			DestroyImmediate(Context.VisualShip.Model);
			DestroyImmediate(Context.VisualShip);
		}

		Context.VisualShip = gameObject.AddComponent<VisualShip>();
		Context.VisualShip.Init(Context, this, isMining);
	}

	/// <summary>
	/// Works on a copy of the template rewards. If no experience or money reward is present, one is
	/// added from the level table, doubled for elites; for example fleetExp 30 becomes 60. Drop
	/// tables whose condition holds are expanded with a chance of 0.
	/// </summary>
	public void GiveReward(Vector2 dropPos)
	{
		var addedRewards = new List<Reward>(I.Reward.Rewards);

		if (addedRewards.OfType<ExperienceReward>().Count() == 0)
		{
			addedRewards.Add(new ExperienceReward(
				(I.IsElite ? 2 : 1) * Data.EditorParsedData.S.Levels[I.Level.ToString()]["fleetExp"].Value<int>()));
		}

		if (addedRewards.OfType<GameMoneyReward>().Count() == 0)
		{
			addedRewards.Add(new GameMoneyReward(
				(I.IsElite ? 2 : 1) * Data.EditorParsedData.S.Levels[I.Level.ToString()]["fleetMoney"].Value<int>()));
		}

		var chance = 0.0f;


		var dropTables = addedRewards.OfType<DropTableReward>().Where(a => a.Condition.Evaluate(this))
			.SelectMany(a => a.DropTableIDs).ToList();

		foreach (var drop in DropsManager.S.DropFromTables(dropTables, this, chance))
		{
			var reward = new ItemReward(drop.ID, drop.Amount);
			reward.Source = "quest";

			addedRewards.Add(reward);
		}


		// For each quest task tied to this template, the drop is min(round(DropAmount), still
		// needed), where still needed is required minus on board minus in loot containers.
		// Example: 10−6−1 = 3, so a DropAmount of 5 drops 3, with chance DropProbability.
		foreach (var questTask in EventsManager.S.GetQuestItemsRelatedTasks)
		{
			var fleetTask = questTask.I as IHasTrait<FleetsTrait>;

			if (fleetTask == null || !fleetTask.Trait.FleetTemplateIDs.Contains(TemplateID))
			{
				continue;
			}

			var item = ((IHasTrait<GatherItemsTrait>) questTask.I).Trait;

			var ownedAmount = ItemUtility.CountItems(item.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard);
			var leftRequiredAmount = item.Amount - ownedAmount - ItemUtility.CountItemsInFreeSpaceLootContainers(item.ItemTemplateID);
			var actualDropAmount = Math.Min(Mathf.RoundToInt(item.DropAmount.Value), leftRequiredAmount);

			if (actualDropAmount > 0 && UnityEngine.Random.value < item.DropProbability)
			{
				var reward = new ItemReward(item.ItemTemplateID, actualDropAmount);
				reward.Source = "quest";

				addedRewards.Add(reward);
			}
		}

		// Drop-table entries are skipped because they were expanded above. Item rewards become
		// loot containers at dropPos. Quest items also launch a saved GainItem op and, once input
		// unblocks, stop frame tracking and start pulling. All other rewards are claimed directly.
		foreach (var reward in addedRewards)
		{
			if (reward is DropTableReward)
			{
				continue;
			}

			var itemReward = reward as ItemReward;

			if (itemReward != null)
			{
				var go = new GameObject("loot");

				go.transform.parent = transform.parent;
				go.transform.position = Useful.FromGamePlane(dropPos);

				var loot = go.AddShimComponent<FreeSpaceBattleLoot>();

				loot.Init(new[] {"Prefabs/SpaceShip/Other/CargoContainer/CargoContainer_01"}, this, itemReward);

				if (ItemUtility.ItemReferences[itemReward.ItemTemplateID].Group == ItemGroup.QuestItems)
				{
					loot.GainQuestItemSavedOp = new SavedAsyncOps.GainItem(itemReward);
                    SavedAsyncOpsManager.S.LaunchOp(loot.GainQuestItemSavedOp);

					new Async().Wait(() => !UIGlobal.BlockInput).Do(() =>
					{
						if (FrameManager.Enable)
						{
							FrameManager.Instance.StopTrack(loot.InteractionEntry);
						} else
						{
							FrameSystem.Instance.StopTracking(loot.gameObject);
						}

						loot.StartPulling();
					}).Run();
				}
			}

			else
			{
				reward.Claim(this);
			}
		}
	}

	#region Dispose

	protected override void OnSpawn()
	{
	}

	protected override void OnUpdate()
	{
	}

	/// <summary>
	/// After base.Dispose, the current behavior is destroyed, not ended.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();

		if (Behavior != null)
		{
			Behavior.Destroy();
		}
	}

	#endregion


	public override Vector2 GamePosition
	{
		get { return Position; }
	}
}
