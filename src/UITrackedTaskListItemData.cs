/*
 * Holds the state of one tracked-task row in a virtual list and fills a UITrackedTaskButton from
 * its TaskProgress. onSetData builds the title and description, calls updateProgress, and may
 * start chained Async animations: a flare followed by a two-step label pulse for a status update,
 * or a flare followed by a victory image for a completed task. Update polls updateProgress and
 * asks Owner to refresh the row when a new progress string counts as a status update; the
 * animation steps also call Owner.UpdateItem. onSetData can run many times for one item, so the
 * b-prefixed flags and the flare-alpha checks carry animation state between calls and keep a
 * running animation from starting twice. Presses and clicks on the two child buttons open the
 * show, contracts, tasks or event info flows, gated by tutorial state.
 */
using System;
using System.Linq;
using UnityEngine;
using Events;
using Data;
using Newtonsoft.Json.Linq;

/// <summary>
/// UITrackedTaskListItemData contains information to fill the UIComplexImageButton,
/// which is used as a button in right sidebar of free space
/// </summary>
public class UITrackedTaskListItemData : UIVirtualListItemData
{

	/// <summary>
	/// Timelines measured from the animation start in real time: a status update ends at 0.7 +
	/// 0.0625 + 0.25 = 1.0125 s, and a completion ends at 0.7 + 1 = 1.7 s.
	/// </summary>
	const float flareEffectDuration = 0.7f;
	const float victoryEffectDuration = 1f;

	/// <summary>
	/// The progress label grows from 1 to 1.8 over the first step and shrinks back to 1 over the
	/// second.
	/// </summary>
	const float labelScaleFirstStepDuration = 0.0625f;
	const float labelScaleSecondStepDuration = 0.25f;
	const float targetLabelScaleK = 1.8f;

	/// <summary>
	/// The task this row shows; its Event supplies the title, the task counts and the type checks
	/// used throughout.
	/// </summary>
	public TaskProgress Progress;
	/// <summary>
	/// Passed as ContractsController.RequestedContractID when the contracts window is opened from
	/// this row.
	/// </summary>
	public int EventID;
	public int TaskIndex;

	public bool SeparateTasksTrackingMode; //if the tracking mode is set to separate tasks, we should display the index of task inside parent event
	/// <summary>
	/// Set by updateProgress when the progress string changes after a first value was recorded;
	/// cleared by the last step of the update animation.
	/// </summary>
	public bool IsStatusUpdate;
	public bool IsCompleted;
	/// <summary>
	/// When set together with IsCompleted, onSetData finishes the completion at once without the
	/// flare, then clears this flag.
	/// </summary>
	public bool SkipCompletionAnimations;
	
	UITrackedTaskButton trackedTaskButton;
	/// <summary>
	/// Drives the label scale; both pulse steps reuse it through startInterpolation.
	/// </summary>
	CustomAnimation interpolator = new CustomAnimation(null);
	/// <summary>
	/// Last progress string seen; while it is null or empty, a new string is only recorded and
	/// raises no notice.
	/// </summary>
	string previousProgressString;
	/// <summary>
	/// Progress text frozen when the completion animation starts, so the label keeps that text even
	/// if Progress.ProgressString changes later.
	/// </summary>
	string progressStringOverride;
	bool bCompletionAnimationsAreOver;
	bool bCompletionFlareAnimationIsOver;
	bool bStartedInterpolation;
	/// <summary>
	/// Set for an old-style contract whose tasks are all complete; updateProgress then keeps the
	/// progress label empty. Nothing in this class clears it.
	/// </summary>
	bool bForceEmptyProgressString;

	/// <summary>
	/// Static list shared by every instance, created with capacity 3 and exposed through the
	/// getter-only property below.
	/// </summary>
	private static BetterList<UITrackedTaskListItemData> tasksWithCompletionAnimationsList = new BetterList<UITrackedTaskListItemData>(3);
	public static BetterList<UITrackedTaskListItemData> TasksWithCompletionAnimationsList
	{
		get
		{
			return tasksWithCompletionAnimationsList;
		}
	}

	
	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this reads IsStatusUpdate || (IsCompleted &amp;&amp;
	/// !bCompletionAnimationsAreOver).
	/// </summary>
	public bool IsAnimationInProgress
	{
		get
		{
			return IsStatusUpdate || IsCompleted && !bCompletionAnimationsAreOver;
		}
	}

	/// <summary>
	/// Refreshes the row through the owner list only when updateProgress reports a new status
	/// update.
	/// </summary>
	public void Update()
	{
		if (updateProgress())
		{
			Owner.UpdateItem(this);
		}
	}

	/// <summary>
	/// Returns true only when the row must be refreshed. In forced-empty mode that happens once, on
	/// the call that clears a non-empty label. Otherwise the label gets the override or the live
	/// string, and a change counts when it is not the first value. Example: previous "2/5", now
	/// "3/5", not completed, not scrolling, event not fully done: a silent notice is shown,
	/// IsStatusUpdate is set and true is returned.
	/// </summary>
	private bool updateProgress()
	{
		if (bForceEmptyProgressString)
		{
			if (string.IsNullOrEmpty(trackedTaskButton.Progress))
			{
				return false;
			}
			trackedTaskButton.Progress = string.Empty;
			return true;
		}

		bool updated = false;
		trackedTaskButton.Progress = (progressStringOverride != null ? progressStringOverride : Progress.ProgressString);
		// While the list is scrolling, previousProgressString is left as it was, so the change is
		// picked up on the first call after scrolling stops.
		if (!IsCompleted && !Owner.IsScrollingInProgress && Progress.ProgressString != null  && Progress.ProgressString != previousProgressString)
		{
			// A change that completes the whole event is recorded without a notice or an update
			// animation.
			if (previousProgressString != null && previousProgressString.Length > 0 && !Progress.Event.IsAllTasksCompleted)
			{
				// The notice lifetime comes from the "noticeLifetime" editor setting.
				FreeSpaceModeController.Instance.ShowIndicator(FreeSpaceModeController.IndicatorTypes.TRACKED_TASKS_PROGRESS, EditorParsedData.S.Settings["noticeLifetime"].Value<float>(), string.Empty, this, isSilent: true);
				IsStatusUpdate = true;
				updated = true;
			}
			
			previousProgressString = Progress.ProgressString;
		}
		return updated;
	}

	public override void onSetData(UIComplexImageButton button)
	{
		// A task belongs to a complex event when its event is a ComplexEventGameEvent; quests get
		// the QUEST background and every other type gets CONTRACT.
		ComplexEventGameEvent complexEvent = Progress.Event as ComplexEventGameEvent;
		bool isComplexEventChild = complexEvent != null;
		bool isQuestSinglePlot = Progress.Event.I.Type == GameEventType.Quest;
		bool isOldContract = Progress.Event.I.Type == GameEventType.Contract && !Progress.Event.I.IsAdventureContract;
		trackedTaskButton = button as UITrackedTaskButton;
		trackedTaskButton.Background.Phase = isQuestSinglePlot ? (int)UITrackedTaskButton.BackgroundStates.QUEST : (int)UITrackedTaskButton.BackgroundStates.CONTRACT;

		// For a complex-event child, the title is the task name when the complex event is a
		// SimpleComplexEvent and the complex event's name otherwise; all other tasks use their own
		// event's name.
		string eventName = isComplexEventChild ? (complexEvent.ComplexEvent is SimpleComplexEvent ? ((SimpleComplexEvent)complexEvent.ComplexEvent).GetTaskName(Progress) : complexEvent.ComplexEvent.I.Name) : Progress.Event.I.Name;
		trackedTaskButton.TaskDescriptionLabel.text = Progress.I.Description;
		
		// Only standalone non-quest events get a counter suffix. Example: in separate mode, the
		// task at index 2 gives "Name (3)"; otherwise, with 2 of 5 tasks complete, it gives "Name
		// (2 / 5)".
		if (!isQuestSinglePlot && !isComplexEventChild)
		{
			if (SeparateTasksTrackingMode)
			{
				int taskIndex = Progress.Event.TaskProgress.IndexOf(Progress);
				eventName += " (" + (taskIndex + 1) + ")";
			}
			else
			{
				int completedTasksCount = 0;
				for (int i = 0; i < Progress.Event.TaskProgress.Count; ++i)
				{
					if (Progress.Event.TaskProgress[i].IsCompleted)
					{
						completedTasksCount++;
					}
				}
				eventName += " (" + completedTasksCount + " / " + Progress.Event.TaskProgress.Count + ")";
			}
			// A finished old-style contract shows a grab-rewards prompt in place of its
			// description and loses its progress text.
			if (Progress.Event.IsAllTasksCompleted && isOldContract)
			{
				trackedTaskButton.TaskDescriptionLabel.text = Localization.Instance.Get("Contracts.GrabRewardsColored");
				bForceEmptyProgressString = true;
			}
		}

		trackedTaskButton.TitleLabel.text = eventName;
		// This call can set IsStatusUpdate, which the next block reads in the same pass.
		updateProgress();

		//start update animation
		if (IsStatusUpdate && trackedTaskButton.FlareImage.alpha == 0f)
		{
			trackedTaskButton.FlareImage.color = FreeSpaceModeController.Instance.TrackedTaskProgressColor;
			trackedTaskButton.FlareImage.material.SetFloat("xOffset", 0f);
			// Step one plays the flare shader for 0.7 s. Step two pulses the label until the full
			// 1.0125 s has passed. The final step resets the state.
			float startTime = SpaceTime.realtimeSinceStartup;
			new Async()
			.Wait(() => {
				setShaderTimeOffset(trackedTaskButton.FlareImage.material, SpaceTime.realtimeSinceStartup - startTime);
				return SpaceTime.realtimeSinceStartup > startTime + flareEffectDuration;
			})
			.Wait(() => {
				// While updates are blocked, this step keeps waiting but the clock runs on. On
				// resume, it may pass its end time after a single frame of scaling.
				if (!FreeSpaceModeController.Instance.IsTrackedTasksUpdateAllowed()) //if some other window opened, we must not update animation since it causes a fps drop
				{
					return false;
				}
				
				if (!bStartedInterpolation)
				{
					startInterpolation(1f, targetLabelScaleK, labelScaleFirstStepDuration);
					bStartedInterpolation = true;
				}

				float labelScale = interpolator.GetValue();
				trackedTaskButton.ProgressLabelScale = labelScale;
				// The second step starts only once GetValue returns exactly targetLabelScaleK;
				// until then the first step keeps running.
				if (labelScale == targetLabelScaleK)
				{
					startInterpolation(labelScale, 1f, labelScaleSecondStepDuration);
				}
				
				Owner.UpdateItem(this);

				return SpaceTime.realtimeSinceStartup > startTime + flareEffectDuration + labelScaleFirstStepDuration + labelScaleSecondStepDuration;
			})
			.Do(() => {
				IsStatusUpdate = false;
				bStartedInterpolation = false;
				trackedTaskButton.ProgressLabelScale = 1f;
				if (Owner.IsItemVisible(this))
				{
					trackedTaskButton.FlareImage.alpha = 0f;
				}
				Owner.UpdateItem(this);
			})
			.RunImmediate();
		}
		else if (!IsStatusUpdate)
		{
			// When an update is pending but the flare is still showing, the scale is left to the
			// running animation.
			trackedTaskButton.ProgressLabelScale = 1f;
		}

		if (SkipCompletionAnimations)
		{
			// Zeroing the flare lets the completion branch below pass its alpha check at once.
			trackedTaskButton.FlareImage.alpha = 0f;
		}

		// Runs once per completion, because onCompletionAnimationsEnd sets
		// bCompletionAnimationsAreOver.
		if (IsCompleted && !bCompletionAnimationsAreOver && trackedTaskButton.FlareImage.alpha == 0f)
		{
			progressStringOverride = Progress.ProgressString;
			bCompletionFlareAnimationIsOver = false;
			if (!SkipCompletionAnimations)
			{
				trackedTaskButton.FlareImage.color = FreeSpaceModeController.Instance.TrackedTaskCompletionColor;
				trackedTaskButton.FlareImage.material.SetFloat("xOffset", 0f);
				float startTime = SpaceTime.realtimeSinceStartup;
				// The flare plays from 0 to 0.7 s. The victory image then plays until 1.7 s, with
				// its shader time counted from the end of the flare.
				new Async()
				.Wait(() => {
					setShaderTimeOffset(trackedTaskButton.FlareImage.material, SpaceTime.realtimeSinceStartup - startTime);
					return SpaceTime.realtimeSinceStartup > startTime + flareEffectDuration;
				})
				.Wait(() => {
					if (!FreeSpaceModeController.Instance.IsTrackedTasksUpdateAllowed()) //if some other window opened, we must not update animation since it causes a fps drop
					{
						return false;
					}

					bCompletionFlareAnimationIsOver = true;
					if (Owner.IsItemVisible(this))
					{
						trackedTaskButton.VictoryImage.alpha = 1f;
					}
					Owner.UpdateItem(this);
					setShaderTimeOffset(trackedTaskButton.VictoryImage.material, SpaceTime.realtimeSinceStartup - startTime - flareEffectDuration);
					return SpaceTime.realtimeSinceStartup > startTime + flareEffectDuration + victoryEffectDuration;
				})
				.Do(() => {
					onCompletionAnimationsEnd();
				})
				.RunImmediate();
			}
			else
			{
				// The skip path ends the completion at once and gives the victory material the
				// same UnityTime as the already-finished branch below.
				onCompletionAnimationsEnd();
				SkipCompletionAnimations = false;
				trackedTaskButton.VictoryImage.material.SetFloat("UnityTime", 1000);
			}
		}
		else if (IsCompleted && bCompletionAnimationsAreOver)
		{
			trackedTaskButton.VictoryImage.material.SetFloat("UnityTime", 1000);
		}
		// Both alphas are recomputed on every call. Example: completed, flare over, animations not
		// over gives flare 1 and victory 1.
		trackedTaskButton.FlareImage.alpha = (IsStatusUpdate || (IsCompleted && !bCompletionAnimationsAreOver)) ? 1f : 0f;
		trackedTaskButton.VictoryImage.alpha = (IsCompleted && bCompletionFlareAnimationIsOver) ? 1f : 0f;

		bool bIsThanksGivingDay = false;
		// The info button gets the THANKSGIVINGDAY phase only when the event's chronicle exists
		// and is flagged IsThanksGivingDay.
		if (Progress.Event.I.ChronicleID.HasValue)
		{
			ChronicleInfo item = EditorParsedData.S.Chronicles[Progress.Event.I.ChronicleID.Value];
			bIsThanksGivingDay = item != null && item.IsThanksGivingDay;
		}
		
		trackedTaskButton.ShowInfoButton.Phase = bIsThanksGivingDay ? (int)UITrackedTaskButton.InfoButtonStates.THANKSGIVINGDAY : (int)UITrackedTaskButton.InfoButtonStates.DEFAULT;
		// The show button disappears once a completion flare is over, or when the task has no show
		// button.
		trackedTaskButton.ShowButton.Phase = (!IsCompleted || !bCompletionFlareAnimationIsOver) && Progress.I.HasShowButton(Progress) ? (int)UITrackedTaskButton.ShowButtonStates.DEFAULT : (int)UITrackedTaskButton.ShowButtonStates.INVISIBLE;
	}

	/// <summary>
	/// Sets the shader time on the clipped material of the first panel draw call that uses this
	/// material. Does nothing while the row is off screen.
	/// </summary>
	private void setShaderTimeOffset(Material material, float offset)
	{
		if (!Owner.IsItemVisible(this))
		{
			return;
		}
		for (int i = 0; i < Owner.Panel.drawCalls.size; ++i)
		{
			UIDrawCall uiDrawCall = Owner.Panel.drawCalls.buffer[i];
			if (uiDrawCall.material == material && uiDrawCall.clippedMaterial != null)
			{
				uiDrawCall.clippedMaterial.SetFloat("UnityTime", offset);
				break;
			}
		}
	}

	/// <summary>
	/// Restarts the shared interpolator over a new range, which replaces any step still running.
	/// </summary>
	private void startInterpolation(float startValue, float targetValue, float duration)
	{
		interpolator.StartValue = startValue;
		interpolator.TargetValue = targetValue;
		interpolator.AnimationDuration = duration;
		interpolator.StartAnimation();
	}

	/// <summary>
	/// Marks the completion as finished and refreshes the row. For anything except an old-style
	/// contract, it also queues a request to remove this row from the tracked list, so finished old
	/// contracts stay listed with their rewards prompt.
	/// </summary>
	private void onCompletionAnimationsEnd()
	{
		bCompletionAnimationsAreOver = true;
		bCompletionFlareAnimationIsOver = true;
		Owner.UpdateItem(this);
		if (Progress.Event.I.Type != GameEventType.Contract || Progress.Event.I.IsAdventureContract)
		{
			TrackedTasksListRequest request = new TrackedTasksListRequest();
			request.Action = TrackedTasksListRequest.Actions.REMOVE;
			request.ListData = this;
			FreeSpaceModeController.Instance.RegisterTasksListRequest(request);
		}
	}

	public override void onRefresh(bool bFull)
	{
	}

	enum InfoButtonStates
	{
		DEFAULT = 0,
		THANKSGIVINGDAY = 1
	}

	public enum ShowButtonStates
	{
		DEFAULT = 0,
		INVISIBLE = 1
	}
	
	/// <summary>
	/// Records this row as pressed and forwards the press to the matching child button if it may be
	/// pressed; the show button is checked first.
	/// </summary>
	public override void onPress(string objectName, bool bPressed)
	{
		if (bPressed)
		{
			PushedListItem = this;
		}

		if (trackedTaskButton != null && trackedTaskButton.ShowButton.name == objectName && canPressChildButton(trackedTaskButton.ShowButton))
		{
			trackedTaskButton.ShowButton.OnPressCallback(bPressed);
		}
		else if (trackedTaskButton != null && trackedTaskButton.ShowInfoButton.name == objectName && canPressChildButton(trackedTaskButton.ShowInfoButton))
		{
			trackedTaskButton.ShowInfoButton.OnPressCallback(bPressed);
		}
	}

	/// <summary>
	/// Acts only when this row received the press, so a release over a different row does nothing.
	/// Returns the clicked child's GameObject, or null.
	/// </summary>
	public override GameObject onClick(string objectName)
	{
		if (this == PushedListItem)
		{
			if (trackedTaskButton != null && trackedTaskButton.ShowButton.name == objectName && canPressChildButton(trackedTaskButton.ShowButton))
			{
				trackedTaskButton.ShowButton.OnClickCallback();
				// For a completed task, only an old-style contract with the contract system active
				// opens anything, namely the contracts window.
				if (IsCompleted)
				{
					if (Progress.Event.I.Type == GameEventType.Contract && !Progress.Event.I.IsAdventureContract && ContractSystemSettings.S.ContractSystemActivationCondition)
					{
						showTaskInContractsWindow();
					}
				}
				else
				{
					showProgress();
				}
				return trackedTaskButton.ShowButton.gameObject;
			}
			if (trackedTaskButton != null && trackedTaskButton.ShowInfoButton.name == objectName && canPressChildButton(trackedTaskButton.ShowInfoButton))
			{
				trackedTaskButton.ShowInfoButton.OnClickCallback();

				// The event info window is configured through static fields before its transition
				// starts.
				if (Progress.Event.I.Type == GameEventType.ComplexEvent)
				{
					//showing Complex Event window from ComplexEventTask button; unfortunately we have to create separate window for this
					EventInfoWindow.OnShowButtonClickCallback = (UIComplexImageButton b) => {
						// Its show button closes the events window and shows the task one frame
						// later.
						EventsWindow.RemoveFromScene();
						new Async().WaitFrames(1).Do(() => {
							Progress.Show();
						}).Run();
					};
					EventInfoWindow.AnimatedClosure = true;
					ComplexEvent complexEvent = ((ComplexEventGameEvent)Progress.Event).ComplexEvent;
					EventInfoWindow.HeaderText = complexEvent is SimpleComplexEvent ? ((SimpleComplexEvent)complexEvent).GetTaskName(Progress) : complexEvent.I.Name;
					EventInfoWindow.DescriptionText = complexEvent is SimpleComplexEvent ? ((SimpleComplexEvent)complexEvent).GetDetailedTaskDescription(Progress) : Progress.I.Description;
					EventInfoWindow.ShowButtonText = Localization.Instance.Get("QuestWindow.ShowQuest");
					EventInfoWindow.CurrentTask = Progress;
					UITransitionManager.Instance.StartTransition<EventInfoWindow>(true);
				}
				else
				{
					WindowManager.DisableShadeUpdate = false;
					if (!Progress.Event.I.IsAutoGenerated && (Progress.Event.I.IsMainQuest || Progress.Event.I.IsAdventureContract))
					{
						if (WindowManager.IsOnTop<TradingWindow>())
						{
							TradingWindow.RemoveFromScene();
						}

						if (Progress.Event.I.Type == GameEventType.Contract)
						{
							TasksWindow.RequestedContract = Progress.Event;
						}
						else
						{
							TasksWindow.RequestedRace = EditorParsedData.S.Chronicles[(int)Progress.Event.I.ChronicleID].Race;
						}
						UITransitionManager.Instance.StartTransition<TasksWindow>(true);

					}
					else if (ContractSystemSettings.S.ContractSystemActivationCondition)
					{
						showTaskInContractsWindow();
					}
				}

				return trackedTaskButton.ShowInfoButton.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Does nothing unless the task has a show button. On the station, a task that must leave the
	/// station and has targets in our free space makes the player undock first. After the click,
	/// Show waits until no window, transition or cinematic is active and the free space screen is
	/// current. Off the station, the task is shown one frame later.
	/// </summary>
	private void showProgress(UIComplexImageButton button = null)
	{
		if (Progress.I.HasShowButton(Progress))
		{
			if (PlayerContext.S.CurrentScreen == GameScreen.Station)
			{
				if (Progress.I.ShouldLeaveStationOnShow(Progress))
				{
					if (!Progress.I.HasTargetsInOurFreeSpace(Progress))
					{
						Progress.Show();
					}
					else
					{
						UIComplexImageButton undockButton = TradingWindow.Instance.UndockButton;
						ArrowController.ShowArrow(undockButton.gameObject, TutorialArrowDirections.Left);
						Useful.WaitClickOnButton(undockButton, (bool isClicked) => {
							ArrowController.HideArrow();
							if (isClicked)
							{
								new Async()
								.Wait(() => {
									return !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && CinematicsController.Instance == null;
								})
								.Do(() => {
									Progress.Show();
								})
								.Run();
							}
						});
					}
				}
				else
				{
					TradingWindow.RemoveFromScene();
					Progress.Show();

					//if we shown some other Free Space UI (like OutpostTradeWindow), we need to update UI mode as well
					if (!UITransitionManager.IsAnimationInProgress)
					{
						TradingWindow.Instance.RequestedMode = TradingWindow.Instance.RequestedMode;
						TradingWindow.Instance.SetTrackedTasksListsVisibility(TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STATION);
					}
				}
			}
			else
			{
				new Async().WaitFrames(1).Do(() => {
					Progress.Show();
				}).Run();
			}

			// ArrowGuide is notified on every path taken after the show-button check.
			ArrowGuide.S.OnTrackedTaskShowButtonClick();
		}
	}

	/// <summary>
	/// Closes the trading window if it is on top, then opens the contracts list with this row's
	/// EventID selected.
	/// </summary>
	private void showTaskInContractsWindow()
	{
		if (WindowManager.IsOnTop<TradingWindow>())
		{
			TradingWindow.RemoveFromScene();
		}
		ContractsController.RequestedContractID = EventID;
		ContractsController.RequestedMode = ContractsController.Modes.CONTRACTS;
		UITransitionManager.Instance.StartTransition<ContractsController>(true);
	}
	
	/// <summary>
	/// Drag and drop are forwarded to cachedButton only for a named object on a row that has a
	/// Progress.
	/// </summary>
	public override void onDrag(string objectName, Vector2 delta)
	{
		if (objectName != null && Progress != null)
		{
			cachedButton.OnDragCallback(cachedButton.gameObject, delta);
		}
	}
	
	public override void onDrop(string objectName, GameObject draggedObject)
	{
		if (objectName != null && Progress != null)
		{
			cachedButton.OnDropCallback(cachedButton.gameObject);
		}
	}

	/// <summary>
	/// Example: outside tutorial mode with the interface unlocked, every enabled button passes. In
	/// tutorial mode, only buttons in the tutorial list pass. A null or disabled button never
	/// passes.
	/// </summary>
	protected bool canPressChildButton(UIComplexImageButton button)
	{
		if (button == null || button.Disabled)
		{
			return false;
		}

		return !TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked ||
					TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button);
	}

}
