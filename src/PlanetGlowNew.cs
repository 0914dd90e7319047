/*
 * Each late update places the child named "Glow" a fixed distance from the planet toward the
 * camera and turns it to face the camera with its up vector pointing toward sunPosition. Without
 * that child it logs an error.
 */
using UnityEngine;

public class PlanetGlowNew : MonoBehaviour
{
    private Transform glow;
    public Vector3 sunPosition;
    float dist;
    float distToCamera;

    void Start()
    {
        glow = gameObject.transform.FindChild("Glow");
        if (glow == null)
        {
            Log.PrintError("Need glow for planet " + gameObject.name);
        }
        // Offset of the glow toward the camera, in world units.
        dist = 8;
    }

    void LateUpdate()
    {
        distToCamera = (gameObject.transform.position - Camera.main.transform.position).magnitude;
        var CamVector = gameObject.transform.position - Camera.main.transform.position;
        var SunVector = gameObject.transform.position - sunPosition;
        // distToCamera equals CamVector.magnitude, so the offset is always exactly dist, i.e. 8
        // units.
        glow.transform.position = gameObject.transform.position - CamVector.normalized * (CamVector.magnitude * dist / distToCamera);
        glow.transform.LookAt(Camera.main.transform.position, -SunVector);
    }
}
