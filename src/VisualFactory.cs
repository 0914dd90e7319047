using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds ship models. A ship prefab carries ShipParams; when its ShipParams names a separate
/// model, that model is put under the ship object and gets a copy of the parameters. The ship's
/// weapon (its turret, or the drill for mining) is then mounted on the model's H_Gun_ hooks and
/// its auto turret on the H_Turret_ hooks, as children that VisualShip later drives as guns.
/// </summary>
public static class VisualFactory
{
	public enum CreateMode
	{
		/// <summary>A ship flying in space or battle.</summary>
		FreeSpace,
		/// <summary>A preview in a window: its colliders are switched off, so it never takes taps.</summary>
		UI
	}

	const string GunHookPrefix = "H_Gun_";
	const string TurretHookPrefix = "H_Turret_";

	/// <summary>
	/// Loads the ship prefab from its Resources path (".prefab" may end it) and builds it; null
	/// when there is no such prefab.
	/// </summary>
	public static GameObject createShip(string prefabName, ShipSlotInventory slots, CreateMode mode = CreateMode.FreeSpace, bool isMining = false)
	{
		string path = prefabName.EndsWith(".prefab") ? prefabName.Substring(0, prefabName.Length - ".prefab".Length) : prefabName;
		GameObject prefab = Resources.Load(path) as GameObject;
		if (prefab == null)
		{
			Log.PrintError("VisualFactory: ship prefab not found: " + prefabName);
			return null;
		}
		return createShip(prefab, slots, mode, isMining);
	}

	/// <summary>
	/// Builds the ship from its prefab. slots may be null for a ship without equipment; name, when
	/// not empty, names the created object.
	/// </summary>
	public static GameObject createShip(GameObject prefab, ShipSlotInventory slots, CreateMode mode = CreateMode.FreeSpace, bool isMining = false, string name = "")
	{
		GameObject ship = Object.Instantiate(prefab) as GameObject;
		ship.name = string.IsNullOrEmpty(name) ? prefab.name : name;

		Transform modelRoot = ship.transform;
		ShipParams shipParams = ship.GetComponent<ShipParams>();
		if (shipParams != null && shipParams.model != null)
		{
			GameObject model = Object.Instantiate(shipParams.model) as GameObject;
			model.transform.parent = ship.transform;
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = Quaternion.identity;
			ShipParams modelParams = model.GetComponent<ShipParams>() ?? model.AddComponent<ShipParams>();
			shipParams.CopyTo(modelParams, true);
			modelRoot = model.transform;
		}

		if (slots != null)
		{
			Items.TurretLikeItem weapon = slots.Turret;
			if (isMining)
			{
				PlayerShipSlotInventory playerSlots = slots as PlayerShipSlotInventory;
				weapon = playerSlots != null ? playerSlots.Drill : null;
			}
			float gunScale = shipParams != null ? shipParams.GunScale : 1f;
			float turretScale = shipParams != null ? shipParams.TurretScale : 1f;
			if (weapon != null)
			{
				mountWeapon(modelRoot, GunHookPrefix, weapon.GraphicsModel, gunScale);
			}
			if (slots.AutoTurret != null)
			{
				mountWeapon(modelRoot, TurretHookPrefix, slots.AutoTurret.GraphicsModel, turretScale);
			}
		}

		if (mode == CreateMode.UI)
		{
			foreach (Collider collider in ship.GetComponentsInChildren<Collider>())
			{
				collider.enabled = false;
			}
		}
		return ship;
	}

	/// <summary>
	/// Puts one instance of the weapon model on every hook whose name starts with hookPrefix and
	/// that has no weapon yet, at the hook's position and orientation.
	/// </summary>
	static void mountWeapon(Transform modelRoot, string hookPrefix, string weaponModel, float scale)
	{
		if (string.IsNullOrEmpty(weaponModel))
		{
			return;
		}
		GameObject weaponPrefab = Resources.Load(weaponModel) as GameObject;
		if (weaponPrefab == null)
		{
			Log.PrintError("VisualFactory: weapon prefab not found: " + weaponModel);
			return;
		}
		List<Transform> hooks = new List<Transform>();
		findHooks(modelRoot, hookPrefix, hooks);
		for (int i = 0; i < hooks.Count; i++)
		{
			if (hooks[i].childCount > 0)
			{
				continue;
			}
			GameObject weapon = Object.Instantiate(weaponPrefab) as GameObject;
			weapon.transform.parent = hooks[i];
			weapon.transform.localPosition = Vector3.zero;
			weapon.transform.localRotation = Quaternion.identity;
			weapon.transform.localScale = Vector3.one * scale;
		}
	}

	static void findHooks(Transform parent, string hookPrefix, List<Transform> hooks)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name.StartsWith(hookPrefix))
			{
				hooks.Add(child);
			}
			else
			{
				findHooks(child, hookPrefix, hooks);
			}
		}
	}
}
