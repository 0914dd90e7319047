/*
 * Draws a ray from a source transform to a target for a fixed time. It is parented to the source
 * and re-aimed on every Update call.
 */
using UnityEngine;

namespace Visuals
{
	class TurretTestRay
	{
		public Transform Source{ get; private set; }
		public Transform Target{ get; private set; }
		
		private GameObject ray;
		private Material rayMat;
		private float finishTime;
		
		public TurretTestRay(Transform source, Transform target, GameObject rayPrefab, float duration)
		{
			Source = source;
			Target = target;
			
			this.finishTime = SpaceTime.time + duration;
			
			ray = (GameObject) GameObject.Instantiate(rayPrefab);
			ray.transform.parent = source.transform;
			rayMat = ray.GetComponentInChildren<MeshRenderer>().material;
		}
		
		public void Destroy()
		{
			GameObject.Destroy(ray);
		}
		
		/// <summary>
		/// Returns false after destroying the ray once the duration has passed or the target is
		/// gone. The caller should stop updating it then.
		/// </summary>
		public bool Update()
		{
			if (SpaceTime.time > finishTime || Target == null)
			{
				Destroy();
				return false;
			}
			
			Vector3 targetPos = Target.position;
			
			float distance = (targetPos - Source.position).magnitude;
			rayMat.SetFloat ("_Distance", distance);
			ray.transform.position = Source.position;
			// Stretches the first child along X to the source-target distance.
			ray.transform.GetChild(0).localScale = new Vector3(distance,ray.transform.GetChild(0).localScale.y, 1f);
			ray.transform.LookAt(Target, -Camera.main.transform.forward);
			// LookAt points Z at the target with the up axis toward the camera. This turn swings X
			// onto that direction, and the next rolls the ray 90 degrees about it.
			ray.transform.Rotate(Vector3.up, -90);
			ray.transform.Rotate(Vector3.right, 90);
			
			return true;
		}
	}
}
