/*
 * Keeps a ship silhouette two units below its BattleShip target, copying its rotation without
 * roll, and destroys itself once the target is gone.
 */
using UnityEngine;

public class ShipSiluet : MonoBehaviour
{
	public Material materialSiluet = null;
	public BattleShip target = null;

	void Start()
	{
		materialSiluet = transform.GetChild(0).GetComponent<MeshRenderer>().material;
		if (materialSiluet != null)
		{
			materialSiluet.renderQueue = 3999;
		}
	}

	void Update()
	{
		if (target == null)
		{
			Destroy(gameObject);
			return;
		}

		transform.position = target.transform.position - Vector3.up * 2;
		transform.rotation = target.RotationWithoutRoll;
	}
}
