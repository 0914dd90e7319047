/*
 * Runs a tutorial step as a game event. Launch and ContinueAfterLoad both go through Do, which
 * executes the launch actions and queues a waiting Async that shows the step's dialogue in one of
 * three ways. Every Async is kept in asyncOperations so that a reload or Finish can dispose it.
 * Finish, reached when all tasks complete, disposes them, runs the finish actions, closes any open
 * tutorial UI, claims the reward and completes the event.
 */
using System.Collections.Generic;
using Actions;

public class TutorialGameEvent : GameEvent
{
    private List<Async> asyncOperations = new List<Async>();

    public bool IsLocationFirstVisitEvent { get; set; }

    public TutorialGameEvent()
    {
    }

    public TutorialGameEvent(int id)
        : base(id)
    {
    }

    public override void Launch()
    {
        Do();
    }

    public override void ContinueAfterLoad()
    {
        // Waits left over from before the load are disposed before Do queues a new one, so only
        // one pending start exists; the launch actions run again.
        base.ContinueAfterLoad();

        foreach (var op in asyncOperations)
        {
            if (!op.IsDisposed)
            {
                op.Dispose();
            }
        }
        asyncOperations.Clear();
        Do();
    }

    private void Do()
    {
        Log.Info(Log.Subsystems.Tutorial, ToString() + " launch actions, waiting for start");
        foreach (Action a in I.LaunchActions)
        {
            a.Execute(this);
        }

        asyncOperations.Add(
            new Async().Wait(
                () => {
                    // First-visit events wait for free-space mode to be ready, with no tutorial
                    // finishing and no load in progress; other events wait for the events manager
                    // to allow a tutorial. One extra frame passes before anything is shown.
                    return IsLocationFirstVisitEvent
                               ? (FreeSpaceModeController.IsInitialized && !TutorialController.IsFinishing && !PlayerContext.S.IsLoading)
                               : EventsManager.S.CanStartTutorial();
                }
            ).WaitFrames(1).Do(
                () => {
                    // Cinematics are used only when the controller exists and the dialogue has
                    // phrases. The end callbacks of this branch and the dialog-window branch mark
                    // the interface action done and leave tutorial mode.
                    if (CinematicsController.Instance != null && I.Dialogue != null && I.Dialogue.Phrases.Count > 0)
                    {
                        Log.Info(Log.Subsystems.Tutorial, ToString() + " cinematics started");
                        CinematicsController.Instance.StartDialog(
                            I.Dialogue, 
                            () => {
                                EventsManager.S.TutorialInterfaceActionDone();
                                UIComplexImageButton.ClearTutorialButtons();
                                TutorialController.TutorialMode = false;
                            });
                    }
                    else if (I.TutorialShowDialogInsteadOfFullLengthChar)
                    {
                        Log.Info(Log.Subsystems.Tutorial, ToString() + " common dialog started");
                        TutorialController.TutorialMode = true;
                        // The panel setup is attached to the transition's end, so it is in place
                        // before StartTransition begins that transition.
                        UITransitionManager.Instance.AnimationEndAction = () => {
                            UIDialogPanel dpanel = DialogWindow.Instance.DialogPanel;
                            System.Action<int> onClosed = null;
                            // The handler removes itself on the first close, so later use of the
                            // panel does not repeat the completion steps; it is declared as null
                            // first so the lambda can refer to itself.
                            onClosed = (i) => {
                                dpanel.Closed -= onClosed;
                                EventsManager.S.TutorialInterfaceActionDone();
                                UIComplexImageButton.ClearTutorialButtons();
                                TutorialController.TutorialMode = false;
                            };
                            dpanel.Closed += onClosed;
                            dpanel.Dialogue = I.Dialogue;
                            dpanel.Activate(false);
                            PlayerContext.S.FreeSpacePlayer.ClearTarget();
                            UIComplexImageButton.RegisterTutorialButton(dpanel.DefaultButton);
                            UIComplexImageButton.RegisterTutorialButton(dpanel.AdditionalButton);
                        };
                        UITransitionManager.Instance.StartTransition<DialogWindow>(true);
                    }
                    else
                    {
                        Log.Info(Log.Subsystems.Tutorial, ToString() + " tutorial dialogue started");
                        TutorialController.Dialogue = I.Dialogue;
                        TutorialController.Activate(I.TutorialEnableNextButton);
                    }
                }
            ).Run());
    }

    public override void OnAllTasksCompleted()
    {
        base.OnAllTasksCompleted();
        Finish();
    }

    public override void Finish()
    {
        foreach (var op in asyncOperations)
        {
            op.Dispose();
        }
        asyncOperations.Clear();

        Log.Info(Log.Subsystems.Tutorial, ToString() + " finishing, finish actions");
        foreach (Action a in I.FinishActions)
        {
            a.Execute(this);
        }

        if (!I.TutorialShowDialogInsteadOfFullLengthChar && TutorialController.Instance != null)
        {
            TutorialController.Instance.Finish(!I.TutorialDontHideCharacter, I.TutorialSkipAnimationWhenHidingCharacter);
        }
        if (CinematicsController.Instance != null)
        {
            CinematicsController.Instance.SkipDialog(true);
            UIComplexImageButton.ClearTutorialButtons();
            TutorialController.TutorialMode = false;
        }

        if (I.Reward != null)
        {
            I.Reward.Claim(this);
        }
        // Completion comes last, after the UI is closed and the reward is claimed.
        EventsManager.S.CompleteEvent(this);
    }
}
