/*
 * A menu button can blink for a limited time. While Blink is on and the global menu is visible and
 * not hidden, each Update that finds no animation running and the button not pressed flips a glow
 * state. Glow is state index 4: it swaps sprite layer 0 to its cached name and uses
 * BlinkingAnimation for the transition. Blink switches itself off after BlinkingAnimationTTL
 * seconds of real time. Hiding the button, pressing it or changing Blink cancels the glow.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIMenuButton : UICheckedImageButton {
    public UISprite IndicatorIcon;
    public AnimationClip BlinkingAnimation;
    public float BlinkingAnimationTTL;
    /// <summary>
    /// An absolute deadline in realtimeSinceStartup seconds; for example, a TTL of 5 set at time
    /// 100 gives 105.
    /// </summary>
    private float blinkingAnimationFinishTime;
    private bool bBlink;
    private bool bGlow;
    private int oldStateIndex;
    public UIMenuButton() {}
    public bool Blink {
        get { return this.bBlink; }
        set {
            // Assigning the current value does nothing, so turning Blink on again while it is
            // already on does not extend the deadline.
            if (this.bBlink != value) {
                this.bBlink = value;
                this.bGlow = false;
                this.skipAnimation();
                // Contents are set to full alpha and OldStates to zero after skipping the
                // animation, so no half-faded frame remains.
                this.ForEachSprite(this.Contents, this.resetNewStates);
                this.ForEachSprite(this.OldStates, this.resetOldStates);
                if (value) {
                    this.blinkingAnimationFinishTime = Time.realtimeSinceStartup + this.BlinkingAnimationTTL;
                }
            }
        }
    }
    public override bool Visible {
        get { return base.Visible; }
        set {
            if (value != this.Visible) {
                if (!value) {
                    this.Blink = false;
                }
                base.Visible = value;
            }
        }
    }
    public override void Awake() {
        base.Awake();
        if (this.IndicatorIcon != null) {
            // Label 1 is cleared and the indicator hidden only when IndicatorIcon is assigned.
            this.SetText(1, string.Empty);
            this.IndicatorIcon.Visible = false;
        }
    }
    protected override void updateSpriteNames(UISprite sprite, int index) {
        base.updateSpriteNames(sprite, index);
        // Each layer's name is cached once, when its index equals the list length, keeping list
        // positions aligned with layers.
        if (index == this.AdditionalCustomSpriteNames.Count) {
            this.AdditionalCustomSpriteNames.Add(sprite.spriteName);
        }
    }
    protected override void updateSprites(UISprite sprite, int index) {
        // Here the glow swaps layer 0; the filter button swaps layer 1.
        if (this.bGlow && !this.bPressed && (index == 0)) {
            float alpha = sprite.alpha;
            sprite.spriteName = this.AdditionalCustomSpriteNames[index];
            sprite.MakePixelPerfect();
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
        if (this.Blink && (this.BlinkingAnimation != null)) {
            // The blinking clip is used both for entering state 4 and for leaving it.
            if ((state == 4) || (this.oldStateIndex == 4)) {
                return this.BlinkingAnimation;
            }
        }
        return base.getStateAnimation(state);
    }
    private void resetNewStates(UISprite sprite, int index) {
        sprite.alpha = 1f;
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
        if ((((this.Blink && (UIGlobalMenu.Instance != null)) && UIGlobalMenu.Instance.Visible) && ((this.bAnimate && this.Visible) && (!this.IsAnimating && !this.bPressed))) && !UIGlobalMenu.Instance.Hidden) {
            // The deadline is checked before toggling. Once it has passed, Blink is turned off,
            // which resets the sprites. Because it compares against realtimeSinceStartup, the
            // timeout is not scaled by Time.timeScale.
            if (Time.realtimeSinceStartup >= this.blinkingAnimationFinishTime) {
                this.blinkingAnimationFinishTime = 0f;
                this.Blink = false;
                return;
            }
            // The old index must be taken before prepareStateChange and the bGlow flip.
            this.oldStateIndex = this.GetCurStateIndex();
            this.prepareStateChange();
            this.bGlow = !this.bGlow;
            this.changeState();
        }
    }
}
