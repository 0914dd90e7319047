using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Effect prefabs loaded from Resources once per path and shared until the level releases its
/// resources with Clear.
/// </summary>
public static class PrefabCache
{
	static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// The prefab at the Resources path, or null when there is none (a miss is not cached, so it
	/// is looked up again next time).
	/// </summary>
	public static GameObject Load(string path)
	{
		GameObject prefab;
		if (prefabs.TryGetValue(path, out prefab) && prefab != null)
		{
			return prefab;
		}
		prefab = Resources.Load(path) as GameObject;
		if (prefab == null)
		{
			Log.PrintError("PrefabCache: prefab not found: " + path);
			return null;
		}
		prefabs[path] = prefab;
		return prefab;
	}

	public static void Clear()
	{
		prefabs.Clear();
	}
}
