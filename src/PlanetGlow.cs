/*
 * Keeps glow objects on the line between the planet and the camera, each at an offset that scales
 * with the current camera distance relative to the distance measured at Start. glow sits toward
 * the camera, glow2 beyond the planet, and both face along the camera-to-planet direction.
 */
using UnityEngine;

public class PlanetGlow : MonoBehaviour
{
	public Transform planet;
	public Transform glow;
	public Transform glow2;
	/// <summary>
	/// Offsets of each glow from the planet and the camera distance, all measured once at Start.
	/// </summary>
	float dist;
	float dist2;
	float distToCamera;

	// Use this for initialization
	void Start ()
	{
		dist = (planet.position - glow.position).magnitude;
		if (glow2 != null) {
			dist2 = (planet.position - glow2.position).magnitude;
		}
		distToCamera = (planet.transform.position - Camera.main.transform.position).magnitude;
	}
	
	// Update is called once per frame
	void Update ()
	{
		var vectorToCam = planet.transform.position - Camera.main.transform.position;
		
		// Offset is dist * current / starting camera distance, e.g. dist 2 with distance going
		// from 100 to 50 gives 1.
		glow.transform.position = planet.transform.position - vectorToCam.normalized * (vectorToCam.magnitude * dist / distToCamera);
		glow.transform.rotation = Quaternion.LookRotation(vectorToCam, Vector3.up);

		if (glow2 != null) {
			glow2.transform.position = planet.transform.position + vectorToCam.normalized * (vectorToCam.magnitude * dist2 / distToCamera);
			glow2.transform.rotation = Quaternion.LookRotation(vectorToCam, Vector3.up);
		}
	}
}
