/*
 * Loads an overheat prefab once into a shared static field, then, for one ship, detaches the first
 * emitter of its child trail renderer and parents a copy of the prefab under that emitter. Preload
 * must run before PlayEffect, which instantiates the shared prefab. StopEffect undoes this and
 * destroys the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OverheatDotEffect : MonoBehaviour
{

private static GameObject effectPrefab;

private VisualShip startShip;

private GameObject effect;

private AdvTrailRenderer trail;

public static void Preload()
{
if (effectPrefab == null)
{
effectPrefab = Resources.Load("Prefabs/FX/SpaceShip/Impact/FX_ImpactOverheat") as GameObject;
}

}


void Start () {

}

void Update () {

}

public void PlayEffect(VisualShip startShip)
{
this.startShip = startShip;
this.trail = startShip.gameObject.GetComponentInChildren<AdvTrailRenderer>();
this.createHitEffect();
}

public void StopEffect()
{
Log.Info(Log.Subsystems.Effects, "OverheatDotEffect.StopEffect, owner: " + this.startShip.context);
if (effect != null)
{
trail.Emitters.Add(effect.transform.parent);
this.trail.Reset();
Destroy(effect);
}
Destroy(this);
}

private void createHitEffect()
{
Log.Info(Log.Subsystems.Effects, "OverheatDotEffect.createHitEffect, owner: " + this.startShip.context);
// On either early return, effect stays null, so StopEffect only destroys this component.
if (this.trail == null || this.trail.Emitters.Count < 1)
return;

Transform trailEmitter = this.trail.Emitters[0];
if (trailEmitter == null)
return;

// StopEffect adds this emitter back, though at the end of the list rather than index zero.
this.trail.Emitters.Remove(trailEmitter);
this.trail.Reset();

EffectBase effectBase = null;

this.effect = Instantiate(OverheatDotEffect.effectPrefab) as GameObject;
effectBase = effect.AddComponent<EffectBase>();

// An effectively unbounded time leaves removal to StopEffect.
effectBase.timeDestroy = float.MaxValue;
effectBase.target = this.startShip.transform;

this.effect.transform.parent = trailEmitter;
this.effect.transform.localPosition = Vector3.zero;
this.effect.transform.localRotation = Quaternion.identity;
}


}
