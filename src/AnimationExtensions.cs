/*
 * Plays a clip on a legacy Animation. When useTimeScale is false, it runs as a coroutine that
 * advances the clip by real elapsed time and samples it each frame, so playback ignores game time
 * scaling. onComplete runs only on that path, after a non-looping clip ends.
 */
using System;
using System.Collections;
using UnityEngine;

public static class AnimationExtensions {
	public static IEnumerator Play(this Animation animation, string clipName, bool useTimeScale, Action onComplete) {
		if (!useTimeScale) {
			AnimationState _currState = animation[clipName];
			bool isPlaying = true;
			float _progressTime = 0f;
			float _timeAtLastFrame = 0f;
			float _timeAtCurrentFrame = 0f;
			float deltaTime = 0f;
			animation.Play(clipName);
			_timeAtLastFrame = SpaceTime.realtimeSinceStartup;
			while (isPlaying) {
				_timeAtCurrentFrame = SpaceTime.realtimeSinceStartup;
				deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
				_timeAtLastFrame = _timeAtCurrentFrame;
				_progressTime += deltaTime;
				// Example: with a clip length of 2 and 1 second elapsed, normalizedTime is 0.5.
				_currState.normalizedTime = _progressTime / _currState.length;
				animation.Sample();
				if (_progressTime >= _currState.length) {
					if (_currState.wrapMode != WrapMode.Loop) {
						isPlaying = false;
					} else {
						_progressTime = 0f;
					}
				}
				yield return new WaitForEndOfFrame();
			}
			yield return null;
			if (onComplete != null) {
				onComplete();
			}
		} else {
			animation.Play(clipName);
		}
	}
}
