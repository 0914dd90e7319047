/*
 * A checkable filter button, once marked Special, toggles a glow state in Update whenever no
 * animation is running and the button is not pressed. This happens only while the fitting-mode
 * window is on top and no UI transition is in progress. Glow appears as state index 4: sprite
 * layer 1 is swapped to its name cached in AdditionalCustomSpriteNames, and GlowAnimation plays
 * for transitions into or out of that state. Pressing, hiding or re-setting Special clears the
 * glow.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIFilterButton : UICheckedImageButton {
    public AnimationClip GlowAnimation;
    /// <summary>
    /// While set, GetCurStateIndex reports state 4 and updateSprites uses the cached sprite for
    /// layer 1.
    /// </summary>
    private bool bGlow;
    /// <summary>
    /// Holds the state index before the last glow toggle, so getStateAnimation can pick the glow
    /// clip when leaving glow.
    /// </summary>
    private int oldStateIndex;
    public UIFilterButton() {}
    public bool Special {
        get { return (this.Phase == 1); }
        set {
            // Any assignment clears glow, sets Phase (1 for special, 0 for normal) and skips the
            // running animation. It also zeroes the alpha of the old-state sprites so that no
            // fading copy remains.
            this.bGlow = false;
            this.Phase = (!value ? 0 : 1);
            this.skipAnimation();
            this.ForEachSprite(this.OldStates, this.resetOldStates);
        }
    }
    public override bool Visible {
        get { return base.Visible; }
        set {
            // Acts only on a real change; hiding turns Special off first.
            if (value != this.Visible) {
                if (!value) {
                    this.Special = false;
                }
                base.Visible = value;
            }
        }
    }
    protected override void updateSpriteNames(UISprite sprite, int index) {
        base.updateSpriteNames(sprite, index);
        // Each layer's sprite name is recorded once, when its index equals the list length, so
        // list positions match layer indices.
        if (index == this.AdditionalCustomSpriteNames.Count) {
            this.AdditionalCustomSpriteNames.Add(sprite.spriteName);
        }
    }
    protected override void updateSprites(UISprite sprite, int index) {
        if (this.bGlow && !this.bPressed && (index == 1)) {
            float alpha = sprite.alpha;
            sprite.spriteName = this.AdditionalCustomSpriteNames[index];
            sprite.MakePixelPerfect();
            // Keeps the sprite's alpha during a phase change, so the swap does not disturb the
            // fade.
            if (this.bPhaseChange) {
                UITools.SetWidgetAlpha(sprite, alpha);
            }
        } else {
            base.updateSprites(sprite, index);
        }
    }
    protected override int GetCurStateIndex() {
        return (!this.bGlow ? base.GetCurStateIndex() : 4);
    }
    protected override AnimationClip getStateAnimation(int state) {
        if (this.Special && (this.GlowAnimation != null)) {
            // The glow clip is used both when entering state 4 and when leaving it.
            if ((state == 4) || (this.oldStateIndex == 4)) {
                return this.GlowAnimation;
            }
        }
        return base.getStateAnimation(state);
    }
    private void resetOldStates(UISprite oldSprite, int index) {
        oldSprite.alpha = 0f;
    }
    public override void OnPressCallback(bool bPressed) {
        base.OnPressCallback(bPressed);
        if (bPressed && this.bGlow) {
            this.bGlow = false;
        }
    }
    public override void Update() {
        base.Update();
        if ((WindowManager.IsOnTop<FittingModeControler>() && !UITransitionManager.IsAnimationInProgress) && ((this.bAnimate && this.Visible) && (!this.IsAnimating && !this.bPressed))) {
            if (this.Special) {
                // The old index must be recorded before prepareStateChange and the bGlow flip, so
                // the transition knows where it came from.
                this.oldStateIndex = this.GetCurStateIndex();
                this.prepareStateChange();
                this.bGlow = !this.bGlow;
                this.changeState();
            }
        }
    }
    private enum FilterState {
        NORMAL,
        SPECIAL
    }
}
