using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Events
{
	[JsonObject(MemberSerialization.OptOut)]
	public class TaskProgress
	{
		/// <summary>
		/// Snapshot of ProgressString taken when the task completes, so the shown progress stops
		/// changing. Uncomplete clears it.
		/// </summary>
		[JsonProperty]
		private string frozenProgressString;

		public TaskProgress() {}

		public TaskProgress(TaskStaticInfo info)
		{
			I = info;
			Id = info.Id;
			Hash = info.Hash;
		}

		[JsonIgnore]
		public GameEvent Event { get; set; }
		[JsonIgnore]
		public TaskStaticInfo I { get; private set; }

		[JsonProperty]
		public bool IsCompleted { get; private set; }

		[JsonProperty]
		public string Id { get; private set; }

		[JsonProperty]
		public string Hash { get; private set; }

		public virtual void LoadStaticInfo(TaskStaticInfo info)
		{
			I = info;
		}

		/// <summary>
		/// Tasks of an expired contract ignore completion. When bForbidStateUpdate is true,
		/// tracking stops instead of moving on to the next task.
		/// </summary>
		public void Complete(bool bForbidStateUpdate = false)
		{
			if (Event is ContractGameEvent && ((ContractGameEvent) this.Event).IsExpired)
				return;

			if (!IsCompleted)
			{
				this.frozenProgressString = this.ProgressString;

				IsCompleted = true;

				// Called after IsCompleted is set, so the event's check already sees this task as
				// done.
				Event.CheckAllTasksCompleted();

				if (EventsManager.S.CurrentShownTask == this)
				{
					EventsManager.S.CurrentShownTask = null;
				}

				// Tracking is looked up by the event template and by this task's position in the
				// event's task list.
				EventsManager.TrackedEventData data = EventsManager.S.GetTrackedEventData(Event.TemplateID, Event.TaskProgress.IndexOf(this));
				if (data != null)
				{
					// Complex events stop tracking outright. Otherwise tracking stops on the last
					// task, when forced, or for a contract whose every task has its own entry. In
					// all other cases it moves to the next task: with 3 tasks, index 0 becomes 1,
					// and an UPDATE request carries the old index.
					if (Event.I.Type == GameEventType.ComplexEvent)
					{
						EventsManager.S.StopEventTracking(data, true, true);
					}
					else if (data.TaskIndex == Event.TaskProgress.Count - 1 || bForbidStateUpdate || Event.I.Type == GameEventType.Contract && areSeparateTasksBeingTracked())
					{
						EventsManager.S.StopEventTracking(data);
					}
					else
					{
						int previousTaskIndex = data.TaskIndex;
						
						data.TaskIndex++;
						
						if (FreeSpaceModeController.Instance != null)
						{
							TrackedTasksListRequest request = new TrackedTasksListRequest();
							request.Action = TrackedTasksListRequest.Actions.UPDATE;
							request.EventData = data;
							request.PreviousTaskIndex = previousTaskIndex;
							FreeSpaceModeController.Instance.RegisterTasksListRequest(request);
						}
					}
				}
				else
				{
					// An untracked event only flags the free-space task list for a refresh.
					if (FreeSpaceModeController.Instance != null)
					{
						FreeSpaceModeController.Instance.RefreshTrackedTasksList = true;
					}
				}

				// Saves to disk only while some tasks of the event remain incomplete.
				if (!this.Event.IsAllTasksCompleted)
				{
					PlayerContext.S.SaveToDisk();
				}

				// A gather-items task can take away the gathered items once it is complete.
				IHasTrait<Events.TaskStaticInfos.GatherItemsTrait> itemsTrait = this.I as IHasTrait<Events.TaskStaticInfos.GatherItemsTrait>;
				if (itemsTrait != null)
				{
					if (itemsTrait.Trait.ShouldDeleteOnTaskCompletion)
					{
						ItemUtility.RemoveItems(itemsTrait.Trait.ItemTemplateID, itemsTrait.Trait.Amount);
					}
				}

				// Complex events report this task's index to the stats service.
				if (Event.I.Type == GameEventType.ComplexEvent)
				{
					int index = Event.TaskProgress.IndexOf(this);
					SocialStats.S.ReportDataComplexEvent(((ComplexEventGameEvent)Event).ComplexEvent.TemplateID, PlayerContext.S.Level, index);
				}
			}
		}

		public void Uncomplete()
		{
			// if we are resetting the last task of a contract, the event is already completed and the current task index points to the end
			// of the list, so we don't want to change it back.
			if (IsCompleted && !Event.IsAllTasksCompleted)
			{
				frozenProgressString = null;

				Log.Info(Log.Subsystems.Events, "Event task uncompleted: " + Event + " " + I.GetType().ToString());
				IsCompleted = false;
				
				// Unlike Complete, this lookup uses only the event ID, and the tracked index is
				// moved back to point at this task.
				EventsManager.TrackedEventData data = EventsManager.S.GetTrackedEventData(Event.I.ID);
				if (data != null)
				{
					int previousTaskIndex = data.TaskIndex;
					data.TaskIndex = Event.TaskProgress.IndexOf(this);
					
					if (FreeSpaceModeController.Instance != null)
					{
						TrackedTasksListRequest request = new TrackedTasksListRequest();
						request.Action = TrackedTasksListRequest.Actions.UPDATE;
						request.EventData = data;
						request.PreviousTaskIndex = previousTaskIndex;
						FreeSpaceModeController.Instance.RegisterTasksListRequest(request);
					}
				}
			}
		}
		
		/// <summary>
		/// Re-checks a condition task in both directions. Complete does nothing if the task is
		/// already complete, and Uncomplete does nothing if it is already incomplete.
		/// </summary>
		public void CheckConditionTaskCompleted()
		{
			if (I.IsConditionTaskCompleted(this))
			{
				Complete();
			}
			else
			{
				Uncomplete();
			}
		}

		/// <summary>
		/// Returns true only when every task index has its own tracking entry. An event with no
		/// tasks yields true.
		/// </summary>
		private bool areSeparateTasksBeingTracked()
		{
			for (int i = 0; i < this.Event.TaskProgress.Count; ++i)
			{
				EventsManager.TrackedEventData data = EventsManager.S.GetTrackedEventData(this.Event.TemplateID, i);
				if (data == null)
				{
					return false;
				}
			}

			return true;
		}

		public virtual string ProgressString
		{
			get
			{
				return this.frozenProgressString != null ? this.frozenProgressString : I.TaskProgress;
			}
		}
		
		public void Show()
		{
			I.Show(this);
		}
		
		public void AddArrows(BetterList<FreeSpaceArrowed> list)
		{
			I.AddArrows(this, list);
		}
		
		/// <summary>
		/// Sets only the flag and skips all of Complete's side effects.
		/// </summary>
		public void ForceCompletionForDebugPurposes()
		{
			IsCompleted = true;
		}
	}
}
