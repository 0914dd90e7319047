/*
 * Data for one row of a virtual list, bound to a reusable button in cachedButton. Input callbacks
 * are forwarded to that button. Press, click and double click are ignored while the tutorial runs
 * or the interface is locked. Clips queued on the row play one at a time in arrival order, each
 * starting when the button is idle.
 */
using UnityEngine;

using System.Collections.Generic;

public abstract class UIVirtualListItemData
{
    private class QueuedAnimation
    {
        public AnimationClip clip;
        public AnimationType type;

        public QueuedAnimation(AnimationClip clip, AnimationType type)
        {
            this.clip = clip;
            this.type = type;
        }
    }

    /// <summary>
    /// Static, so every list shares it; subclasses set and clear it.
    /// </summary>
    public static UIVirtualListItemData PushedListItem = null;
    public AnimationFinishDelegate AnimationEndCallback { get; set; }
    public bool IsAnimating { get { return cachedButton != null && cachedButton.IsAnimating; } }
    /// <summary>
    /// True when the last clip was played straight to its last frame.
    /// </summary>
    public bool SkippedAnimation { get; private set; }

    public object ID;
    public UIVirtualList Owner;
    public UIComplexImageButton cachedButton;

    private UIAnimationData animationSettings;
    private Queue<QueuedAnimation> queuedAnimations;

    public abstract void onSetData(UIComplexImageButton button);
    public abstract void onRefresh(bool bFull);

    public virtual void onPress(string objectName, bool bPressed)
    {
        // Tutorial mode, or a locked tutorial interface, blocks the press.
        if (TutorialController.TutorialMode || PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
            return;
        }
        if (objectName != null && cachedButton != null)
            cachedButton.OnPressCallback(bPressed);
    }

    public virtual GameObject onClick(string objectName)
    {
        if (TutorialController.TutorialMode || PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
            return null;
        }
        if (objectName != null && cachedButton != null)
        {
            cachedButton.OnClickCallback();
            // The button's object is returned as the one that handled the click; null means
            // nothing did.
            return cachedButton.gameObject;
        }

        return null;
    }

    public virtual void onDoubleClick(string objectName)
    {
        if (TutorialController.TutorialMode || PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
            return;
        }
        if (objectName != null && cachedButton != null)
            cachedButton.OnDoubleClickCallback();
    }

    /// <summary>
    /// Drag and drop are forwarded even in tutorial mode.
    /// </summary>
    public virtual void onDrag(string objectName, Vector2 delta)
    {
        if (objectName != null && cachedButton != null)
            cachedButton.OnDragCallback(cachedButton.gameObject, delta);
    }

    public virtual void onDrop(string objectName, GameObject draggedObject)
    {
        if (objectName != null && cachedButton != null)
            cachedButton.OnDropCallback(cachedButton.gameObject);
    }

    /// <summary>
    /// This row as its concrete data type; a wrong type throws InvalidCastException.
    /// </summary>
    public T As<T>() where T : UIVirtualListItemData
    {
        return (T)this;
    }

    public void QueueAnimation(AnimationClip clip, AnimationType type)
    {
        if (queuedAnimations == null)
            queuedAnimations = new Queue<QueuedAnimation>(1);

        QueuedAnimation anim = new QueuedAnimation(clip, type);
        queuedAnimations.Enqueue(anim);

        // Starts the clip at once when the button is idle; otherwise it waits in the queue.
        UpdateAnimations();
    }

    /// <summary>
    /// Returns true while an animation is running or one was just started, and false when the
    /// button is idle and nothing could be started.
    /// </summary>
    public bool UpdateAnimations()
    {
        if (IsAnimating)
            return true;

        if (cachedButton != null && queuedAnimations != null && queuedAnimations.Count > 0)
        {
            QueuedAnimation anim = queuedAnimations.Dequeue();
            // One clip per call; later clips start on later calls once this one ends.
            PlayAnimation(anim.clip, anim.type, false);
            return true;
        }

        return false;
    }

    public void SkipAnimations()
    {
        if (IsAnimating)
            cachedButton.skipAnimation();

        if (queuedAnimations != null)
        {
            // Each queued clip is applied at its last frame, in order, so the button ends in the
            // state a full playback would leave.
            while (queuedAnimations.Count > 0)
            {
                QueuedAnimation anim = queuedAnimations.Dequeue();
                PlayAnimation(anim.clip, anim.type, true);
            }
        }
    }

    public bool PlayAnimation(AnimationClip clip, AnimationType type, bool bSkipToLastFrame)
    {
        if (cachedButton == null)
        {
            Debug.Log("Can't play virtual list animation...");
            return false;
        }

        if (animationSettings == null)
            animationSettings = new UIAnimationData();

        // One settings object is reused for every clip of this row.
        animationSettings.Set(clip, type, AnimationEndCallback);
        animationSettings.bSkipToLastFrame = bSkipToLastFrame;
        SkippedAnimation = bSkipToLastFrame;

        return cachedButton.PlayAnimation(animationSettings);
    }
}
