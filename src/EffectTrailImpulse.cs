/*
 * Draws a beam whose pulse travels to the target over trailTime seconds and triggers the impact
 * when the pulse arrives. Start records the stretched children and the start time. Each tick
 * measures the distance to the strike point, rescales the children, then derives the pulse
 * progress from elapsed time and the first _Scale material's _TileImpuls. The impact object comes
 * once from the owner's createHitEffect; after that it is kept on the strike point, facing the
 * beam, until this object destroys itself after trailTime.
 */
using UnityEngine;
using System.Collections.Generic;
using Visuals;
using System;

public class EffectTrailImpulse : EffectBase
{
  List<Transform> listScale = new List<Transform>();
  List<float> listInitScale = new List<float>();
  List<Transform> listScaleFix = new List<Transform>();
  List<float> listInitScaleFix = new List<float>();
  float initScaleX;

  public float trailTime;
  public bool inShield = false;
  public GameObject hitPrefab;

  public WeaponEffectSystem owner;

  float startEffect;
  /// <summary>
  /// Latches, so the impact effect is created at most once.
  /// </summary>
  bool bStartHit = false;

  public ShieldHit shieldHit = null;
  public Transform hitEllipse;

  GameObject hitEffect = null;

  public Action hitAction = null;

  void Start()
  {
    for (int i = 0; i < transform.childCount; i++)
    {
      var tr = transform.GetChild(i);
      if (tr.name.EndsWith("_Scale"))
      {
        listScale.Add(tr);
        listInitScale.Add(tr.localScale.x);
      }
      else if (tr.name.EndsWith("_ScaleFix"))
      {
        listScaleFix.Add(tr);
        listInitScaleFix.Add(tr.localScale.x);
      }
    }
    startEffect = SpaceTime.time;
  }

  protected override bool tick()
  {
    if (!base.tick())
      return false;
    Material effectMat = null;
    Vector3 intersRelative = Vector3.zero;
    if (hitEllipse != null)
    {
      var inters = Useful.RayEllipsoidNearestIntersection(hitEllipse.position, hitEllipse.localScale.x, hitEllipse.localScale.y, hitEllipse.localScale.z, hitEllipse.rotation, this.transform.position, (target.position - this.transform.position).normalized, ref intersRelative);
      if (inters == null)
        inters = target.position;
      hitPoint = inters.Value;
    }
    else
      hitPoint = target.position;

    float dist = (hitPoint - transform.position).magnitude;

    for (int i = 0; i < listScale.Count; i++)
    {
      MeshRenderer rend = listScale[i].GetComponent<MeshRenderer>();
      Material mat = rend.material;
      mat.SetFloat("_Distance", dist);
      // The first _Scale child's material supplies _TileImpuls; with no _Scale children, tick
      // returns false before aiming or timing anything.
      if (effectMat == null)
        effectMat = mat;
      listScale[i].localScale = new Vector3(dist * listInitScale[i], rend.transform.localScale.y, rend.transform.localScale.z);
    }
    for (int i = 0; i < listScaleFix.Count; i++)
    {
      MeshRenderer rend = listScaleFix[i].GetComponent<MeshRenderer>();
      float len = Mathf.Min(dist, 10);
      listScaleFix[i].localScale = new Vector3(len * listInitScaleFix[i], rend.transform.localScale.y, rend.transform.localScale.z);
    }

    if (effectMat == null)
      return false;

    transform.LookAt(target, -Camera.main.transform.forward); 
    transform.Rotate(Vector3.up, -90);
    transform.Rotate(Vector3.right, 90);
    
    float timeDist = (SpaceTime.time - startEffect) / trailTime;
    // k is the elapsed fraction of trailTime, clamped to 0..1; after 0.25 s of a 0.5 s trail it is
    // 0.5.
    float k = Mathf.Clamp01(timeDist);

    float tileImpuls = 0;
    if (effectMat.HasProperty("_TileImpuls"))
      tileImpuls = effectMat.GetFloat("_TileImpuls");
    else
      Log.PrintError("Material '" + effectMat.name + "' - not found property _TileImpuls");
    float hitE = dist * tileImpuls;
    float kImpuls = k * (1 + hitE) - 1;

    // The test reduces to k >= hitE / (1 + hitE). Distance 20 with _TileImpuls 0.1 gives hitE 2,
    // so the impact starts at k = 2/3, about 0.33 s into a 0.5 s trail. A missing property makes
    // hitE 0, which fires on the first tick.
    if (!bStartHit && kImpuls >= hitE-1)
    {
      bStartHit = true;
      if (owner != null)
      {
        float delH;
        hitEffect = owner.createHitEffect(out delH);
        if (hitAction != null)
          hitAction();

        owner.owner.VisualWeapon.ShootsReachedTargetCount++;
        hitEffect.transform.position = hitPoint;
      }
    }
    if (hitEffect != null)
    {
      hitEffect.transform.position = hitPoint;
      hitEffect.transform.LookAt(this.transform);
      hitEffect.transform.Rotate(Vector3.up, -90);
      hitEffect.transform.Rotate(Vector3.right, 90);
      if (shieldHit != null && intersRelative != Vector3.zero)
        shieldHit.UpdateHitting(intersRelative);
    }

    if (SpaceTime.time >= startEffect + trailTime)
    {
      GameObject.Destroy(this.gameObject);
    }
    return true;
  }
}
