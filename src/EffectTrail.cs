/*
 * Stretches a beam from this object to the point it strikes and keeps it aimed at the target each
 * tick. Start sorts the direct children once by name suffix, recording each stretched child's
 * starting X scale. Tick then picks the strike point, derives the distance and applies it to those
 * children and their materials. The strike point is the shield ellipsoid intersection when
 * hitEllipse is set, otherwise the nearest collider on collidingLayer, otherwise the target
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectTrail : EffectBase
{
  List<Transform> listScale = new List<Transform>();
  List<float> listInitScale = new List<float>();
  List<Transform> listScaleFix = new List<Transform>();
  List<float> listInitScaleFix = new List<float>();
  List<Transform> listDist = new List<Transform>();

  public Visuals.ShieldHit shieldHit;
  public Transform hitEllipse;
  public GameObject hitEffect;

  /// <summary>
  /// -1 turns the physics raycast off; any other value is a single layer index, so layer 8 gives
  /// mask 1 &lt;&lt; 8 = 256.
  /// </summary>
  public int collidingLayer = -1;

  void Start()
  {
    for (int i = 0; i < transform.childCount; i ++)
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
      else if (tr.name.EndsWith("_Dist"))
      {
        listDist.Add(tr);
      }
    }
  }

  protected override bool tick()
  {
    if (!base.tick())
      return false;
    Vector3 intersRelative = Vector3.zero;
    if (hitEllipse != null)
    {
      var inters = Useful.RayEllipsoidNearestIntersection(hitEllipse.position, hitEllipse.localScale.x, hitEllipse.localScale.y, hitEllipse.localScale.z, hitEllipse.rotation, this.transform.position, (target.position - this.transform.position).normalized, ref intersRelative);
      if (inters == null)
        inters = target.position;
      else if (shieldHit != null)
        shieldHit.UpdateHitting(intersRelative);
      hitPoint = inters.Value;
    }
    else if (collidingLayer != -1)
    {
      RaycastHit hit;
      if (Physics.Raycast(new Ray(this.transform.position, (target.position - this.transform.position).normalized), out hit, System.Single.MaxValue, 1 << collidingLayer))
      {
        hitPoint = hit.point;
      }
      else
      {
        hitPoint = target.position;
      }
    }
    else
      hitPoint = target.position;

    if (hitEffect != null)
    {
      hitEffect.transform.position = hitPoint;
    }

    float dist = (hitPoint - transform.position).magnitude;

    // _Scale children stretch to the full distance: a starting X of 0.1 at distance 30 gives 3.
    // Their material also gets _Distance.
    for (int i = 0; i < listScale.Count; i++)
    {
      MeshRenderer rend = listScale[i].GetComponent<MeshRenderer>();
      Material mat = rend.material;
      mat.SetFloat("_Distance", dist);
      listScale[i].localScale = new Vector3(dist * listInitScale[i], rend.transform.localScale.y, rend.transform.localScale.z);
    }
    for (int i = 0; i < listScaleFix.Count; i++)
    {
      MeshRenderer rend = listScaleFix[i].GetComponent<MeshRenderer>();
      // _ScaleFix children are capped at 10 units of distance, so distance 30 with a starting X of
      // 0.1 gives 1.
      float len = Mathf.Min(dist, 10);
      listScaleFix[i].localScale = new Vector3(len * listInitScaleFix[i], rend.transform.localScale.y, rend.transform.localScale.z);
    }
    for (int i = 0; i < listDist.Count; i++)
    {
      // _Dist children only receive the distance through their material and are not scaled.
      MeshRenderer rend = listDist[i].GetComponent<MeshRenderer>();
      Material mat = rend.material;
      mat.SetFloat("_Distance", dist);
    }

    transform.LookAt(target, -Camera.main.transform.forward);
    transform.Rotate(Vector3.up, -90);
    transform.Rotate(Vector3.right, 90);
    return true;

  }
}
