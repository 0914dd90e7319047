/*
 * Moves a projectile toward a target transform each tick and, once it reaches the target or its
 * shield ellipsoid, spawns the impact and destroys itself. Each tick re-aims from the current
 * position, tests for a hit against the last step, then advances by speed times
 * SpaceTime.deltaTime. On a hit it runs hitAction, bumps the owning weapon's reached-target
 * counter, creates a timed impact object, detaches the smoke to fade out and feeds the shield
 * ripple.
 */
using UnityEngine;
using System;

public class EffectTrace : EffectBase
{
  public float speed;
  public GameObject effHit;
  public GameObject effSmoke;
  public float hitTime;
  public Transform hitEllipse;
  public Vector3 speedVec;
  /// <summary>
  /// Copy of the last heading; a zero heading, from standing exactly on the target, blocks the hit
  /// handling below.
  /// </summary>
  Vector3 speedPrev = Vector3.zero;

  public WeaponEffectSystem owner;
  public Visuals.ShieldHit shieldHit;
  /// <summary>
  /// Start of the last step; while it is zero the shield test is skipped, and LaserRay seeds it
  /// with the muzzle position.
  /// </summary>
  public Vector3 prevPosition = Vector3.zero;
  public bool useRotation = true;
  public Action hitAction = null;
  public bool setParentOnHitEffect = true;

  protected override bool tick()
  {
    if (!base.tick())
      return false;
    if (target == null)
    {
      Destroy(gameObject);
      return false;
    }
    bool hit = false;
    speedVec = (target.position - transform.position).normalized;
    // The ray from the current position toward the ellipsoid centre finds nothing when the
    // projectile is already inside the shield, and that case counts as a hit.
    if (hitEllipse != null && prevPosition != Vector3.zero)
    {
      Vector3 dir = (hitEllipse.position - transform.position).normalized;
      var inters = Useful.RayEllipsoidNearestIntersection(hitEllipse.position, hitEllipse.localScale.x, hitEllipse.localScale.y, hitEllipse.localScale.z, hitEllipse.rotation, transform.position, dir, ref intersRelative);
      if (inters == null)
      {
        // The ray is restarted from a point one unit beyond the largest semi-axis on the same side, so
        // it starts outside and the nearest intersection lies on the shield surface.
        Vector3 P = hitEllipse.position + (transform.position - hitEllipse.position).normalized * (Mathf.Max(hitEllipse.localScale.x, hitEllipse.localScale.y, hitEllipse.localScale.z) + 1);
        inters = Useful.RayEllipsoidNearestIntersection(hitEllipse.position, hitEllipse.localScale.x, hitEllipse.localScale.y, hitEllipse.localScale.z, hitEllipse.rotation, P, dir, ref intersRelative);
        hit = true;
        hitPoint = inters.Value;
      }
    }
    else
      if (Useful.IsPointNearSegment(transform.position, prevPosition, target.position, 2))
      {
        hit = true;
        hitPoint = target.position;
      }

    prevPosition = transform.position;

    if (useRotation)
      transform.LookAt(target.position, -Camera.main.transform.forward);
    else
      transform.LookAt(target.position, Vector3.left);
    // Example: speed 60 with a deltaTime of 0.02 advances 1.2 units.
    transform.position += speedVec * speed * SpaceTime.deltaTime;
    transform.Rotate(Vector3.up, -90);
    transform.Rotate(Vector3.right, 90);
    
    speedPrev = speedVec;
    if (speedPrev != Vector3.zero && hit)
    {
      if (effHit != null)
      {
        if (hitAction != null)
          hitAction();
        if (owner != null && owner.owner != null && owner.owner.VisualWeapon != null)
          owner.owner.VisualWeapon.ShootsReachedTargetCount ++;
        GameObject h1 = Instantiate(effHit) as GameObject;
        EffectParams para = h1.getComponentAndCheck<EffectParams>();
        float len = 1;
        // The impact lasts hitEffectValue seconds, or 1 s if the prefab has no EffectParams.
        if (para != null)
          len = para.hitEffectValue;
        EffectBase b = h1.AddComponent<EffectBase>();
        b.timeDestroy = len + SpaceTime.time;
        b.target = this.target;
        if (setParentOnHitEffect)
          h1.transform.parent = target;
        h1.transform.position = hitPoint;
        b.updatePositionFromTarget = !setParentOnHitEffect;
        if (setParentOnHitEffect)
        {
          h1.transform.LookAt(prevPosition);
          h1.transform.Rotate(Vector3.up, -90);
          h1.transform.Rotate(Vector3.right, 90);
        }

        if (effSmoke != null)
        {
          // Detaching keeps the smoke alive after this object is destroyed, and stopping emission
          // lets the existing particles die out by the impact's deadline.
          effSmoke.transform.parent = null;
          var bSmoke = effSmoke.GetComponent<EffectBase>();
          bSmoke.timeDestroy = b.timeDestroy;
          bSmoke.target = b.target;
          foreach (var ps in effSmoke.transform.GetComponentsInChildren<ParticleSystem>())
          {
            ps.enableEmission = false;
          }
        }

      }
      if (shieldHit != null)
        shieldHit.UpdateHitting(intersRelative);
      Destroy(this.gameObject);
    }
    return true;
  }
}
