/*
 * Spawns the visual and sound effects of one weapon shot for a VisualWeaponModel and reports how
 * long they last. shoot copies the shot context into fields and picks a graphics effect set from
 * the ability type. It then dispatches on the effect type to a projectile trace, a beam trail
 * attached to the gun, or a trail impulse. Each of these first spawns the muzzle fire effect and
 * sound, then creates its main effect either at once or after a delay run through Async. Because
 * helpers and delayed callbacks read the fields, a newer shoot call changes what a still-pending
 * callback uses. ClearEffects disposes pending delays and destroys the latest spawned objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Visuals;

public class WeaponEffectSystem
{
	public VisualWeaponModel owner;
	private Transform gunHook;
	private Transform target;
	private ShieldHit shieldHit;
	private AbilityTypes abilityType;
	private EffectWeaponType effectType;
	private bool inShield;
	private VisualShip targetVisualShip;
	private bool isSoundShoot;
	private GameObject fireEffectInfinity;
	private GameObject hitEffectInfinity;
	private GameObject trailEffectInfinity;
	/// <summary>
	/// Passed only to EffectTrail; stays -1 until the first shoot call.
	/// </summary>
	private int collidingLayer = -1;
	/// <summary>
	/// Chosen per shot from the ability type; when the type matches no case, it keeps the previous
	/// shot's set.
	/// </summary>
	private ShootEffectPreset.GraphicsEffectsSet effects;
	private GameObject objectSound;
	/// <summary>
	/// Delayed effect starts; ClearEffects disposes whichever of these are not yet disposed.
	/// </summary>
	private List<Async> asyncOperations = new List<Async>();

	public WeaponEffectSystem(VisualWeaponModel owner)
	{
		this.owner = owner;
	}

	
	/// <summary>
	/// Stores every argument in fields before dispatch, because the create helpers and delayed
	/// callbacks read the shot context from fields, not parameters. Returns the estimated effect
	/// time in seconds; an effectType outside the three cases returns 0 and spawns nothing.
	/// </summary>
	public float shoot(Transform gunHook, Transform target, float duration, bool inShield, ShieldHit shieldHit, int collidingLayer, Action hitAction, AbilityTypes type, EffectWeaponType effectType, VisualShip targetVisualShip, bool isSoundShoot)
	{
		this.gunHook = gunHook;
		this.target = target;
		this.shieldHit = shieldHit;
		this.inShield = inShield;
		this.collidingLayer = collidingLayer;
		this.abilityType = type;
		this.effectType = effectType;
		this.targetVisualShip = targetVisualShip;
		this.isSoundShoot = isSoundShoot;
		duration = 0f;
		// Effects[0], [1] and [2] serve the volley, salvo and aimed families; combo abilities take
		// their set from the weapon's current combo effect instead.
		switch (abilityType)
		{
		case AbilityTypes.VolleyRed:
		case AbilityTypes.VolleyGreen:
		case AbilityTypes.VolleyBlue:
		case AbilityTypes.VolleyTutorial:
		case AbilityTypes.Mining:
		case AbilityTypes.AutoTurret:
			effects = owner.VisualWeapon.GraphicsEffect.Effects[0];
			break;
		case AbilityTypes.SalvoRed:
		case AbilityTypes.SalvoGreen:
		case AbilityTypes.SalvoBlue:
		case AbilityTypes.SalvoTutorial:
			effects = owner.VisualWeapon.GraphicsEffect.Effects[1];
			break;
		case AbilityTypes.AimedShootRed:
		case AbilityTypes.AimedShootGreen:
		case AbilityTypes.AimedShootBlue:
		case AbilityTypes.AimedShootTutorial:
			effects = owner.VisualWeapon.GraphicsEffect.Effects[2];
			break;
		case AbilityTypes.Rupture:
		case AbilityTypes.DoubleVolley:
		case AbilityTypes.Barrage:
			effects = owner.VisualWeapon.CurrentComboEffect.Effects;
			break;
		}
		switch (effectType)
		{
		case EffectWeaponType.Trace:
			duration = createTraceEffect(hitAction);
			break;
		case EffectWeaponType.Trail:
			duration = createTrailEffect(hitAction);
			break;
		case EffectWeaponType.TrailImpulse:
			duration = createTrailImpulseEffect(hitAction);
			break;
		}
		return duration;
	}

	/// <summary>
	/// Only the most recent fire, trail, hit and sound objects are referenced, so earlier ones are
	/// not destroyed here. A target carrying a HitPoint component is destroyed too.
	/// </summary>
	public void ClearEffects()
	{
		foreach (Async operation in asyncOperations)
		{
			if (!operation.IsDisposed)
			{
				operation.Dispose();
			}
		}
		asyncOperations.Clear();
		if (fireEffectInfinity != null)
		{
			UnityEngine.Object.Destroy(fireEffectInfinity);
		}
		if (trailEffectInfinity != null)
		{
			UnityEngine.Object.Destroy(trailEffectInfinity);
		}
		if (hitEffectInfinity != null)
		{
			UnityEngine.Object.Destroy(hitEffectInfinity);
		}
		if (objectSound != null)
		{
			UnityEngine.Object.Destroy(objectSound);
		}
		if (target != null && target.gameObject != null && target.gameObject.GetComponent<HitPoint>() != null)
		{
			UnityEngine.Object.Destroy(target.gameObject);
		}
	}

	/// <summary>
	/// Returns null for ability types outside the listed cases, and createShootEffect then plays no
	/// sound.
	/// </summary>
	private AudioClip getAudioClip(bool isHitClip)
	{
		AudioClip clip = null;
		switch (abilityType)
		{
		case AbilityTypes.VolleyRed:
		case AbilityTypes.VolleyGreen:
		case AbilityTypes.VolleyBlue:
		case AbilityTypes.VolleyTutorial:
		case AbilityTypes.Mining:
		case AbilityTypes.AutoTurret:
			if (isHitClip)
			{
				clip = owner.VisualWeapon.SoundEffect.hitVolleySound;
			}
			else
			{
				clip = owner.VisualWeapon.SoundEffect.volleySound;
			}
			break;
		case AbilityTypes.SalvoRed:
		case AbilityTypes.SalvoGreen:
		case AbilityTypes.SalvoBlue:
		case AbilityTypes.SalvoTutorial:
			if (isHitClip)
			{
				clip = owner.VisualWeapon.SoundEffect.hitSalvoSound;
			}
			else
			{
				clip = owner.VisualWeapon.SoundEffect.salvoSound;
			}
			break;
		case AbilityTypes.AimedShootRed:
		case AbilityTypes.AimedShootGreen:
		case AbilityTypes.AimedShootBlue:
		case AbilityTypes.AimedShootTutorial:
			if (isHitClip)
			{
				clip = owner.VisualWeapon.SoundEffect.hitAimedSound;
			}
			else
			{
				clip = owner.VisualWeapon.SoundEffect.aimedShootSound;
			}
			break;
		case AbilityTypes.Rupture:
		case AbilityTypes.DoubleVolley:
		case AbilityTypes.Barrage:
			if (isHitClip)
			{
				clip = owner.VisualWeapon.CurrentComboEffect.HitSoundClip;
			}
			else
			{
				clip = owner.VisualWeapon.CurrentComboEffect.AttackSoundClip;
			}
			break;
		}
		return clip;
	}

	/// <summary>
	/// Returns a fixed 5 seconds, whatever the fire effect's time or the trace delay.
	/// </summary>
	private float createTraceEffect(Action hitAction)
	{
		float duration = 0f;
		if (effects.Fire != null)
		{
			duration = createShootEffect();
		}
		if (effects.Trace != null)
		{
			// With a positive delay the projectile launches later through an Async kept in
			// asyncOperations, so ClearEffects can dispose it before it runs.
			EffectParams effectParams = Useful.getComponentAndCheck<EffectParams>(effects.Trace);
			if (effectParams.delayBeforeTrail > 0f)
			{
				asyncOperations.Add(new Async().WaitGameTime(effectParams.delayBeforeTrail).Do(delegate
				{
					traceEffect(effectParams, hitAction);
				}).Run());
			}
			else
			{
				traceEffect(effectParams, hitAction);
			}
		}
		else
		{
			Log.PrintError("effects.Trace == null! Owner = " + owner.VisualWeapon.VShip.ObjectName + ", target = " + target.gameObject);
			Log.Error(Log.Subsystems.Effects, "effects.Trace == null! Owner = " + owner.VisualWeapon.VShip.ObjectName + ", target = " + target.gameObject);
			// With no trace prefab the hit callback runs at once, so the hit logic still happens
			// without the visual.
			if (hitAction != null)
			{
				hitAction();
			}
		}
		duration = 5f;
		return duration;
	}

	private void traceEffect(EffectParams effectParams, Action hitAction)
	{
		// If the target is gone, the shot still counts as having reached it and no projectile is
		// created.
		if (target == null || (MonoBehaviorShimInterface)owner.VisualWeapon.Ship.BaseTarget == null)
		{
			owner.VisualWeapon.ShootsReachedTargetCount++;
			return;
		}
		GameObject objectTrace = (UnityEngine.Object.Instantiate(effects.Trace) as GameObject);
		float baseSpeed = 150f;
		if (effectParams != null)
		{
			baseSpeed = effectParams.traceOrTrailEffectValue;
		}
		float targetVelocity = owner.VisualWeapon.Ship.BaseTarget.SustainedSpeed;
		// The projectile is at least 30% faster than the target's sustained speed: a base of 150
		// against a target at 200 gives max(150, 260) = 260.
		baseSpeed = Mathf.Max(baseSpeed, targetVelocity * 1.3f);
		EffectTrace trace = objectTrace.AddComponent<EffectTrace>();
		trace.hitAction = hitAction;
		trace.target = target;
		trace.targetVisualShip = targetVisualShip;
		trace.owner = this;
		trace.speed = baseSpeed;
		// The starting direction is the straight line from the gun hook to the target at this
		// moment.
		trace.speedVec = (target.position - gunHook.position).normalized;
		trace.effHit = effects.Hit;
		trace.prevPosition = gunHook.position;
		// float.MaxValue, so no finite game time reaches this destroy time.
		trace.timeDestroy = 3.40282347E+38f;
		if (inShield)
		{
			// Inside a shield the projectile gets the target ship's shield transform and hit data;
			// the cast expects the base target to be a BattleShip.
			trace.hitEllipse = ((BattleShip)owner.VisualWeapon.Ship.BaseTarget).Context.VisualShip.ShieldTransform;
			trace.shieldHit = shieldHit;
		}
		objectTrace.transform.position = gunHook.position;
		// The up vector is taken from the main camera's viewing direction.
		objectTrace.transform.LookAt(target, -Camera.main.transform.forward);
		objectTrace.transform.Rotate(Vector3.up, -90f);
		objectTrace.transform.Rotate(Vector3.right, 90f);
	}

	private float createTrailEffect(Action hitAction)
	{
		float duration = 0f;
		if (effects.Fire != null)
		{
			duration = createShootEffect();
		}
		if (effects.Trace != null)
		{
			EffectParams effectParams = Useful.getComponentAndCheck<EffectParams>(effects.Trace);
			if (effectParams.delayBeforeTrail > 0f)
			{
				asyncOperations.Add(new Async().WaitGameTime(effectParams.delayBeforeTrail).Do(delegate
				{
					trailEffect(effectParams, duration, hitAction);
				}).Run());
				// While the trail waits, the caller gets a flat 10 seconds, and the value
				// trailEffect computes later is not returned to anyone.
				duration = 10f;
			}
			else
			{
				duration = trailEffect(effectParams, duration, hitAction);
			}
		}
		else
		{
			Log.PrintError("effects.Trace == null! Owner = " + owner.VisualWeapon.VShip.ObjectName + ", target = " + target.gameObject);
			Log.Error(Log.Subsystems.Effects, "effects.Trace == null! Owner = " + owner.VisualWeapon.VShip.ObjectName + ", target = " + target.gameObject);
			if (hitAction != null)
			{
				hitAction();
			}
		}
		return duration;
	}

	/// <summary>
	/// The hit effect, hit callback and reached-target count all happen at once, not when the beam
	/// arrives.
	/// </summary>
	private float trailEffect(EffectParams effectParams, float duration, Action hitAction)
	{
		GameObject objectTrace = (UnityEngine.Object.Instantiate(effects.Trace) as GameObject);
		trailEffectInfinity = objectTrace;
		// Parented at the gun hook's origin, so the beam moves with the gun.
		objectTrace.transform.parent = gunHook;
		objectTrace.transform.localPosition = Vector3.zero;
		EffectTrail trail = objectTrace.AddComponent<EffectTrail>();
		float chargeTime = 1f;
		if (effectParams != null)
		{
			chargeTime = effectParams.traceOrTrailEffectValue;
		}
		// Expires chargeTime seconds after now on the game clock; chargeTime defaults to 1 second
		// when the prefab has no EffectParams.
		trail.timeDestroy = chargeTime + SpaceTime.time;
		trail.target = this.target;
		trail.targetVisualShip = targetVisualShip;
		if (inShield && (MonoBehaviorShimInterface)owner.VisualWeapon.Ship.BaseTarget != null)
		{
			trail.shieldHit = shieldHit;
			trail.hitEllipse = ((BattleShip)owner.VisualWeapon.Ship.BaseTarget).Context.VisualShip.ShieldTransform;
		}
		trail.collidingLayer = collidingLayer;
		float durationHit = 0f;
		GameObject hitEffect = createHitEffect(out durationHit);
		trail.hitEffect = hitEffect;
		// Duration is the longest of the fire, charge and hit times: fire 0.5, charge 1.2 and hit
		// 0.8 give 1.2.
		duration = Mathf.Max(duration, chargeTime);
		duration = Mathf.Max(duration, durationHit);
		if (hitAction != null)
		{
			hitAction();
		}
		owner.VisualWeapon.ShootsReachedTargetCount++;
		return duration;
	}

	private float createTrailImpulseEffect(Action hitAction)
	{
		float duration = 0f;
		if (effects.Fire != null)
		{
			duration = createShootEffect();
		}
		if (effects.Trace != null)
		{
			EffectParams effectParams = Useful.getComponentAndCheck<EffectParams>(effects.Trace);
			if (effectParams.delayBeforeTrail > 0f)
			{
				asyncOperations.Add(new Async().WaitGameTime(effectParams.delayBeforeTrail).Do(delegate
				{
					duration = trailImpulseEffect(effectParams, duration, hitAction);
				}).Run());
				duration = 10f;
			}
			else
			{
				duration = trailImpulseEffect(effectParams, duration, hitAction);
			}
		}
		else
		{
			Log.PrintError("effects.Trace == null! Owner = " + owner.VisualWeapon.VShip.ObjectName + ", target = " + target.gameObject);
			Log.Error(Log.Subsystems.Effects, "effects.Trace == null! Owner = " + owner.VisualWeapon.VShip.ObjectName + ", target = " + target.gameObject);
			if (hitAction != null)
			{
				hitAction();
			}
		}
		return duration;
	}

	private float trailImpulseEffect(EffectParams effectParams, float duration, Action hitAction)
	{
		// Returns 1 second with nothing spawned when the target is gone; unlike traceEffect, it
		// leaves the reached-target count unchanged.
		if (target == null || (MonoBehaviorShimInterface)owner.VisualWeapon.Ship.BaseTarget == null)
		{
			return 1f;
		}
		GameObject objectTrace = (UnityEngine.Object.Instantiate(effects.Trace) as GameObject);
		objectTrace.transform.parent = gunHook;
		objectTrace.transform.localPosition = Vector3.zero;
		EffectTrailImpulse trail = objectTrace.AddComponent<EffectTrailImpulse>();
		trail.target = target;
		trail.targetVisualShip = targetVisualShip;
		trail.hitPrefab = effects.Hit;
		trail.owner = this;
		// The impulse component receives the hit callback and hit prefab; nothing here invokes the
		// callback.
		trail.hitAction = hitAction;
		float trailTime = 1f;
		if (effectParams != null)
		{
			trailTime = effectParams.traceOrTrailEffectValue;
			trail.trailTime = effectParams.traceOrTrailEffectValue;
		}
		trail.timeDestroy = 3.40282347E+38f;
		trail.inShield = inShield;
		if (inShield)
		{
			trail.shieldHit = shieldHit;
			trail.hitEllipse = ((BattleShip)owner.VisualWeapon.Ship.BaseTarget).Context.VisualShip.ShieldTransform;
		}
		duration = Mathf.Max(duration, trailTime);
		// At least 2 seconds: a trail time of 1.5 gives 2, and one of 3 gives 3.
		duration = Mathf.Max(duration, 2f);
		return duration;
	}

	/// <summary>
	/// Returns null with duration 0 when the set has no hit prefab. Otherwise the hit sits at the
	/// target's origin, lasts hitEffectValue seconds (1 without EffectParams), and becomes the hit
	/// object ClearEffects destroys.
	/// </summary>
	public GameObject createHitEffect(out float duration)
	{
		if (effects.Hit == null)
		{
			duration = 0f;
			return null;
		}
		GameObject objectHit = (UnityEngine.Object.Instantiate(effects.Hit) as GameObject);
		hitEffectInfinity = objectHit;
		objectHit.transform.parent = target;
		objectHit.transform.localPosition = Vector3.zero;
		EffectParams hitEffectParams = Useful.getComponentAndCheck<EffectParams>(objectHit);
		duration = 1f;
		if (hitEffectParams != null)
		{
			duration = hitEffectParams.hitEffectValue;
		}
		EffectBase hit = objectHit.AddComponent<EffectBase>();
		hit.timeDestroy = duration + SpaceTime.time;
		hit.target = target;
		AudioClip clip = getAudioClip(true);
		switch (abilityType)
		{
		case AbilityTypes.Rupture:
		case AbilityTypes.DoubleVolley:
		case AbilityTypes.Barrage:
			clip = owner.VisualWeapon.CurrentComboEffect.HitSoundClip;
			break;
		}
		hit.clip = clip;
		hit.presetSound = owner.VisualWeapon.SoundEffect;
		// Turns the impact effect to face the gun hook, back toward the shooter.
		objectHit.transform.LookAt(gunHook);
		objectHit.transform.Rotate(Vector3.up, -90f);
		objectHit.transform.Rotate(Vector3.right, 90f);
		return objectHit;
	}

	/// <summary>
	/// Returns the fire effect's shootEffectValue, or 0 without EffectParams; with isSoundShoot
	/// false it returns 0 even though the fire effect still lives that long.
	/// </summary>
	private float createShootEffect()
	{
		float time = 0f;
		GameObject objectFired = (UnityEngine.Object.Instantiate(effects.Fire) as GameObject);
		fireEffectInfinity = objectFired;
		objectFired.transform.parent = gunHook;
		objectFired.transform.localPosition = Vector3.zero;
		EffectParams shootEffectParams = Useful.getComponentAndCheck<EffectParams>(objectFired);
		if (shootEffectParams != null)
		{
			time = shootEffectParams.shootEffectValue;
		}
		EffectBase fired = objectFired.AddComponent<EffectBase>();
		fired.timeDestroy = time + SpaceTime.time;
		fired.target = target;
		objectFired.transform.LookAt(target);
		objectFired.transform.Rotate(Vector3.up, 90f);
		objectFired.transform.Rotate(Vector3.right, 90f);
		if (!isSoundShoot)
		{
			return 0f;
		}
		AudioClip shootClip = getAudioClip(false);
		if (shootClip != null)
		{
			// Only a looping previous sound is destroyed here; a one-shot sound still has its own
			// EffectDestroyer.
			if (objectSound != null && objectSound.audio.loop)
			{
				UnityEngine.Object.Destroy(objectSound);
			}
			objectSound = (UnityEngine.Object.Instantiate(EffectBase.prefabSound3d) as GameObject);
			// Attached to the firing ship's transform, so the 3D sound follows the ship rather
			// than the gun hook.
			objectSound.transform.parent = owner.VisualWeapon.Ship.transform;
			objectSound.transform.localPosition = Vector3.zero;
			objectSound.audio.clip = shootClip;
			objectSound.audio.loop = owner.VisualWeapon.SoundEffect.loop;
			objectSound.audio.volume = GameSettings.S.EffectsVolume;
			objectSound.audio.Play();
			Useful.Apply3DSound(objectSound.audio, owner.VisualWeapon.SoundEffect);
			// A looping shot sound is left alive until the next shot's sound or ClearEffects;
			// one-shot sounds remove themselves after the clip ends.
			if (!objectSound.audio.loop)
			{
				objectSound.AddComponent<EffectDestroyer>().DestroyTime = shootClip.length + SpaceTime.time;
			}
		}
		return time;
	}
}
