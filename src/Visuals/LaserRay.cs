/*
 * Builds and runs one weapon shot: a muzzle effect, a beam or projectile, and queued shield
 * ripples when it hits a shield. The LaserRay constructor instantiates the prefabs and attaches
 * the effect component chosen by EffectWeaponType. Its Update is polled each frame, passes the
 * current strike point to that component, and returns false once the shot has ended and been torn
 * down. ShieldHit spawns ripples at most once per period and removes each after about length
 * seconds.
 */
using System;
using UnityEngine;

namespace Visuals
{
  using UnityObject = UnityEngine.Object;

  class LaserRay
  {
    private GameObject ray;
    private Material rayMat;
    private float finishTime;
    private Transform hitEllipse;

    private GameObject hitEffect;
    private GameObject shootEffect;
    EffectBase effLine = null;

    EffectWeaponType effectType;

    public LaserRay(BattleShip owner, Transform source, Transform target, Transform hitEllipse, GameObject shootPrefab, GameObject rayPrefab, GameObject hitPrefab, float duration, bool inShield, EffectWeaponType effectType)
    {
      this.hitEllipse = hitEllipse;
      this.effectType = effectType;
      Source = source;
      Target = target;
      finishTime = SpaceTime.time + duration;

      ray = (GameObject)UnityObject.Instantiate(rayPrefab);
      // Trail and impulse rays ride on the muzzle transform; a trace is left unparented because it
      // flies on its own.
      if (effectType != EffectWeaponType.Trace)
      {
        ray.transform.parent = source;
        ray.transform.localPosition = Vector3.zero;
      }

      EffectBase eff;
      ShieldHit hit = null; 

      if (effectType == EffectWeaponType.Trail)
      {
        var effLaser = ray.AddComponent<EffectTrail>();
        effLaser.timeDestroy = 1f + SpaceTime.time;
        effLaser.target = target;

        rayMat = ray.GetComponentInChildren<MeshRenderer>().material;
        rayMat.renderQueue = 9999;
        effLine = effLaser;

        hitEffect = (GameObject)UnityObject.Instantiate(hitPrefab);
        hitEffect.transform.parent = source;

        eff = hitEffect.AddComponent<EffectBase>();
        eff.timeDestroy = 1f + SpaceTime.time;

        if (inShield)
        {
          // Ripples spawn at most every 0.3 s, and each lasts about 0.4 s on the target ship's
          // visual.
          hit = new ShieldHit(owner.Target.Context.VisualShip.ShieldHitPrefab, 0.3f, 0.4f, owner.Target);
          owner.Target.Context.VisualShip.AddShieldHit(hit);
        }
      }
      else if (effectType == EffectWeaponType.TrailImpulse)
      {
        var effLaser = ray.AddComponent<EffectTrailImpulse>();
        effLaser.target = target;
        effLaser.hitPrefab = hitPrefab;
        effLaser.trailTime = 0.5f;
        // This lifetime is far beyond trailTime, so the impulse trail's own 0.5 s check removes it
        // first.
        effLaser.timeDestroy = 99999 + SpaceTime.time;
        effLaser.inShield = inShield;
        effLine = effLaser;
      }
      else if (effectType == EffectWeaponType.Trace)
      {
        var effTrace = ray.AddComponent<EffectTrace>();
        effTrace.target = target;
        // The speed adds the shooter's velocity to a 50-unit aim vector. Aiming along X with a
        // ship speed of (10,0,0) gives (60,0,0), so speed is 60 and speedVec is (1,0,0).
        effTrace.speed = ((target.position - source.position).normalized * 50 + owner.Speed).magnitude;
        effTrace.effHit = hitPrefab;
        effTrace.hitTime = 0.4f;
        effTrace.prevPosition = source.position;
        effTrace.timeDestroy = 99999 + SpaceTime.time;
        effTrace.hitEllipse = hitEllipse;
        effTrace.speedVec = ((target.position - source.position).normalized * 50 + owner.Speed).normalized;

        ray.transform.position = source.position;
        ray.transform.LookAt(target, -Camera.main.transform.forward);
        ray.transform.Rotate(Vector3.up, -90);
        ray.transform.Rotate(Vector3.right, 90);
        effLine = effTrace;
      }

      Hit = hit;

      shootEffect = (GameObject)UnityObject.Instantiate(shootPrefab);
      shootEffect.transform.parent = source;
      shootEffect.transform.localPosition = Vector3.zero;

      eff = shootEffect.AddComponent<EffectBase>();
      eff.timeDestroy = 1f + SpaceTime.time;
    }

    public ShieldHit Hit { get; private set; }

    public Transform Source { get; private set; }

    public Transform Target { get; private set; }

    public void Destroy()
    {
      if (Hit != null)
      {
        Hit.StopHitting();
      }

      UnityObject.Destroy(hitEffect);
      UnityObject.Destroy(shootEffect);
      // A trace ray is not destroyed here because EffectTrace removes itself on impact. For the
      // other types, the target's GameObject is destroyed along with the ray.
      if (effectType != EffectWeaponType.Trace)
      {
        UnityObject.Destroy(Target.gameObject);
        UnityObject.Destroy(ray);
      }
    }

    public bool Update()
    {
      if (SpaceTime.time > finishTime || Target == null)
      {
        Destroy();
        return false;
      }
      Vector3 intersRelative = Vector3.zero;

      Vector3 hitPoint;
      if (hitEllipse != null)
      {
        var inters = Useful.RayEllipsoidNearestIntersection(hitEllipse.position, hitEllipse.localScale.x, hitEllipse.localScale.y, hitEllipse.localScale.z, hitEllipse.rotation, Source.position, (Target.position - Source.position).normalized, ref intersRelative);
        if (inters == null)
          inters = Target.position;
        else
          if (Hit != null && effectType == EffectWeaponType.Trail)
            Hit.UpdateHitting(intersRelative);
        hitPoint = inters.Value;
      }
      else
        hitPoint = Target.position;

      effLine.hitPoint = hitPoint;
      effLine.intersRelative = intersRelative;


      shootEffect.transform.LookAt(hitPoint);
      shootEffect.transform.Rotate(Vector3.up, 90);
      shootEffect.transform.Rotate(Vector3.right, 90);
      if (hitEffect != null)
      {
        hitEffect.transform.position = hitPoint;
        hitEffect.transform.LookAt(Source.position);
        hitEffect.transform.Rotate(Vector3.up, -90);
        hitEffect.transform.Rotate(Vector3.right, 90);
      }

      return true;
    }
  }

  public class ShieldHit
  {
    public ShieldHit(GameObject prefab, float period, float length, BattleShip ship)
    {
      hits = new System.Collections.Generic.Queue<GameObject>();
      this.prefab = prefab;
      vship = ship.Context.VisualShip;
      this.period = period;
      this.length = length;
    }

    GameObject prefab;
    System.Collections.Generic.Queue<GameObject> hits;
    float period;
    float length;
    VisualShip vship;

    /// <summary>
    /// Starting at -float.MaxValue makes the first UpdateHitting call always spawn a ripple.
    /// </summary>
    float lastHitAdded = -float.MaxValue;
    /// <summary>
    /// Approximate spawn time of the oldest queued ripple. It is set when the queue was empty and
    /// advanced by period after each removal, because spawns are at least period apart.
    /// </summary>
    float firstHitAdded;

    bool hittingStopped;

    public void UpdateHitting(Vector3 intersRelative)
    {
      if (SpaceTime.time - lastHitAdded > period)
      {
        GameObject hit = (GameObject)UnityObject.Instantiate(prefab);
        hit.transform.parent = vship.transform;
        hit.transform.localPosition = Vector3.zero;
        hit.transform.localRotation = Quaternion.Euler(vship.ShieldEllipseRotationAngles);
        // The child is turned toward the local strike direction on the ellipsoid, while the parent
        // carries the shield's rotation and axis lengths.
        hit.transform.GetChild(0).localRotation = Quaternion.LookRotation(intersRelative) * Quaternion.Euler(90, 0, 90);
        hit.transform.localScale = vship.ShieldEllipseAxes;

        if (hits.Count == 0)
        {
          firstHitAdded = SpaceTime.time;
        }
        hits.Enqueue(hit);
        lastHitAdded = SpaceTime.time;
      }
    }

    public void StopHitting()
    {
      hittingStopped = true;
    }

    public bool Update()
    {
      // At most one ripple is removed per call. With period 0.3 and length 0.4, a ripple made at 0
      // is removed after 0.4 s and one made at 0.3 after 0.7 s.
      if (SpaceTime.time - firstHitAdded > length)
      {
        if (hits.Count > 0)
        {
          UnityObject.Destroy(hits.Dequeue());
          firstHitAdded += period;
        }
      }

      // Stays true while ripples remain or until StopHitting has been called.
      return hits.Count > 0 || !hittingStopped;
    }
  }
}
