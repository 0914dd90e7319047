/*
 * Keeps one pooled UI component of type T for each in-game GameObject. Add takes a component from
 * the cache, or instantiates the prefab under Anchor when the cache is empty, maps it to the
 * GameObject and passes it to the subclass through onObjectAdd. Remove and RemoveAll call
 * onObjectRemoval and return components to the cache instead of destroying them. Subclasses supply
 * the prefab path that Awake loads and the positioning that UpdatePositions applies to every
 * mapped item.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Abstraction class for a UI component that shows object over an ingame object.
/// </summary>
public abstract class UIIngameObject<T> : MonoBehaviour where T : Component
{
	private GameObject itemPrefab;

	protected abstract void onUpdatePosition(T obj);

	protected abstract void onObjectAdd(T addedObject, GameObject go);
	protected abstract void onObjectRemoval(T removedObject);

	protected abstract string getPrefabPath();

	public GameObject Anchor { get; set; }

	protected Dictionary<GameObject, T> itemsMap = new Dictionary<GameObject, T>(0);
	protected UICache<T> cache = new UICache<T>();

	public void ClearCache()
	{
		cache.Clear(new UICache<T>.ClearObjectDelegate(destroyObject));
	}

	public T Add(GameObject go)
	{
		// Each GameObject can have only one UI object, so a second Add for it logs and returns
		// null without touching the cache.
		if (itemsMap.ContainsKey(go))
		{
			Log.Print("GameObject already has an ingame UI object!");
			return null;
		}

		T obj = null;
		if (cache.CachedObjectsCount == 0)
		{
			// Anchor must be set before the first Add made while the cache is empty, because new
			// instances are parented to it.
			GameObject prefabInst = NGUITools.AddChild(Anchor, itemPrefab);
			obj = prefabInst.GetComponent<T>();
		}
		else
		{
			obj = cache.GetCachedObject();
		}

		itemsMap.Add(go, obj);
		
		onObjectAdd(obj, go);

		return obj;
	}

	public void Remove(GameObject go)
	{
		if (itemsMap.ContainsKey(go))
		{
			T removedObject = itemsMap[go];
			onObjectRemoval(removedObject);
			cache.AddObject(removedObject);

			itemsMap.Remove(go);
		}
	}

	public void RemoveAll()
	{
		foreach (KeyValuePair<GameObject, T> kvp in itemsMap)
		{
			onObjectRemoval(kvp.Value);
			cache.AddObject(kvp.Value);
		}

		itemsMap.Clear();
	}

	public void UpdatePositions()
	{
		foreach(KeyValuePair<GameObject, T> kvp in itemsMap)
		{
			onUpdatePosition(kvp.Value);
		}
	}

	protected void destroyObject(T obj)
	{
		Destroy(obj.gameObject);
		obj = null;
	}

	protected void Awake()
	{
		itemPrefab = Resources.Load(getPrefabPath(), typeof(GameObject)) as GameObject;
		if (itemPrefab == null)
			Log.Print("Failed to load ingame object prefab " + getPrefabPath() + "!");
	}
}
