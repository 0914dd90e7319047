using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lightning bolt from its parent (the shooter) to target: every tick the bolt turns to the
/// target and its child meshes stretch over the distance, as the beam effects do; children named
/// "_Scale" stretch along x and get the distance in their material's _Distance.
/// </summary>
public class EffectLighting : EffectBase
{
	/// <summary>
	/// Parameters of the bolt's prefab, if it has them.
	/// </summary>
	public EffectParams param;

	List<Transform> listScale = new List<Transform>();
	List<float> listInitScale = new List<float>();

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
		}
	}

	protected override bool tick()
	{
		if (!base.tick())
			return false;
		// The bolt goes out with its target.
		if (target == null)
		{
			Destroy(gameObject);
			return false;
		}

		hitPoint = target.position;
		float dist = (hitPoint - transform.position).magnitude;
		for (int i = 0; i < listScale.Count; i++)
		{
			MeshRenderer rend = listScale[i].GetComponent<MeshRenderer>();
			if (rend != null)
				rend.material.SetFloat("_Distance", dist);
			listScale[i].localScale = new Vector3(dist * listInitScale[i], listScale[i].localScale.y, listScale[i].localScale.z);
		}

		transform.LookAt(target, -Camera.main.transform.forward);
		transform.Rotate(Vector3.up, -90);
		transform.Rotate(Vector3.right, 90);
		return true;
	}
}
