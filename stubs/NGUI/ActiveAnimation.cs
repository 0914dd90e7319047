// Stands in for the NGUI library: ActiveAnimation, which plays an animation clip in real time
// (whatever the time scale), forward or backward, and reports when the clip has ended.
using AnimationOrTween;
using UnityEngine;

public class ActiveAnimation : IgnoreTimeScale
{
	public delegate void OnAnimationEnd(object anima);

	public OnAnimationEnd onAnimationEndCallback;

	Animation mAnim;
	AnimationState mState;
	DisableCondition mDisableCondition = DisableCondition.DoNotDisable;
	int mDirection = 0;
	int mLastDirection = 0;
	float mSpeed = 1f;

	public Animation Anima { get { return mAnim; } }

	public bool isPlaying { get { return mDirection != 0; } }

	void Play(string clipName, Direction playDirection)
	{
		mState = null;
		if (!string.IsNullOrEmpty(clipName)) mState = mAnim[clipName];
		else if (mAnim.clip != null) mState = mAnim[mAnim.clip.name];
		if (mState == null) return;

		int dir = (int)playDirection;
		if (dir == 0) dir = (mLastDirection > 0) ? -1 : 1;
		// A clip that already sits at the end it is played towards starts over from the other end.
		float start = mState.time;
		if (mDirection == 0)
		{
			if (dir > 0 && start >= mState.length) start = 0f;
			else if (dir < 0 && start <= 0f) start = mState.length;
		}
		if (mState.speed != 0f) mSpeed = Mathf.Abs(mState.speed);
		mAnim.Play(mState.name);
		// The clip is moved here by real time, so the engine must not move it as well.
		mState.speed = 0f;
		mState.time = start;
		mDirection = dir;
		mLastDirection = dir;
		enabled = true;
		mAnim.Sample();
	}

	void Update()
	{
		float delta = UpdateRealTimeDelta();
		if (mDirection == 0 || mState == null || mAnim == null) { enabled = false; return; }
		if (delta == 0f) return;
		float time = mState.time + delta * mSpeed * mDirection;
		bool done = false;
		if (mDirection > 0 && time >= mState.length) { time = mState.length; done = true; }
		else if (mDirection < 0 && time <= 0f) { time = 0f; done = true; }
		mState.time = time;
		mAnim.Sample();
		if (done) Finish();
	}

	// Jumps a playing clip to the end it is heading for and ends it now.
	public void SkipToFinalFrame()
	{
		if (mDirection == 0 || mState == null || mAnim == null) return;
		mState.time = (mDirection > 0) ? mState.length : 0f;
		mAnim.Sample();
		Finish();
	}

	void Finish()
	{
		int dir = mDirection;
		mDirection = 0;
		enabled = false;
		if (onAnimationEndCallback != null) onAnimationEndCallback(this);
		if (mDisableCondition != DisableCondition.DoNotDisable && (int)mDisableCondition == dir)
			NGUITools.SetActive(mAnim.gameObject, false);
	}

	static public ActiveAnimation Play(Animation anim, string clipName, Direction playDirection,
		EnableCondition enableBeforePlay, DisableCondition disableCondition, OnAnimationEnd callback)
	{
		if (anim == null) return null;
		if (!anim.gameObject.active)
		{
			if (enableBeforePlay != EnableCondition.EnableThenPlay) return null;
			NGUITools.SetActive(anim.gameObject, true);
		}
		ActiveAnimation aa = anim.GetComponent<ActiveAnimation>();
		if (aa == null) aa = anim.gameObject.AddComponent<ActiveAnimation>();
		aa.mAnim = anim;
		aa.mDisableCondition = disableCondition;
		aa.onAnimationEndCallback = callback;
		aa.Play(clipName, playDirection);
		return (aa.mState != null) ? aa : null;
	}

	static public ActiveAnimation Play(Animation anim, string clipName, Direction playDirection,
		EnableCondition enableBeforePlay, DisableCondition disableCondition)
	{
		return Play(anim, clipName, playDirection, enableBeforePlay, disableCondition, null);
	}

	static public ActiveAnimation Play(Animation anim, string clipName, Direction playDirection)
	{
		return Play(anim, clipName, playDirection, EnableCondition.DoNothing, DisableCondition.DoNotDisable, null);
	}
}
