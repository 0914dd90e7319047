/*
 * Keeps a silhouette object deltaY units below its target with no rotation, and destroys itself
 * once the target is gone.
 */
using UnityEngine;

public class PlayerSiluet : MonoBehaviour
{
	public Material materialSiluet = null;
	public GameObject target = null;
	public float deltaY = 2;

	void Start()
	{
		MeshRenderer smr = transform.GetChild(0).GetComponent<MeshRenderer>();
		if (smr != null)
		{
			materialSiluet = smr.material;
		}

		if (materialSiluet != null)
		{
			// A higher render queue draws this material after most scene geometry.
			materialSiluet.renderQueue = 4995;
		}
	}

	void Update()
	{
		if (target == null)
		{
			Destroy(gameObject);
			return;
		}

		transform.position = target.transform.position - Vector3.up * deltaY;
		transform.rotation = Quaternion.identity;
	}
}
