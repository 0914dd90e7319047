/*
 * Freezes and resumes child animations and particle systems to follow the player's pause state.
 * Update acts only when that state changes, saving each animation speed before setting it to zero
 * and restoring it on resume.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Custom/Effect Pause %e")]
public class EffectPause : MonoBehaviour {
	Animation[] animations;
	ParticleSystem[] particleSystems;
	
	bool bPaused = false;

	Dictionary<AnimationState, float> animationSpeeds = new Dictionary<AnimationState, float>();
	
	void Start() {
		animations = transform.GetComponentsInChildren<Animation>();
		particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
		
		updateState();
	}
	
	void Update() {
		// Without a player context nothing changes; equal states mean no transition to apply.
		if (PlayerContext.S == null || PlayerContext.S.IsPaused == bPaused) {
			return;
		}
		updateState();
		
		for(var i = 0; i < animations.Length; ++i) {
			var anim = animations[i];
			foreach (AnimationState state in anim) {
				if (bPaused) {
					animationSpeeds[state] = state.speed;
					state.speed = 0;
				} else {
					if (animationSpeeds.ContainsKey(state)) {
						state.speed = animationSpeeds[state];
					} else {
						// Reached when a state was not running when the pause began, for example
						// one created during the pause.
						Log.Print("Can't resume paused animation!");
					}
				}
			}
		}
		
		for(var i = 0; i < particleSystems.Length; ++i) {
			var psys = particleSystems[i];
			if (bPaused) {
				psys.Pause(true);
			} else {
				psys.Play(true);
			}
		}
	}
	
	private void updateState() {
		// With no player context the effects are treated as not paused.
		bPaused = (PlayerContext.S != null) ? PlayerContext.S.IsPaused : false;
	}
}
