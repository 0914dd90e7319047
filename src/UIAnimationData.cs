/*
 * Plain container for one UI animation request: clip, type, an optional finish callback, playback
 * direction, and skip, input-blocking and last-frame flags.
 */
using UnityEngine;

public class UIAnimationData
{
	public ActiveAnimation animation;

	public AnimationClip clip;

	public AnimationType type = AnimationType.NONE;

	public AnimationFinishDelegate animationEndCallback;

	public AnimationOrTween.Direction direction = AnimationOrTween.Direction.Forward;

	public bool bSkippable;

	public bool bBlockInput;

	public bool bSkipToLastFrame;

	/// <summary>
	/// Leaves the callback and flags as they were; the three-argument overload also sets the
	/// callback.
	/// </summary>
	public void Set(AnimationClip clip, AnimationType type)
	{
		this.clip = clip;
		this.type = type;
	}

	public void Set(AnimationClip clip, AnimationType type, AnimationFinishDelegate animationEndCallback)
	{
		this.clip = clip;
		this.type = type;
		this.animationEndCallback = animationEndCallback;
	}
}
