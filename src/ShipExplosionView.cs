/*
 * Debug view that shows a button for each entry in Ships and previews that ship's death. A click
 * stores the prefab. The next Update replaces any earlier model with a free-space copy built at
 * this object's position. With a positive BurnTime it starts a death burn, rolls the ship, and
 * explodes when the timer runs out. Otherwise it explodes at once.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Scene/ShipExplosionView")]
public class ShipExplosionView : MonoBehaviour 
{
	private struct ObjectInfo
	{
		public GameObject prefab;
		public string name;
		public bool hasExplosion;
	}

	public float BurnTime = 3.0f;
	public bool RotateShip = true;
	public float ShipSpeed = 3.0f; // speed along X axis
	private GameObject _shipToExplode;
	private GameObject _explosionModel;
	private float _burnTimer;
	private float _rollSpeed;
	private List<ObjectInfo> Ships = new List<ObjectInfo>();
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (_shipToExplode != null) 
		{
			if (_explosionModel != null)
			{
				Destroy(_explosionModel);
				_explosionModel = null;
			}
			
			GameObject go = VisualFactory.createShip(_shipToExplode, null, VisualFactory.CreateMode.FreeSpace);
			if (go != null)
			{
				go.transform.position = this.transform.position;
				go.transform.rotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				_explosionModel = go;

				// With BurnTime 3, the ship burns and rolls for three seconds before the explosion
				// below.
				if (BurnTime > 0.0f)
				{
					VisualShip.SpawnDeathBurn(go);
					_burnTimer = BurnTime;
					ShipParams shipParams = go.GetComponentInChildren<ShipParams>();
					if (shipParams == null)
						_rollSpeed = 0.0f;
					else
						_rollSpeed = shipParams.DeathRollSpeed;
				}
				else if (!VisualShip.Explode(null, out _explosionModel, Vector3.right * ShipSpeed))
				{
					// The out argument has already overwritten _explosionModel, so restore the
					// built ship when Explode returns false.
					_explosionModel = go;
				}
			}

			// Clear the request so each click builds the ship only once.
			_shipToExplode = null;
		}

		if (_burnTimer > 0.0f)
		{
			_burnTimer -= Time.deltaTime;
			if (_burnTimer <= 0.0f)
			{
				VisualShip.Explode(null, out _explosionModel, Vector3.right * ShipSpeed);
				_burnTimer = 0.0f;
			}
			else if (RotateShip)
			{
				// Rolls about the model's own right axis at _rollSpeed degrees per second. For
				// example, 90 at 60 frames per second is 1.5 degrees a frame.
				_explosionModel.transform.localRotation = Quaternion.AngleAxis(_rollSpeed*Time.deltaTime, _explosionModel.transform.right) * _explosionModel.transform.localRotation;
			}
		}
	}

	void OnGUI()
	{
		if (Ships != null)
		{
			GUILayout.BeginHorizontal();
			for (int i = 0; i < Ships.Count; i++)
			{
				GUI.contentColor = Ships[i].hasExplosion ? Color.green : Color.red;
				
				if (GUILayout.Button(Ships[i].name))
				{
					_shipToExplode = Ships[i].prefab;
				}
				
				// Closes the row after each odd index, giving two buttons per row: indices 0 and
				// 1, then 2 and 3.
				if (i % 2 == 1)
				{
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
				}
			}
			GUILayout.EndHorizontal();
		}
	}
}
