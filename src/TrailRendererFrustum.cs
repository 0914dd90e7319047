using UnityEngine;

/// <summary>
/// Frustum test shared by all trail renderers: lives on the main camera, takes the camera's
/// frustum planes at most once a frame, and tells whether a trail's bounds can be seen.
/// </summary>
public class TrailRendererFrustum : MonoBehaviour
{
    private Plane[] planes;
    private int planesFrame = -1;

    public bool IsVisible(Bounds bounds)
    {
        if (planesFrame != Time.frameCount || planes == null)
        {
            planes = GeometryUtility.CalculateFrustumPlanes(camera);
            planesFrame = Time.frameCount;
        }
        return GeometryUtility.TestPlanesAABB(planes, bounds);
    }
}
