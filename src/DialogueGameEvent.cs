/*
 * Runs a dialogue as a game event. Launch sets the stage to Dialog, and DoCurrentStage then either
 * plays the dialogue once FreeSpaceModeController is initialized or finishes at once when there is
 * none. When the dialogue callback fires, the event finishes and reports chronicle progress and
 * completion to EventsManager. If the event carries an answer-question task, it then launches the
 * event tied to the chosen button. ContinueAfterLoad disposes the Async operations handed to
 * PlayDialogForEvent before replaying the saved stage.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// Событие-диалог
/// </summary>
public class DialogueGameEvent : GameEvent
{
    [JsonProperty]
    [JsonConverter(typeof(StringEnumConverter))]
    public Stages Stage { get; private set; }

    [JsonProperty]
    public bool IsScene { get; private set; }
    /// <summary>
    /// This list is not serialized. It is emptied on load so that earlier operations are disposed
    /// before the stage is replayed.
    /// </summary>
    private List<Async> asyncOperations = new List<Async>();

    public DialogueGameEvent()
    { }

    public DialogueGameEvent(int id, bool isScene)
        : base(id)
    {
        Stage = Stages.Dialog;
        IsScene = isScene;
    }

    public override void ContinueAfterLoad()
    {
        base.ContinueAfterLoad();

        // Only operations not yet disposed are disposed, and then the list is cleared, so the
        // replayed stage starts with an empty list.
        foreach (var async in asyncOperations)
        {
            if (!async.IsDisposed) async.Dispose();
        }
        asyncOperations.Clear();

        // Stage is restored from JSON, so a loaded event resumes the stage it was saved in.
        DoCurrentStage();
    }

    public override void Launch()
    {
        base.Launch();
        // Resetting to Dialog makes every launch start from the dialogue.
        Stage = Stages.Dialog;
        DoCurrentStage();
    }

    private void DoCurrentStage()
    {
        switch (Stage)
        {
            case Stages.Dialog:
                if (I.Dialogue != null)
                {
                    // Playback waits until FreeSpaceModeController.IsInitialized is true, and
                    // RunImmediate starts the chain.
                    new Async()
                        .Wait(() => FreeSpaceModeController.IsInitialized)
                        .Do(() =>
                            {
                                Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent dialogue " + ToString());
                                EventsManager.S.PlayDialogForEvent(TemplateID, I.Dialogue,
                                    (buttonIndex) =>
                                    {
                                        // Finish runs before the answer is handled, so completion
                                        // is reported even when the answer launches a follow-up
                                        // event.
                                        Finish();
                                        // Обрабатываем выполнения по диалогу
                                        // Типа, если ответили на вопрос, то пошли по соответствующей ветке
                                        var taskProgress = this.TaskProgress.SingleOrDefault(a => a.I is Events.TaskStaticInfos.AnswerQuestion);
                                        // SingleOrDefault throws if more than one AnswerQuestion
                                        // task is present. A null result means the dialogue has no
                                        // branching.
                                        if (taskProgress != null)
                                            ProcessAnswer((Events.TaskStaticInfos.AnswerQuestion)taskProgress.I, buttonIndex);
                                    }, true, Source, asyncOperations);
                            }).RunImmediate();
                }
                else
                {
                    // Without a dialogue, the event completes immediately.
                    Finish();
                }
                break;
        }
    }

    public override void Finish()
    {
        base.Finish();
        EventsManager.S.ProgressChronicle(I);
        EventsManager.S.CompleteEvent(this);
    }

    private void OnDialogClose(int buttonIndex)
    {
        var dialogWindow = DialogWindow.Instance.DialogPanel;
        dialogWindow.Closed -= OnDialogClose;
        EventsManager.S.WindowsLock.Release();
        Finish();
        // Обрабатываем выполнения по диалогу
        // Типа, если ответили на вопрос, то пошли по соответствующей ветке
        var taskProgress = this.TaskProgress.SingleOrDefault(a => a.I is Events.TaskStaticInfos.AnswerQuestion);
        if (taskProgress != null)
            ProcessAnswer((Events.TaskStaticInfos.AnswerQuestion)taskProgress.I, buttonIndex);
    }

    private void ProcessAnswer(Events.TaskStaticInfos.AnswerQuestion task, int answer)
    {
        int? triggerId;
        // Button 0 picks EventID1, and any other index, such as 1 or 2, picks EventID2.
        if (answer == 0)
            triggerId = task.EventID1;
        else
            triggerId = task.EventID2;

        // A null or 0 id means there is no follow-up event, so the repeated-event cooldown for
        // this template is cleared instead.
        if (triggerId == null || triggerId == 0)
        {
            EventsManager.S.RepeatedEventClearCooldown(TemplateID);
            return;
        }
        EventsManager.S.LaunchEvent(triggerId.Value, this.Source);
    }

    public enum Stages
    {
        Dialog,
        /// <summary>
        /// Tasks has no case in DoCurrentStage, so an event resumed in that stage does nothing.
        /// </summary>
        Tasks
    }
}
