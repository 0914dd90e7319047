/*
 * Points a guide arrow, through the static ArrowController, at the button the player should press
 * next. Quest-driven arrows are armed by Activate and cleared by Deactivate. Update then runs the
 * private method whose name equals Type, but only while the active event with QuestID is a
 * ChronicleQuestGameEvent in its Tasks stage. Idle arrows come from UpdateIdleArrows. After a
 * delay that depends on the player's level, it picks a target from the topmost window or the
 * current screen and queues Async operations that later hide the arrow. isArrowVisible tracks only
 * quest arrows, while idleOps and idleLastTimeArrowHidden belong to the idle path.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// With OptIn, only Type, QuestID and singleShowArrowClicked are serialized. Idle timing, the level
/// table and quest-arrow visibility start fresh on each construction.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ArrowGuide
{
	/// <summary>
	/// Every value except None must match the name of a private instance method, because Update
	/// finds the method via Type.ToString(). A renamed value makes GetMethod return null, and the
	/// Invoke call then throws.
	/// </summary>
	public enum Types
	{
		None,
		LeaveStationAndShow,
		LeaveStationAndMine
	}

	/// <summary>
	/// Starting at float.MinValue makes "now minus last hide" larger than any delay, so the first
	/// idle arrow waits only on the interface-click delay.
	/// </summary>
	private float idleLastTimeArrowHidden = float.MinValue;

	[JsonProperty]
	private bool singleShowArrowClicked;

	/// <summary>
	/// Only quest-method arrows set this, so Deactivate and the quest methods hide their own arrow
	/// and leave idle arrows alone.
	/// </summary>
	private bool isArrowVisible;

	/// <summary>
	/// Pending hide operations for the current idle arrow. HideIdleArrow disposes and clears all of
	/// them, so a later trigger cannot hide a newer arrow.
	/// </summary>
	private List<Async> idleOps;

	/// <summary>
	/// Each row is read as [minLevel, maxLevel, delay, duration]. For example, with row {1, 5, 10,
	/// 3}, a level-3 player gets delay 10 and duration 3.
	/// </summary>
	private int[][] idleArrowTimesByLevel;

	public static ArrowGuide S { get; private set; }

	[JsonProperty]
	[JsonConverter(typeof(StringEnumConverter))]
	public Types Type { get; private set; }

	[JsonProperty]
	public int QuestID { get; private set; }

	/// <summary>
	/// First returns the first row whose inclusive range holds the level. If no row matches, it
	/// throws InvalidOperationException. The delay is compared against
	/// SpaceTime.realtimeSinceStartup differences.
	/// </summary>
	private float idleArrowDelay
	{
		get
		{
			return idleArrowTimesByLevel.First((int[] a) => PlayerContext.S.Level >= a[0] && PlayerContext.S.Level <= a[1])[2];
		}
	}

	private float idleArrowDuration
	{
		get
		{
			return idleArrowTimesByLevel.First((int[] a) => PlayerContext.S.Level >= a[0] && PlayerContext.S.Level <= a[1])[3];
		}
	}

	/// <summary>
	/// Each construction replaces the static S. The settings entry is converted into jagged int
	/// arrays with JToken.Value&lt;int&gt;.
	/// </summary>
	public ArrowGuide()
	{
		S = this;
		idleArrowTimesByLevel = (from subarr in Data.EditorParsedData.S.Settings["activationTimeHelpArrow"]
		select (from e in subarr
		select e.Value<int>()).ToArray()).ToArray();
		idleOps = new List<Async>();
	}

	/// <summary>
	/// Nothing runs until a type is set, loading has finished and free-space mode is initialized.
	/// First throws if no active event has TemplateID equal to QuestID.
	/// </summary>
	public void Update()
	{
		if (Type != Types.None && !PlayerContext.S.IsLoading && FreeSpaceModeController.IsInitialized)
		{
			GameEvent arg = EventsManager.S.ActiveEvents.First((GameEvent a) => a.TemplateID == QuestID);
			ChronicleQuestGameEvent chronicleQuestGameEvent = arg as ChronicleQuestGameEvent;
			if (chronicleQuestGameEvent != null && chronicleQuestGameEvent.Stage == ChronicleQuestGameEvent.Stages.Tasks)
			{
				// Dispatches to LeaveStationAndShow or LeaveStationAndMine, according to Type.
				typeof(ArrowGuide).GetMethod(Type.ToString(), BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[0]);
			}
		}
	}

	/// <summary>
	/// Hides the arrow only if it is an idle one, so a quest arrow survives. With resetTime true,
	/// the idle delay restarts from now. Passing false lets an arrow come back without waiting the
	/// full delay again.
	/// </summary>
	public void HideIdleArrow(bool resetTime = true)
	{
		foreach (Async idleOp in idleOps)
		{
			idleOp.Dispose();
		}
		idleOps.Clear();
		if (ArrowController.Visible && ArrowController.IsIdleArrow)
		{
			ArrowController.HideArrow();
		}
		if (resetTime)
		{
			idleLastTimeArrowHidden = SpaceTime.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// The first test hides the idle arrow in three cases: the player is actively navigating free
	/// space (not drifting) with no windows open, the interface is locked, or a cinematic is
	/// playing.
	/// </summary>
	public void UpdateIdleArrows()
	{
		if ((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && (PlayerContext.S.FreeSpacePlayer != null && PlayerContext.S.FreeSpacePlayer.Navigator != null && PlayerContext.S.FreeSpacePlayer.Navigator.Mode != Navigators.PlayerFreeSpaceNavigator.Modes.Drifting)) || PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked || CinematicsController.Instance != null)
		{
			HideIdleArrow();
		}
		else
		{
			// A visible arrow is also withdrawn when it targets the first tracked task's show
			// button while the list animates, or an undock button outside the station screen.
			if (ArrowController.Visible)
			{
				if (FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.TrackedTasksList != null && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList.size > 0 && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton != null && ArrowController.CurrentTarget == ((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).ShowButton.gameObject && FreeSpaceModeController.Instance.TrackedTasksList.IsAnimationInProgress)
				{
					HideIdleArrow();
					return;
				}
				if (PlayerContext.S.CurrentScreen != GameScreen.Station && TradingWindow.Instance != null && FittingModeControler.Instance != null && (ArrowController.CurrentTarget == TradingWindow.Instance.UndockButton.gameObject || ArrowController.CurrentTarget == FittingModeControler.Instance.UndockButton.gameObject))
				{
					HideIdleArrow();
					return;
				}
			}
			// Example with delay 10: last click at 100, last hide at 105, now 112. Since 12 > 10
			// but 7 < 10, no arrow appears before 115. The Mining screen skips both timing checks.
			if (!ArrowController.Visible && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked && ((SpaceTime.realtimeSinceStartup - PlayerContext.S.LastTimeInterfaceClicked > idleArrowDelay && SpaceTime.realtimeSinceStartup - idleLastTimeArrowHidden > idleArrowDelay) || PlayerContext.S.CurrentScreen == GameScreen.Mining))
			{
				// Records whether any branch below showed an arrow, so that the shared expiry and
				// click hiding get scheduled.
				bool flag = false;
				// Branch order matters: the topmost window (tasks, contracts, PvP) wins over the
				// screen-based cases.
				if (WindowManager.IsOnTop<TasksWindow>() && PlayerContext.S.ShowIdleArrowsInStationCondition)
				{
					if (TasksWindow.Instance.StartButton.Visible)
					{
						ArrowController.ShowArrow(TasksWindow.Instance.StartButton.gameObject, TutorialArrowDirections.Bottom, 50, true);
						flag = true;
					}
					else if (TasksWindow.Instance.FirstTask.ShowButton.Visible)
					{
						ArrowController.ShowArrow(TasksWindow.Instance.FirstTask.ShowButton.gameObject, TutorialArrowDirections.Top, 50, true);
						flag = true;
					}
					else if (TasksWindow.Instance.SecondTask.ShowButton.Visible)
					{
						ArrowController.ShowArrow(TasksWindow.Instance.SecondTask.ShowButton.gameObject, TutorialArrowDirections.Top, 50, true);
						flag = true;
					}
				}
				else if (WindowManager.IsOnTop<ContractsController>())
				{
					if (ContractsController.Instance.ContractActionButton.Visible)
					{
						ArrowController.ShowArrow(ContractsController.Instance.ContractActionButton.gameObject, TutorialArrowDirections.Top, 50, true);
						flag = true;
					}
					else if (ContractsController.Instance.FirstTask.ShowButton.Visible)
					{
						ArrowController.ShowArrow(ContractsController.Instance.FirstTask.ShowButton.gameObject, TutorialArrowDirections.Top, 50, true);
						flag = true;
					}
					else if (ContractsController.Instance.SecondTask.ShowButton.Visible)
					{
						ArrowController.ShowArrow(ContractsController.Instance.SecondTask.ShowButton.gameObject, TutorialArrowDirections.Top, 50, true);
						flag = true;
					}
				}
				else if (WindowManager.IsOnTop<PVPWindow>() && PlayerContext.S.Pvp != null)
				{
					if (PVPWindow.RequestedMode == PVPWindow.Modes.PLAYER_STATS && PlayerContext.S.Pvp.Connected)
					{
						ArrowController.ShowArrow(PVPWindow.Instance.ActionButton.gameObject, TutorialArrowDirections.Top, 50, true);
						flag = true;
					}
				}
				else if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && PlayerContext.S.ShowIdleArrowsInFreeSpaceCondition)
				{
					if (!PlayerContext.S.IsLoading && CinematicsController.Instance == null && FreeSpaceModeController.IsInitialized && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && BattleModeController.Instance != null && !BattleModeController.Instance.IsAnimationInProgress && FreeSpaceModeController.Instance != null && !FreeSpaceModeController.Instance.TrackedTasksList.IsAnimationInProgress && (FreeSpaceModeController.Instance.DialogPanel == null || (!FreeSpaceModeController.Instance.DialogPanel.Visible && !FreeSpaceModeController.Instance.DialogPanel.IsAnimating)))
					{
						// With an object selected, the action button is the target. The arrow is
						// hidden as soon as the selection clears.
						if (PlayerContext.S.FreeSpacePlayer.Selected != null)
						{
							idleOps.Add(new Async().Wait(() => PlayerContext.S.FreeSpacePlayer.Selected == null).Do(delegate
							{
								HideIdleArrow();
							})
								.Run());
							ArrowController.ShowArrow(FreeSpaceModeController.Instance.ActionButton.gameObject, TutorialArrowDirections.Left, 50, true);
							flag = true;
						}
						else if (!FreeSpaceModeController.Instance.TrackedTasksList.IsScrollingInProgress && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList.size > 0 && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton != null && ((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).Visible && ((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).ShowButton.Phase != (int)UITrackedTaskButton.ShowButtonStates.INVISIBLE)
						{
							// Otherwise it points at the first tracked task's show button, but
							// only when the list is not scrolling and that button is visible.
							ArrowController.ShowArrow(((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).ShowButton.gameObject, TutorialArrowDirections.Right, 50, true);
							flag = true;
						}
						else if (FreeSpaceModeController.Instance.tasksButtonNotificationCount > 0)
						{
							// The last free-space fallback is the global tasks button, used when
							// it has pending notifications.
							ArrowController.ShowArrow(UIGlobalMenu.Instance.TasksButton.gameObject, TutorialArrowDirections.Top, 50, true);
							flag = true;
						}
					}
				}
				else if (PlayerContext.S.CurrentScreen == GameScreen.Mining && BattleModeController.Instance != null && !BattleModeController.Instance.IsAnimationInProgress && PlayerContext.S.ShowIdleArrowsInFreeSpaceCondition)
				{
					// Wrapped in a lambda so the Async wait below re-evaluates the same conditions
					// later, not just once.
					Func<bool> shouldShowArrowMine = () => !BattleModeController.Instance.View.MiningIndicator.HideIndicator && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked && !TutorialController.TutorialMode && MiningInstance.S.scannerBar != null && MiningInstance.S.scannerBar.IsScannerInZone && !MiningInstance.S.MadePhaseMove && !MiningInstance.S.DidMineOnce;
					if (shouldShowArrowMine())
					{
						// Leaving the mining screen resets the idle timer. The condition lapsing
						// while still mining (for example, the scanner leaving the zone) hides the
						// arrow without a reset.
						idleOps.Add(new Async().Wait(() => PlayerContext.S.CurrentScreen != GameScreen.Mining).Do(delegate
						{
							HideIdleArrow();
						})
							.Run());
						idleOps.Add(new Async().Wait(() => !shouldShowArrowMine()).Do(delegate
						{
							HideIdleArrow(false);
						})
							.Run());
						ArrowController.ShowArrow(BattleModeController.Instance.View.MiningButton.gameObject, TutorialArrowDirections.Top, 0, true);
						flag = true;
					}
				}
				else if (PlayerContext.S.CurrentScreen == GameScreen.Battle && BattleInstance.S != null && !BattleInstance.S.IsPvpBattle && BattleModeController.Instance != null && !BattleModeController.Instance.IsAnimationInProgress && PlayerContext.S.ShowIdleArrowsInFreeSpaceCondition)
				{
					// The arrow shows only in the player's phase with under 5 seconds of turn time
					// left, and is hidden when the phase ends.
					if (BattleInstance.S.CurrentPhase == BattleInstance.Phase.Player && BattleInstance.S.TimeLeftForPlayerTurn < 5f)
					{
						idleOps.Add(new Async().Wait(() => BattleInstance.S.CurrentPhase != BattleInstance.Phase.Player).Do(delegate
						{
							HideIdleArrow();
						})
							.Run());
						// Target choice: the combo button once the combo is complete; otherwise
						// the ability matching the next combo step; otherwise the first ability
						// button.
						if (PlayerContext.S.BattleShip.IsComboCompleted)
						{
							ArrowController.ShowArrow(BattleModeController.Instance.View.ComboButton.gameObject, TutorialArrowDirections.Top, 50, true);
						}
						else if (PlayerContext.S.BattleShip.ComboProgress > 0)
						{
							// ComboProgress is used as the index of the next step in CurrentCombo.
							// At progress 2, the arrow points at CurrentCombo[2].
							ArrowController.ShowArrow(BattleModeController.Instance.GetAbilityButton(PlayerContext.S.BattleShip.CurrentCombo[PlayerContext.S.BattleShip.ComboProgress]).gameObject, TutorialArrowDirections.Top, 50, true);
						}
						else
						{
							ArrowController.ShowArrow(BattleModeController.Instance.GetAbilityButtonByIndex(0).gameObject, TutorialArrowDirections.Top, 50, true);
						}
						flag = true;
					}
				}
				else if (PlayerContext.S.CurrentScreen == GameScreen.Station && PlayerContext.S.ShowIdleArrowsInStationCondition && !UITransitionManager.IsAnimationInProgress && CinematicsController.Instance == null && !UIGlobal.IsTopMostWindowOpened && (TradingWindow.Instance == null || !TradingWindow.Instance.IsDialogShown))
				{
					// If the station window already shows its own talk-to arrow, no idle arrow is
					// added.
					bool flag2 = WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION && TradingWindow.HasTalkToArrow;
					if (!flag2)
					{
						bool flag3 = WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION;
						if (flag3 && TradingWindow.CargoTaskButtonIndex.HasValue)
						{
							// CargoTaskButtonIndex selects one of these three buttons, so values
							// outside 0..2 throw.
							UINPCButton[] array = new UINPCButton[3]
							{
								TradingWindow.Instance.FirstNPCButton,
								TradingWindow.Instance.SecondNPCButton,
								TradingWindow.Instance.ThirdNPCButton
							};
							UINPCButton uINPCButton = array[TradingWindow.CargoTaskButtonIndex.Value];
							ArrowController.ShowArrow(uINPCButton.ActionButton.gameObject, TutorialArrowDirections.Bottom, 0, true);
							flag = true;
						}
						else if (flag3 && FreeSpaceModeController.Instance != null && !FreeSpaceModeController.Instance.TrackedTasksList.IsScrollingInProgress && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList.size > 0 && !FreeSpaceModeController.Instance.TrackedTasksList.IsAnimationInProgress && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton != null && ((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).Visible && ((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).ShowButton.Phase != (int)UITrackedTaskButton.ShowButtonStates.INVISIBLE)
						{
							ArrowController.ShowArrow(((UITrackedTaskButton)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0].cachedButton).ShowButton.gameObject, TutorialArrowDirections.Right, 50, true);
							flag = true;
						}
						else if (WindowManager.IsOnTop<TradingWindow>())
						{
							// Fallbacks: the trading window's undock button if that window is on
							// top, otherwise the fitting undock button unless fitting already
							// shows an arrow effect.
							ArrowController.ShowArrow(TradingWindow.Instance.UndockButton.gameObject, TutorialArrowDirections.Left, 0, true);
							flag = true;
						}
						else if (!FittingModeControler.Instance.HasArrowEffect)
						{
							ArrowController.ShowArrow(FittingModeControler.Instance.UndockButton.gameObject, TutorialArrowDirections.Left, 0, true);
							flag = true;
						}
					}
				}
				if (flag)
				{
					// Each idle arrow is hidden after idleArrowDuration, or by the callback
					// registered with Useful.WaitClickOnButton, whichever comes first.
					idleOps.Add(new Async().Wait(idleArrowDuration).Do(delegate
					{
						HideIdleArrow();
					})
						.Run());
					Useful.WaitClickOnButton(null, delegate
					{
						HideIdleArrow();
					});
				}
			}
		}
	}

	/// <summary>
	/// Arms the quest arrow and clears the earlier show-button click. Any arrow already on screen
	/// is left as it is.
	/// </summary>
	public void Activate(int questId, Types type)
	{
		QuestID = questId;
		Type = type;
		singleShowArrowClicked = false;
	}

	/// <summary>
	/// Hides the arrow only if a quest method showed it, so an idle arrow on screen stays.
	/// </summary>
	public void Deactivate()
	{
		Type = Types.None;
		QuestID = 0;
		singleShowArrowClicked = false;
		if (isArrowVisible)
		{
			ArrowController.HideArrow();
		}
		isArrowVisible = false;
	}

	/// <summary>
	/// flag: in a station window with no dialog open, so the undock button is the target. flag2: in
	/// free space with no windows, cinematic or animation, not yet clicked, and with tracked tasks.
	/// Nothing is shown while any arrow is visible. When neither condition holds, only this
	/// method's own arrow is hidden.
	/// </summary>
	private void LeaveStationAndShow()
	{
		bool flag = UIGlobal.IsInStationWindow && !TradingWindow.Instance.IsDialogShown;
		bool flag2 = !singleShowArrowClicked && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && CinematicsController.Instance == null && !UITransitionManager.IsAnimationInProgress && (BattleModeController.Instance == null || !BattleModeController.Instance.IsAnimationInProgress) && FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.TrackedTasksList.ItemsList.size > 0;
		if (ArrowController.Visible || (!flag && !flag2))
		{
			if (!flag && !flag2 && isArrowVisible)
			{
				ArrowController.HideArrow();
				isArrowVisible = false;
			}
		}
		else
		{
			if (flag)
			{
				// Uses the trading window's undock button when that window is on top, otherwise
				// the fitting mode's.
				UIComplexImageButton target = (WindowManager.IsOnTop<TradingWindow>() ? TradingWindow.Instance.UndockButton : FittingModeControler.Instance.UndockButton);
				ArrowController.ShowArrow(target.gameObject, TutorialArrowDirections.Left, 0, false);
				isArrowVisible = true;
			}
			else if (FreeSpaceModeController.Instance.TrackedTasksList.ItemsList.size > 0 && !FreeSpaceModeController.Instance.TrackedTasksList.IsAnimationInProgress && UITrackedTaskListItemData.TasksWithCompletionAnimationsList.size == 0)
			{
				// Points only at the first tracked item, and only if it belongs to QuestID and no
				// completion animation is pending.
				UITrackedTaskListItemData uITrackedTaskListItemData = (UITrackedTaskListItemData)FreeSpaceModeController.Instance.TrackedTasksList.ItemsList[0];
				if (uITrackedTaskListItemData.EventID == QuestID)
				{
					ArrowController.ShowArrow(((UITrackedTaskButton)uITrackedTaskListItemData.cachedButton).ShowButton.gameObject, TutorialArrowDirections.Bottom, 0, false);
					isArrowVisible = true;
				}
			}
		}
		// Returning to a station window re-arms the free-space arrow after a show-button click.
		if (UIGlobal.IsInStationWindow)
		{
			singleShowArrowClicked = false;
		}
	}

	/// <summary>
	/// Guides the player out of the station and then to the mining button. The undock arrow is
	/// dropped once the items on board cover the first task's gather amount.
	/// </summary>
	private void LeaveStationAndMine()
	{
		bool flag = UIGlobal.IsInStationWindow && !TradingWindow.Instance.IsDialogShown;
		if (flag)
		{
			ChronicleQuestGameEvent obj = EventsManager.S.ActiveEvents.First((GameEvent a) => a.TemplateID == QuestID) as ChronicleQuestGameEvent;
			// Only the first TaskProgress entry is checked. Entries without a GatherItemsTrait
			// keep the undock arrow active.
			IHasTrait<Events.TaskStaticInfos.GatherItemsTrait> hasTrait = obj.TaskProgress[0] as IHasTrait<Events.TaskStaticInfos.GatherItemsTrait>;
			if (hasTrait != null && ItemUtility.CountItems(hasTrait.Trait.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard) >= hasTrait.Trait.Amount)
			{
				flag = false;
			}
		}
		// The mining arrow needs the mining screen, a shown indicator, an unlocked interface, no
		// tutorial mode, and the scanner inside its zone.
		bool flag2 = PlayerContext.S.CurrentScreen == GameScreen.Mining && !BattleModeController.Instance.View.MiningIndicator.HideIndicator && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked && !TutorialController.TutorialMode && MiningInstance.S.scannerBar != null && MiningInstance.S.scannerBar.IsScannerInZone;
		if (ArrowController.Visible || (!flag && !flag2))
		{
			if (!flag && !flag2 && isArrowVisible)
			{
				ArrowController.HideArrow();
				isArrowVisible = false;
			}
		}
		else
		{
			if (flag)
			{
				UIComplexImageButton target = (WindowManager.IsOnTop<TradingWindow>() ? TradingWindow.Instance.UndockButton : FittingModeControler.Instance.UndockButton);
				ArrowController.ShowArrow(target.gameObject, TutorialArrowDirections.Left, 0, false);
			}
			else
			{
				ArrowController.ShowArrow(BattleModeController.Instance.View.MiningButton.gameObject, TutorialArrowDirections.Top, 0, false);
			}
			// Set in both branches, so Deactivate and the hide path above can remove either arrow.
			isArrowVisible = true;
		}
	}

	/// <summary>
	/// Has effect only under LeaveStationAndShow, where LeaveStationAndShow reads the flag to keep
	/// the free-space arrow suppressed.
	/// </summary>
	public void OnTrackedTaskShowButtonClick()
	{
		if (Type == Types.LeaveStationAndShow)
		{
			singleShowArrowClicked = true;
		}
	}
}
