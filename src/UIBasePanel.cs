/*
 * Fades a panel's whole transform hierarchy by a single Alpha value and plays optional show and
 * hide clips on its Animation component. Setting Visible either plays the matching clip or sets
 * Alpha at once. Update pushes Alpha down through SetGlobalAlpha only when it differs from the
 * last value applied. Fully transparent widgets get their BoxCollider shrunk to zero, and excepted
 * transforms keep their own alpha along with their subtrees. When a clip ends, processAnimationEnd
 * finishes a hide by forcing alpha to 0, then raises AnimationEndAction and onAnimationEnd.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public abstract class UIBasePanel : MonoBehaviour
{
    public delegate void AnimationEndCallback(UIBasePanel panel);
    public UISprite Background;

    public AnimationClip ActivationAnimation;
    public AnimationClip VanishingAnimation;

    protected bool bAnimate = false;
    protected ActiveAnimation curAnimation = null;
    /// <summary>
    /// True while the running clip is the hide clip, so the end of the animation knows to drop
    /// Alpha to 0.
    /// </summary>
    private bool bVanishingAnimation = false;
    protected bool bVisible = true;
    private float alpha = 1.0f;
    /// <summary>
    /// Last alpha pushed to the hierarchy; -1 means not applied yet, and any Alpha in 0..1 differs
    /// from it, so resetting it forces the next Update to reapply.
    /// </summary>
    private float prevAlpha = -1.0f;
    /// <summary>
    /// Collider sizes saved when a widget is first faded to 0; the entry is kept, so the size saved
    /// at the first fade-out is what later fade-ins restore.
    /// </summary>
    private Dictionary<Transform, Vector3> widgetCollisionsData = new Dictionary<Transform, Vector3>(0);
    private HashSet<Transform> exceptionsList = new HashSet<Transform>();

    public AnimationEndCallback onAnimationEnd { get; set; }
    public bool IsAnimating { get { return curAnimation != null; } }
    public Action AnimationEndAction { get; set; }
    public bool DisableAlphaChange { get; set; }
    public float Alpha
    {
        get { return alpha; }
        set { alpha = value; }
    }

    public virtual bool Visible
    {
        get { return bVisible; }
        set
        {
            if (bVisible != value)
            {
                // Showing raises alpha to full at once; hiding with a clip keeps the current alpha
                // until the clip ends.
                if (value)
                    Alpha = 1.0f;

                AnimationClip clip = value ? ActivationAnimation : VanishingAnimation;
                bool bPlayed = bAnimate && clip != null;
                if (bPlayed)
                {
                    bVanishingAnimation = !value;
                    PlayAnimation(clip);
                }
                else if (!value)
                    Alpha = 0.0f;

                bVisible = value;
                // Forces a repaint even when Alpha ends equal to the value applied before.
                prevAlpha = -1;
            }
        }
    }

    public void SkipAnimation()
    {
        if (curAnimation != null)
        {
            curAnimation.SkipToFinalFrame();
            processAnimationEnd();
        }
    }

    protected virtual void Awake()
    {
        // bAnimate is still false here and bVisible starts true, so the setter runs and hides the
        // panel instantly at Alpha 0; clips are enabled only for later changes.
        Visible = false;
        bAnimate = true;
    }

    public virtual void Update()
    {
        if (!DisableAlphaChange && prevAlpha != Alpha)
        {
            SetGlobalAlpha(transform, Alpha);
            prevAlpha = Alpha;
        }
    }

    public void ForceAlphaUpdate()
    {
        prevAlpha = -1;
    }

    public void SetException(Transform t)
    {
        exceptionsList.Add(t);
    }

    public void RemoveException(Transform t)
    {
        exceptionsList.Remove(t);
    }

    public bool HasException(Transform t)
    {
        return exceptionsList.Contains(t);
    }
    
    public void SetGlobalAlpha(Transform t, float alpha)
    {
        // Out-of-range values are clamped, e.g. 1.3 becomes 1 and -0.2 becomes 0.
        if (alpha < 0)
            alpha = 0;
        else if (alpha > 1.0f)
            alpha = 1.0f;

        // An excepted transform returns before its children, so its whole subtree keeps its alpha
        // and colliders.
        if (exceptionsList.Contains(t))
            return;

        BoxCollider collider = t.GetComponent<BoxCollider>();
        if (collider != null)
        {            
            // At 0 the collider is zeroed so hidden widgets take no hits; a nonzero alpha restores
            // the saved size only while the collider is still zeroed.
            if (alpha == 0.0f)
            {
                if (!widgetCollisionsData.ContainsKey(t))
                    widgetCollisionsData.Add(t, collider.size);
                collider.size = Vector3.zero;
            } else if (collider.size == Vector3.zero && widgetCollisionsData.ContainsKey(t))
                collider.size = widgetCollisionsData[t];
        }

        UILabel label = t.GetComponent<UILabel>();
        if (label != null)
        {
            label.SetColorAlpha(alpha);            
        } else
        {
            UIComplexImageButton imageButton = t.GetComponent<UIComplexImageButton>();

            if (imageButton != null)
            {
                // An image button is faded through its children, skipping its OldStates object;
                // its own widget is not faded directly, and the return skips the shared child loop
                // below.
                for (int i = 0; i < t.childCount; ++i)
                {
                    Transform child = t.GetChild(i);
                    if (child.gameObject == imageButton.OldStates)
                        continue;

                    SetGlobalAlpha(child, alpha);
                }
                return;
            }

            UICellularProgressBar pb = t.GetComponent<UICellularProgressBar>();
            if (pb != null)
            {
                // A cellular progress bar takes the alpha itself, and its children are not
                // visited.
                pb.Alpha = alpha;
                return;
            }
            else
            {
                UIWidget widget = t.GetComponent<UIWidget>();
                if (widget != null)
                {
                    UITools.SetWidgetAlpha(widget, alpha);
                }
            }
        }

        // Labels and plain widgets fall through to here, so their children get the same clamped
        // value.
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            SetGlobalAlpha(child, alpha);
        }
    }

    protected void InstantVisibilitySwitch()
    {
        // With bAnimate off, the Visible setter skips clips and sets alpha directly.
        bAnimate = false;
        prevAlpha = -1;
        Visible = !Visible;
        bAnimate = true;
    }

    protected void SetSpritePhase(UISprite sprite, int Phase)
    {
        if (sprite != null)
        {
            sprite.Phase = Phase;
        }
    }

    protected void SetButtonPhase(UIComplexImageButton button, int Phase)
    {
        if (button != null)
        {
            button.Phase = Phase;
        }
    }

    protected void SetProgressBarPhase(UICellularProgressBar bar, int Phase)
    {
        if (bar != null)
        {
            SetLabelPhase(bar.MinLabel, Phase);
            SetLabelPhase(bar.MaxLabel, Phase);
        }
    }

    protected void SetProgressBarPhase(UICustomProgressBar bar, int Phase)
    {
        if (bar != null)
        {
            SetLabelPhase(bar.MinLabel, Phase);
            SetLabelPhase(bar.MaxLabel, Phase);
        }
    }

    protected void SetLabelPhase(UILabel label, int Phase)
    {
        if (label != null)
        {
            label.Phase = Phase;
        }
    }

    protected bool PlayAnimation(AnimationClip clip)
    {
        // Finishing the previous clip first runs its end processing, so curAnimation tracks one
        // clip at a time.
        SkipAnimation();

        if (clip == null)
            return false;

        Animation anim = GetComponent<Animation>();
        if (anim == null)
            return false;

        curAnimation = ActiveAnimation.Play(anim, clip.name, AnimationOrTween.Direction.Forward);
        if (curAnimation == null || curAnimation.Anima == null)
            return false;

        curAnimation.onAnimationEndCallback = _onAnimationEnd;
        // Sampling applies the clip's first frame immediately.
        curAnimation.Anima.Sample();

        return true;
    }

    protected virtual void processAnimationEnd()
    {
        // A hide clip ends by forcing Alpha to 0 and applying it right away through Update.
        if (curAnimation != null && curAnimation.Anima != null && bVanishingAnimation)
        {
            Alpha = 0.0f;
            Update();
        }
        curAnimation = null;
        if (AnimationEndAction != null)
        {
            AnimationEndAction();
        }
    }

    void _onAnimationEnd(object anima)
    {
        // ActiveAnimation calls this when a clip ends; SkipAnimation calls processAnimationEnd
        // directly and does not pass through here.
        processAnimationEnd();
        if (onAnimationEnd != null)
        {
            onAnimationEnd(this);
        }
    }
}
