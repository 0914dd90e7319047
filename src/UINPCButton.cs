/*
 * An NPC portrait button keeps its NPCButtonStates value in Icon's phase. Setting State also picks
 * the button's own phase (WITH_ICON or WITHOUT_ICON) and shows ActionButton for every state except
 * NONE. Without an action, Overlay is shrunk to MinNPCButtonOverlayHeight. Awake must run first,
 * because it records the overlay's default height.
 */
using System;

[UnityEngine.ExecuteInEditMode]
public class UINPCButton : UIComplexImageButton {
    public UITexture Image;
    public UISprite Icon;
    public UISprite Overlay;
    public UIComplexImageButton ActionButton;
    public float MinNPCButtonOverlayHeight;
    private float defaultNPCButtonOverlayHeight;
    private int maxTypeIndex;
    public UINPCButton() {}
    public NPCButtonStates State {
        get { return (NPCButtonStates) this.Icon.Phase; }
        set {
            this.Icon.Phase = (int) value;
            // NEW_QUEST and COMPLETED_QUEST give phase 0 (WITH_ICON); SPEAK and NONE give 1
            // (WITHOUT_ICON).
            int num = ((value != NPCButtonStates.NONE) && (value != NPCButtonStates.SPEAK)) ? 0 : 1;
            this.Phase = num;
            this.ActionButton.Visible = value != NPCButtonStates.NONE;
            // Only the Y scale changes, between the minimum and the height saved in Awake.
            UITools.SetScaleY(this.Overlay.cachedTransform, !this.ActionButton.Visible ? this.MinNPCButtonOverlayHeight : this.defaultNPCButtonOverlayHeight);
            if (!this.ActionButton.Visible) {
                this.ActionButton.SetText(string.Empty);
            }
        }
    }
    public override void Awake() {
        base.Awake();
        // Saves the overlay's Y scale as set in the scene, so State can restore it.
        this.defaultNPCButtonOverlayHeight = this.Overlay.cachedTransform.localScale.y;
        // Counts NPCButtonPhases (2) to bound GetPhaseDescription.
        this.maxTypeIndex = Enum.GetValues(typeof(NPCButtonPhases)).Length;
        this.ActionButton.SetText(string.Empty);
    }
    public override string GetPhaseDescription(int phase) {
        if (phase >= this.maxTypeIndex) {
            return base.GetPhaseDescription(phase);
        }
        NPCButtonPhases phases = (NPCButtonPhases) phase;
        return phases.ToString();
    }
    public enum NPCActionButtonStates {
        ORANGE,
        GREEN,
        BLUE
    }

    private enum NPCButtonPhases {
        WITH_ICON,
        WITHOUT_ICON
    }

    public enum NPCButtonStates {
        NEW_QUEST,
        COMPLETED_QUEST,
        SPEAK,
        NONE
    }
}
