/*
 * Quest event that runs in two stages: an optional opening dialogue, then an entry in the quest
 * list. Clicking the entry opens the quest window, or the awards window once all tasks are done.
 * The stage is saved, so ContinueAfterLoad resumes it. UI work waits on EventsManager's
 * WindowsLock together with a readiness condition. The list callbacks release the lock as their
 * first step. Pending Async operations are kept so they can be disposed on reload and when the
 * reward is claimed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

public class QuestGameEvent : GameEvent
{
	private enum Stages
	{
		Dialog,
		QuestTasks
	}
	
	public QuestGameEvent() : base() {}

	public QuestGameEvent(int id) : base(id) {}
	
	/// <summary>
	/// Saved as the enum name rather than a number.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter)), JsonProperty]
	private Stages stage;

	[JsonProperty]
	public bool HasNewIcon { get; private set; }
	
	
	/// <summary>
	/// One shade object is shared by all quests, created lazily and kept hidden except while a
	/// quest window is opening.
	/// </summary>
	private static UnityEngine.GameObject shadingObject;

	/// <summary>
	/// Disposed in ContinueAfterLoad and when the awards window closes.
	/// </summary>
	private List<Async> asyncOperations = new List<Async>();

	private static void initShade()
	{
		if (shadingObject == null)
		{
			UnityEngine.Object go = Resources.Load("Prefabs/UI/Common/NewShade", typeof(UnityEngine.GameObject));
			shadingObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(go);
			shadingObject.camera.enabled = false;
			shadingObject.transform.GetChild(0).renderer.enabled = false;
		}
	}

	public override void Launch()
	{
		base.Launch();
		
		bool shouldLaunchOnOwnerStation = false;
		
		// Only when the first owner is an NPC and the player is at a station: the trading window's
		// station is compared with the NPC's first location by type and template. A match skips
		// the dialogue and does not set the new icon.
		if (this.I.Owners != null && this.I.Owners[0].Type == ObjectTypes.NPC)
		{
			if (PlayerContext.S.CurrentScreen == GameScreen.Station)
			{
				ObjectTypeAndId owner = this.I.Owners[0];
				NPCStaticInfo npc = Data.EditorParsedData.S.NPCs[owner.TemplateID];
				
				ObjectTypeAndId firstData = npc.Locations[0];
				
				shouldLaunchOnOwnerStation = TradingWindow.Instance.Station.Type == firstData.Type && TradingWindow.Instance.Station.TemplateID == firstData.TemplateID;
			}
		}
		
		if (shouldLaunchOnOwnerStation)
		{
			this.stage = Stages.QuestTasks;
		}
		else
		{
			this.stage = I.AutoLaunchEventNotOnOwnerStation ? Stages.QuestTasks : Stages.Dialog;
			
			this.HasNewIcon = true;
		}
		
		this.DoCurrentStage(false);
	}

	public override void ContinueAfterLoad()
	{
		base.ContinueAfterLoad();
		
		// Operations pending from before the load are disposed before the stage is run again.
		foreach (Async asyncOperation in this.asyncOperations)
		{
			if (!asyncOperation.IsDisposed)
			{
				asyncOperation.Dispose();
			}
		}
		
		this.asyncOperations.Clear();
		
		this.DoCurrentStage(true);
	}
	
	private void DoCurrentStage(bool isAfterLoad)
	{
		switch (this.stage)
		{
		case Stages.Dialog:
			// A quest without dialogue moves straight to the task stage.
			if (this.I.Dialogue == null)
			{
				this.stage = Stages.QuestTasks;
				this.DoCurrentStage(false);
			}
			else
			{
				this.PlayDialog(this.I.Dialogue, this.OnFirstDialogClosed);
			}

			break;

		case Stages.QuestTasks:
			// Releases the lock at once, then throws if the quest has no NPC, because the list
			// entry needs the NPC's icon.
			asyncOperations.Add(new Async()
			                    .WaitOne(EventsManager.S.WindowsLock, EventsManager.S.CanQuestsListBeUpdated)
			                    .Do(delegate() {
				EventsManager.S.WindowsLock.Release();
				
				if (this.I.QuestNPC == null)
				{
					throw new Exception("NPC is null for quest: " + this.I.Name);
				}
				
				int ord = 0;
				
				// Position in the quest list: the top (0) for chronicle or main quests, the end (-1)
				// for quests with no chronicle, otherwise the top.
				if (this.I.IsChronicleQuest || this.I.IsMainQuest)
					ord = 0;
				else if (this.I.ChronicleID == null)
					ord = -1;
				
				Log.Print("Adding quest " + this.I.Name + " at " + ord);
				
				// Completed takes priority over new, and new over normal, each with a main-quest
				// variant.
				UIVirtualQuestsList.QuestItemStates state = UIVirtualQuestsList.QuestItemStates.NEW_QUEST;
				if (this.I.IsMainQuest)
					state = this.IsAllTasksCompleted ? UIVirtualQuestsList.QuestItemStates.COMPLETED_MAIN_QUEST : 
							this.HasNewIcon ? UIVirtualQuestsList.QuestItemStates.NEW_MAIN_QUEST : UIVirtualQuestsList.QuestItemStates.NORMAL_MAIN_QUEST;
				else
					state = this.IsAllTasksCompleted ? UIVirtualQuestsList.QuestItemStates.COMPLETED_QUEST : 
							this.HasNewIcon ? UIVirtualQuestsList.QuestItemStates.NEW_QUEST : UIVirtualQuestsList.QuestItemStates.NORMAL_QUEST;

				UIQuestsListItemData data = new UIQuestsListItemData()
				{
					ID = this,
					OnClick = this.OnQuestListButtonClick,
					IconSpriteName = this.I.QuestNPC.Icon,
					State = state
				};
				UIQuests.QuestsList.Insert(data, ord, !isAfterLoad);
			}).Run());

			break;
		default:
			break;
		}
	}

	/// <summary>
	/// From the galaxy view it returns to free space and runs itself again when the animation ends.
	/// </summary>
	private void OnQuestListButtonClick(UIComplexImageButton b)
	{
        int delayFrames = 1;
		if (WindowManager.IsOnTop<GalaxyWindow>())
		{
			UITransitionManager.Instance.AnimationEndAction = delegate()
			{
				this.OnQuestListButtonClick(b);
			};
			
			FreeSpaceLevel.S.ReturnFromGalaxy();

			UIGlobalMenu.Instance.UpdateMenu(null);
			UIGlobalMenu.Instance.GalaxyButton.skipAnimation();

			return;
		}
		
		// Closing the trading window here drops the one-frame wait before the quest window opens.
		if (WindowManager.IsOnTop<TradingWindow>())
		{
			TradingWindow.RemoveFromScene();
            delayFrames = 0;
		}
		
		// A finished quest opens the awards window and claims the reward when that window closes.
		if (this.IsAllTasksCompleted)
		{
			if (!EventsManager.S.CanAwardsWindowBeShown())
				return;
			
			QuestWindow.Closed += this.OnAwardsWindowClosed;
			QuestWindow.CurrentQuest = this;
			UITransitionManager.Instance.StartTransition<QuestWindow>(true, null, null);
			
			return;
		}
		else
		{
			if (!EventsManager.S.CanQuestWindowBeShown())
				return;

			// The shade stays visible until the wait ends. Readiness is checked again afterwards
			// because it can change meanwhile, and the shade is hidden on both outcomes.
			initShade();
			
            shadingObject.camera.enabled = true;
            shadingObject.transform.GetChild(0).renderer.enabled = true;
			
			TradingWindow.DisableTransition = true;

			asyncOperations.Add(new Async()
                .WaitFrames(delayFrames)
			    .WaitOne(EventsManager.S.WindowsLock, EventsManager.S.CanQuestsListBeUpdated)
			    .Do(delegate() 
			{
				EventsManager.S.WindowsLock.Release();

				TradingWindow.DisableTransition = false;
				
				if (!EventsManager.S.CanQuestWindowBeShown())
				{
	                shadingObject.camera.enabled = false;
	                shadingObject.transform.GetChild(0).renderer.enabled = false;
					return;
				}
				
				QuestWindow.CurrentQuest = this;
				UITransitionManager.Instance.StartTransition<QuestWindow>(true, null, null);
				
				// The new icon clears only after the transition ends, followed by freeing unused
				// assets.
				UITransitionManager.Instance.AnimationEndAction = delegate()
				{
	                this.HasNewIcon = false;
	                Resources.UnloadUnusedAssets();
					GC.Collect();
				};

                shadingObject.camera.enabled = false;
                shadingObject.transform.GetChild(0).renderer.enabled = false;
			}).RunImmediate());
		}
	}
	
	/// <summary>
	/// The second Claim argument is true when no windows are open. The handler unsubscribes so
	/// later closes do not claim again.
	/// </summary>
	private void OnAwardsWindowClosed()
	{
		this.I.Reward.Source = "quest";
		this.I.Reward.Claim(this, !WindowManager.HasWindows);
		
		QuestWindow.Closed -= this.OnAwardsWindowClosed;

		foreach (Async asyncOperation in this.asyncOperations)
		{
			if (!asyncOperation.IsDisposed)
			{
				asyncOperation.Dispose();
			}
		}
		
		this.RemoveFromQuestList();
		
		EventsManager.S.CompleteEvent(this);
	}

	private void RemoveFromQuestList()
	{
		asyncOperations.Add(new Async()
		                    .WaitOne(EventsManager.S.WindowsLock, EventsManager.S.CanQuestsListBeUpdated)
		                    .Do(delegate() {
			EventsManager.S.WindowsLock.Release();
			UIQuests.QuestsList.Remove(UIQuests.QuestsList.GetItem(this), true);
		}).Run());
	}

	/// <summary>
	/// The same claim, removal and completion as the awards path, but it neither unsubscribes a
	/// handler nor disposes pending operations.
	/// </summary>
	public void RemoveFromListAndCompleteEvent()
	{
		this.I.Reward.Source = "quest";
		this.I.Reward.Claim(this, !WindowManager.HasWindows);
		
		this.RemoveFromQuestList();
		
		EventsManager.S.CompleteEvent(this);
	}

	public override void OnAllTasksCompleted()
	{
		base.OnAllTasksCompleted();
		this.Finish();
	}
	
	/// <summary>
	/// Minimap mode is ended before waiting for the lock and dialogue readiness. The callback
	/// receives the chosen answer index.
	/// </summary>
	private void PlayDialog(Events.Dialogue dialogue, Action<int> callback)
	{
		if (FreeSpaceLevel.S.IsInMinimapMode)
		{
			FreeSpaceLevel.S.EndDisableMinimap();
		}

		asyncOperations.Add(new Async()
			.WaitOne(EventsManager.S.WindowsLock, () => EventsManager.S.CanDialogBeShown(false))
			.Do(delegate()
			{
				EventsManager.S.PlayFreespaceDialogInWindow(dialogue, callback, this.Source);
			})
			.Run());
	}
	
	/// <summary>
	/// When the dialogue has an answer task, the chosen answer's follow-up dialogue plays first if
	/// it has phrases, and then the answer is processed. Without an answer task, the quest moves on
	/// to its task stage.
	/// </summary>
	private void OnFirstDialogClosed(int answer)
	{
		Events.TaskStaticInfos.AnswerQuestionNew I = this.I.Dialogue.AnswerTask;
		
		if (I != null)
		{
			Events.Dialogue answerDialog = I.Answers[answer].Dialogue;
			
			if (answerDialog != null && answerDialog.Phrases.Count > 0)
			{
				PlayDialog(answerDialog, (int _) => {
					this.ProcessAnswer(I, answer);
				});
			}
			else
			{
				this.ProcessAnswer(I, answer);
			}
		}
		else
		{
			this.stage = Stages.QuestTasks;
			
			this.DoCurrentStage(false);
		}
	}
	
	/// <summary>
	/// Runs the answer's actions and completes this event. Then it either clears this template's
	/// repeat cooldown, when EventID is null or 0, or launches the event with that ID.
	/// </summary>
	private void ProcessAnswer(Events.TaskStaticInfos.AnswerQuestionNew task, int answer)
	{
		Events.TaskStaticInfos.AnswerQuestionNew.Answer a = task.Answers[answer];
		
		foreach (Actions.Action action in a.Actions)
		{
			action.Execute(this);
		}
		
		EventsManager.S.CompleteEvent(this);
		
		if (a.EventID == null || a.EventID == 0)
		{
			EventsManager.S.RepeatedEventClearCooldown(this.TemplateID);
		}
		else
		{
			EventsManager.S.LaunchEvent(a.EventID.Value);
		}
	}
}
