// Stands in for the NGUI library: UIButtonPlayAnimation, which plays an animation on its target when
// the button gets the chosen event.
using AnimationOrTween;
using UnityEngine;

/// <summary>
/// Each input message matching the trigger calls Play, which reverses playDirection when the
/// event's flag is false, starts the clip through ActiveAnimation, and sets mStopped when the clip
/// ends or cannot start.
/// </summary>
public class UIButtonPlayAnimation : MonoBehaviour
{
	public Animation target;
	public string clipName;
	public Trigger trigger = Trigger.OnClick;
	public Direction playDirection = Direction.Forward;
	public EnableCondition ifDisabledOnPlay = EnableCondition.DoNothing;
	public DisableCondition disableWhenFinished = DisableCondition.DoNotDisable;

	bool mStopped = false;

	// Project extension: whether the animation that the last event started has ended.
	public bool HasAnimationStopped { get { return mStopped; } }

	void OnHover(bool isOver)
	{
		if (trigger == Trigger.OnHover || (trigger == Trigger.OnHoverTrue && isOver) || (trigger == Trigger.OnHoverFalse && !isOver))
			Play(isOver);
	}

	void OnPress(bool isPressed)
	{
		if (trigger == Trigger.OnPress || (trigger == Trigger.OnPressTrue && isPressed) || (trigger == Trigger.OnPressFalse && !isPressed))
			Play(isPressed);
	}

	void OnClick()
	{
		if (trigger == Trigger.OnClick) Play(true);
	}

	void OnDoubleClick()
	{
		if (trigger == Trigger.OnDoubleClick) Play(true);
	}

	void OnActivate(bool isActive)
	{
		if (trigger == Trigger.OnActivate || (trigger == Trigger.OnActivateTrue && isActive) || (trigger == Trigger.OnActivateFalse && !isActive))
			Play(isActive);
	}

	void OnSelect(bool isSelected)
	{
		if (trigger == Trigger.OnSelect || (trigger == Trigger.OnSelectTrue && isSelected) || (trigger == Trigger.OnSelectFalse && !isSelected))
			Play(isSelected);
	}

	public void Play(bool forward)
	{
		if (target == null) return;
		if (!enabled) return;
		int dir = (int)playDirection * (forward ? 1 : -1);
		mStopped = false;
		ActiveAnimation anim = ActiveAnimation.Play(target, clipName, (Direction)dir, ifDisabledOnPlay, disableWhenFinished, OnFinished);
		if (anim == null) mStopped = true;
	}

	void OnFinished(object anima)
	{
		mStopped = true;
	}
}
