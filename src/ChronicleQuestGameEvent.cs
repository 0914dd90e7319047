/*
 * Runs a chronicle quest event through two stages. On launch it plays the event's dialogue, if it
 * has one, once free-space mode is initialized, and then moves to the task stage. The task stage
 * starts tracking the first task-progress entry and refreshes the tasks window if that window is
 * on top. After a save is loaded, it disposes the async operations left from dialogue playback and
 * replays the current stage, but the task stage does not track again. When all tasks complete,
 * Finish claims the reward, completes the event and advances its chronicle.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class ChronicleQuestGameEvent : GameEvent
{
    public enum Stages
    {
        Dialog,
        Tasks,
        Unavailable
    }

    [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
    public Stages Stage { get; set; }

    /// <summary>
    /// Handed to PlayDialogForEvent; ContinueAfterLoad disposes anything still live in it and
    /// clears it before replaying the stage.
    /// </summary>
    private List<Async> asyncOperations = new List<Async>();
    
    public ChronicleQuestGameEvent()
    {
    }

	public ChronicleQuestGameEvent(int id)
        : base(id)
	{
	}

    public override void Launch()
    {
        base.Launch();
        Stage = Stages.Dialog;
        DoCurrentStage( false );
    }

    public override void ContinueAfterLoad()
    {
        base.ContinueAfterLoad();
        foreach ( Async asyncOperation in asyncOperations )
        {
            if (!asyncOperation.IsDisposed)
               asyncOperation.Dispose();
        }
        asyncOperations.Clear();
        DoCurrentStage( true );
    }

    private void DoCurrentStage(bool isAfterLoad)
    {
        switch (Stage)
        {
            case Stages.Dialog:
                // An event with no dialogue skips straight to the Tasks stage by recursing with
                // isAfterLoad false.
                if (I.Dialogue == null)
                {
                    Stage = Stages.Tasks;
                    DoCurrentStage(false);
                }
                else
                {
                    new Async()
                        .Wait(() => FreeSpaceModeController.IsInitialized)
                        .Do(() =>
                        {
                            Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent starting dialogue " + ToString());
                            EventsManager.S.PlayDialogForEvent(TemplateID, I.Dialogue, i =>
                            {
                                // The callback only moves on while the event is still active, so a
                                // dialogue that ends after the event was removed does not start
                                // its tasks.
                                if (EventsManager.S.ActiveEvents.Contains(this))
                                {
                                    Stage = Stages.Tasks;
                                    DoCurrentStage(false);
                                }
                            }, true, Source, asyncOperations);
                        })
                        .RunImmediate();
                }
                break;
            case Stages.Tasks:
                // After a load, TrackEvent is not called again for the first task.
                if (!isAfterLoad)
                {
                    EventsManager.S.TrackEvent(TaskProgress[0]);
                    if (WindowManager.IsOnTop<TasksWindow>())
                    {
                        TasksWindow.Instance.UpdateQuestInfo();
                    }
                }
                break;
        }
    }

    public override void OnAllTasksCompleted()
    {
        base.OnAllTasksCompleted();
        Finish();
    }
    
    public override void Finish()
    {
        base.Finish();
        I.Reward.Source = "quest";
        // The second argument is true only when no windows are open.
        I.Reward.Claim(this, !WindowManager.HasWindows);
        EventsManager.S.CompleteEvent(this);
        EventsManager.S.ProgressChronicle(I);
    }
}
