/*
 * Shows letterbox bars and plays dialogues on them while the regular UI cameras are switched off.
 * Activate instantiates the prefab; Awake records which cameras were active and disables them,
 * Start slides the bars in, and Deactivate restores the recorded camera states and hides the bars.
 * When the bottom bar finishes hiding, onAnimationEnd raises Closed and destroys the object; an
 * instant Deactivate does both at once instead. StartDialog splits a dialogue into runs of
 * consecutive phrases on the same side and shows each run in the top or bottom panel, advancing on
 * button or screen clicks.
 */
using System;
using System.Linq;
using UnityEngine;

#pragma warning disable 169
public class CinematicsController : MonoBehaviour
{
    public UIVisiblePanel TopFramePanel;
    public UIVisiblePanel BottomFramePanel;
    public UIDialogPanel TopDialogPanel;
    public UIDialogPanel BottomDialogPanel;
    public UIComplexImageButton NextDialogPhaseButton;
    public UIComplexImageButton SkipDialogButton;
    public UIInteractiveCollision InteractiveCollision;

    /// <summary>
    /// Assigned by Activate after the object exists; Start runs later, so it still sees the value
    /// and skips the slide-in.
    /// </summary>
    private bool bInstantActivation;

    /// <summary>
    /// Recorded in Awake before the cameras are switched off, and restored in Deactivate.
    /// </summary>
    private bool bWasMainUICameraActive;
    private bool bWasOverlayUICameraActive;
    private bool bWasIndicatorCameraActive;


    public static CinematicsController Instance { get; set; }

    /// <summary>
    /// Raised once the bars are gone, either from an instant Deactivate or after the bottom bar's
    /// hide animation.
    /// </summary>
    public event Action Closed;


    public static void Activate(bool bInstantly = false)
    {
        GameObject prefab = Resources.Load(@"Prefabs/UI/Common/CinematicsUI", typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Log.Print("Failed to load cinematics UI prefab!!!");
            return;
        }

        // Beside the UI camera, under its root: Awake turns that camera off, and the bars must stay on.
        Instance = UITools.AddUIObject<CinematicsController>(WindowManager.MainUICamera.transform.parent.gameObject, prefab);

        Instance.bInstantActivation = bInstantly;
    }

    /// <summary>
    /// Cameras come back immediately; with bInstantly false the bars animate out and onAnimationEnd
    /// finishes the teardown.
    /// </summary>
    public static void Deactivate(bool bInstantly = false)
    {
        if (Instance != null)
        {
            Instance.TopFramePanel.Visible = false;
            Instance.BottomFramePanel.Visible = false;

            UITools.SetCameraState(WindowManager.MainUICamera, Instance.bWasMainUICameraActive);
            if (WindowManager.OverlayUICamera != null)
            {
                UITools.SetCameraState(WindowManager.OverlayUICamera, Instance.bWasOverlayUICameraActive);
            }
            if (FreeSpaceModeController.Instance.IndicatorCamera != null)
            {
                UITools.SetCameraState(FreeSpaceModeController.Instance.IndicatorCamera, Instance.bWasIndicatorCameraActive);
            }

            if (bInstantly)
            {
                Instance.RaiseClosed();
                // Closed is raised while the object still exists; DestroyImmediate then runs
                // OnDestroy at once, clearing Instance.
                DestroyImmediate(Instance.gameObject);
            }
        }
    }

    private void Awake()
    {
        // With flexible scaling the bar backgrounds are stretched to the active screen width.
        if (UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
        {
            UITools.SetScaleX(TopFramePanel.Background.cachedTransform, (float)UIRoot.Root.activeWidth);
            UITools.SetScaleX(BottomFramePanel.Background.cachedTransform, (float)UIRoot.Root.activeWidth);
        }

        // The bars start hidden with no animation, so setting them visible in Start plays the
        // slide-in from off screen.
        TopFramePanel.Visible = false;
        TopFramePanel.SkipAnimation();
        BottomFramePanel.Visible = false;
        BottomFramePanel.SkipAnimation();

        SkipDialogButton.SetText(Localization.Instance.Get("Global.SkipDialog"));

        // The skip button's collider widens by the label width plus 10 and its centre moves left
        // by half that, so the right edge stays put and the extra area covers the label; a 60-wide
        // label adds 70 to the width and moves the centre by -35.
        var providedWidth = 10f + UITools.getLabelWidth(SkipDialogButton.Labels[0].label);
        var bc = SkipDialogButton.BoxCollision;

        var size = bc.size;
        var center = bc.center;
        size.x += providedWidth;
        center.x -= providedWidth * 0.5f;
        bc.size = size;
        bc.center = center;


        // The text was set only to measure it; both buttons stay blank and hidden until
        // StartDialog.
        NextDialogPhaseButton.SetText(string.Empty);
        SkipDialogButton.SetText(string.Empty);
        NextDialogPhaseButton.Visible = false;
        NextDialogPhaseButton.onClick = onNextDialogPhaseButtonClick;
        SkipDialogButton.Visible = false;
        SkipDialogButton.onClick = onSkipDialogButtonClick;

        // The full-screen collision still works in tutorial mode, so a click anywhere advances the
        // dialogue.
        InteractiveCollision.IgnoreTutorialMode = true;
        InteractiveCollision.onClick = onInteractiveCollisionClick;

        // The bottom bar's animation end drives teardown when it has just been hidden.
        BottomFramePanel.onAnimationEnd = onAnimationEnd;

        bWasMainUICameraActive = UITools.IsGameObjectActive(WindowManager.MainUICamera.gameObject);
        UITools.SetCameraState(WindowManager.MainUICamera, false);
        bWasOverlayUICameraActive = WindowManager.OverlayUICamera != null ? UITools.IsGameObjectActive(WindowManager.OverlayUICamera.gameObject) : false;
        if (WindowManager.OverlayUICamera != null)
        {
            UITools.SetCameraState(WindowManager.OverlayUICamera, false);
        }
        if (FreeSpaceModeController.Instance.IndicatorCamera != null)
        {
            bWasIndicatorCameraActive = UITools.IsGameObjectActive(FreeSpaceModeController.Instance.IndicatorCamera.gameObject);
            UITools.SetCameraState(FreeSpaceModeController.Instance.IndicatorCamera, false);
        }

        // Anchors are placed once and then deactivated.
        UIAnchor[] anchors = GetComponentsInChildren<UIAnchor>();
        for (int i = 0; i < anchors.Length; i++)
        {
            anchors[i].UpdateAndDeactivate();
        }
    }

    private void Start()
    {
        TopFramePanel.Visible = true;
        BottomFramePanel.Visible = true;

        if (bInstantActivation)
        {
            TopFramePanel.SkipAnimation();
            BottomFramePanel.SkipAnimation();
        }

        TopDialogPanel.Update();
        BottomDialogPanel.Update();

        TopDialogPanel.Closed += (c) => { onDialogVanishingAnimationEnd(); };
        BottomDialogPanel.Closed += (c) => { onDialogVanishingAnimationEnd(); };
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void RaiseClosed()
    {
        if (Closed != null)
        {
            Closed();
        }
    }


    /// <summary>
    /// Non-null while a dialogue is running; it is cleared after the final phrase, and SkipDialog
    /// returns early without one.
    /// </summary>
    private Events.Dialogue currentDialog;
    /// <summary>
    /// Position in the whole dialogue's phrase list; it equals Phrases.Count once the last phrase
    /// has been passed.
    /// </summary>
    private int currentDialogIndex;
    /// <summary>
    /// The panel holding the current same-side run; updateDialog ignores clicks while it is null.
    /// </summary>
    private UIDialogPanel currentActiveDialogPanel;
    private Action onDialogEnd;

    public void StartDialog(Events.Dialogue dialog, Action onDialogEnd)
    {
        this.currentDialog = dialog;
        this.currentDialogIndex = 0;
        this.onDialogEnd = onDialogEnd;

        SetDialogPart();

        NextDialogPhaseButton.Visible = true;
        NextDialogPhaseButton.SetText(Localization.Instance.Get("FreeSpace.NextDialogPhase"));
        // A single-phrase dialogue has nothing to skip, so the skip button stays hidden.
        if (this.currentDialog.Phrases.Count > 1)
        {
            SkipDialogButton.Visible = true;
            SkipDialogButton.SetText(Localization.Instance.Get("Global.SkipDialog"));
        }

        UIComplexImageButton.RegisterTutorialButton(NextDialogPhaseButton);
        UIComplexImageButton.RegisterTutorialButton(SkipDialogButton);
    }

    /// <summary>
    /// Copies into one panel every consecutive phrase from currentDialogIndex that shares its side,
    /// with Left going to the top panel. For sides L,L,R,L: index 0 gives the top panel phrases 0
    /// and 1, index 2 gives the bottom panel phrase 2, and index 3 gives the top panel phrase 3.
    /// </summary>
    private void SetDialogPart()
    {
        Events.DialoguePhrase currentPhrase = currentDialog.Phrases[currentDialogIndex];

        currentActiveDialogPanel = (currentPhrase.Side == DialogueSide.Left) ? TopDialogPanel : BottomDialogPanel;

        currentActiveDialogPanel.Dialogue = new Events.Dialogue();
        for (int i = currentDialogIndex; i < currentDialog.Phrases.Count && currentDialog.Phrases[i].Side == currentPhrase.Side; i++)
        {
            currentActiveDialogPanel.Dialogue.Phrases.Add(currentDialog.Phrases[i]);
        }

        currentActiveDialogPanel.Activate();
    }

    /// <summary>
    /// Fires for both showing and hiding; only a hidden bottom bar means the controller is closing.
    /// </summary>
    private void onAnimationEnd(UIBasePanel panel)
    {
        if (!BottomFramePanel.Visible)
        {
            Instance.RaiseClosed();
            Destroy(Instance.gameObject);
        }
    }

    private void onDialogVanishingAnimationEnd()
    {

    }

    private void onNextDialogPhaseButtonClick(UIComplexImageButton button)
    {
        updateDialog();
    }

    private void onSkipDialogButtonClick(UIComplexImageButton button)
    {
        if (currentActiveDialogPanel != null
            && !BottomFramePanel.IsAnimating
            && !TopFramePanel.IsAnimating
            && !currentActiveDialogPanel.IsAnimating)
        {
            SkipDialog();
        }
    }

    /// <summary>
    /// Sets both counters to their last values so the single advance in updateDialog ends the
    /// current run. When dontCallback is true, clearing onDialogEnd afterwards still suppresses it,
    /// because the callback runs only from the panel's later animation-end action.
    /// </summary>
    public void SkipDialog(bool dontCallback = false)
    {
        if (currentDialog == null)
        {
            return;
        }

        currentDialogIndex = currentDialog.Phrases.Count - 1;
        currentActiveDialogPanel.DialoguePhase = currentActiveDialogPanel.Dialogue.Phrases.Count - 1;

        updateDialog();

        if (dontCallback)
        {
            this.onDialogEnd = null;
        }
    }

    private void onInteractiveCollisionClick()
    {
        updateDialog();
    }

    /// <summary>
    /// Ignored while either bar or the active panel is animating, so quick clicks cannot skip
    /// phrases; the global index and the panel's phase always advance together.
    /// </summary>
    private void updateDialog()
    {
        if (currentActiveDialogPanel != null
            && !BottomFramePanel.IsAnimating
            && !TopFramePanel.IsAnimating
            && !currentActiveDialogPanel.IsAnimating)
        {
            currentDialogIndex++;
            currentActiveDialogPanel.DialoguePhase++;

            // The panel's run is exhausted, so when its next animation ends either the whole
            // dialogue finishes or the next run is shown on its side.
            if (currentActiveDialogPanel.DialoguePhase == currentActiveDialogPanel.Dialogue.Phrases.Count)
            {
                currentActiveDialogPanel.AnimationEndAction = () =>
                    {
                        if (currentDialogIndex == currentDialog.Phrases.Count)
                        {
                            NextDialogPhaseButton.Visible = false;
                            SkipDialogButton.Visible = false;

                            NextDialogPhaseButton.SetText(string.Empty);
                            SkipDialogButton.SetText(string.Empty);

                            if (onDialogEnd != null)
                            {
                                onDialogEnd();
                            }

                            currentDialog = null;
                        }
                        else
                        {
                            SetDialogPart();
                        }
                    };
            }
            else
                if (currentDialogIndex == currentDialog.Phrases.Count - 1)
                {
                    // The last phrase is showing, so there is nothing left to skip.
                    SkipDialogButton.Visible = false;
                    SkipDialogButton.SetText(string.Empty);
                }
        }
    }
}
#pragma warning restore 169
