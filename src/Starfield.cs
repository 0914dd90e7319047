using UnityEngine;

/// <summary>
/// Endless field of star points around the camera's target (the player ship in free space, the
/// main enemy in battle). Stars sit in a cube of side FieldSize centred on the target; one that
/// falls out of the cube as the target moves wraps round to the opposite face, so the field
/// always surrounds the target and drifts past it with parallax.
/// </summary>
public class Starfield : MonoBehaviour
{
    public int StarCount = 500;
    public float FieldSize = 400f;
    public Material StarMaterial;

    public Transform Target { get; set; }

    private Vector3[] stars;
    private Mesh mesh;
    private GameObject field;

    void Start()
    {
        stars = new Vector3[StarCount];
        int[] indices = new int[StarCount];
        Vector3 centre = Target != null ? Target.position : transform.position;
        for (int i = 0; i < StarCount; i++)
        {
            stars[i] = centre + new Vector3(
                Random.Range(-0.5f, 0.5f) * FieldSize,
                Random.Range(-0.5f, 0.5f) * FieldSize,
                Random.Range(-0.5f, 0.5f) * FieldSize);
            indices[i] = i;
        }

        mesh = new Mesh();
        mesh.vertices = stars;
        mesh.SetIndices(indices, MeshTopology.Points, 0);

        field = new GameObject("Starfield");
        field.AddComponent<MeshFilter>().mesh = mesh;
        MeshRenderer meshRenderer = field.AddComponent<MeshRenderer>();
        meshRenderer.material = StarMaterial;
    }

    void LateUpdate()
    {
        if (Target == null || stars == null)
        {
            return;
        }
        Vector3 centre = Target.position;
        float half = FieldSize * 0.5f;
        for (int i = 0; i < stars.Length; i++)
        {
            Vector3 d = stars[i] - centre;
            d.x = Wrap(d.x, half);
            d.y = Wrap(d.y, half);
            d.z = Wrap(d.z, half);
            stars[i] = centre + d;
        }
        mesh.vertices = stars;
        mesh.RecalculateBounds();
    }

    void OnDestroy()
    {
        if (field != null)
        {
            Destroy(field);
        }
        if (mesh != null)
        {
            Destroy(mesh);
        }
    }

    /// <summary>
    /// Brings an offset back into [-half, half) by whole field sizes.
    /// </summary>
    private float Wrap(float offset, float half)
    {
        return Mathf.Repeat(offset + half, 2 * half) - half;
    }
}
