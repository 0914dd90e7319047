/*
 * Shows pooled floating numbers on the UI. A lazily created singleton loads one prefab, keeps a
 * cache of at least four inactive copies and hands them out in Spawn. Each spawned item is tracked
 * in both the caller's list and an internal active list. Its completion callback removes it from
 * both, then returns it to the cache, or destroys it while DeleteAll runs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class FlyingNumbers : MonoBehaviour
{
	public static FlyingNumbers Instance
	{
		get {

			// Returns null until the main UI camera exists; the new object is then parented beside
			// that camera and pre-filled before first use.
			if (instance == null && WindowManager.MainUICamera != null)
			{
				var go = new GameObject("FlyingNumbers");			
				instance = go.AddComponent<FlyingNumbers>();
				go.transform.parent = WindowManager.MainUICamera.transform.parent;
				go.transform.localPosition = new Vector3(0, 0, 100);
				go.transform.localScale = Vector3.one;
				go.layer = FlyingNumbers.DEF_UI_LAYER;   //UI
				instance.Preload ();
			}
			return instance;
		}
	}
	const int DEF_UI_LAYER = 10;   //UI
	private static FlyingNumbers instance;
	
	public enum FlyNumberType
	{
		DamageReduced,
		DamageNormal,
		DamageCritical,
		Heal,
		RefillEnergy,
		CommonItem,
		AdvancedItem,
		RareItem,
		TradeItem,
		Experience,
		Credits
	}

	private GameObject _numbersPrefab;
	private UICache<UIFlyingNumber> _itemCache = new UICache<UIFlyingNumber>();
	private bool _deleting;
	private List<UIFlyingNumber> _active = new List<UIFlyingNumber>(4);

	private void Awake()
	{
		gameObject.AddComponent<UIPanel>();
	}

	// Use this for initialization
	void Start ()
	{				
	}

	public void Preload()
	{
		if (_numbersPrefab == null)
		{
			_numbersPrefab = Resources.Load("Prefabs/FX/Interface/FX_UIFlyingNumber") as GameObject;
		}

		// Tops the cache up to four, so a repeated call adds only what is missing.
		while (_itemCache.CachedObjectsCount < 4)
		{
			var item = _create(false);
			_itemCache.AddObject(item);
		}
	}
	
	private UIFlyingNumber _create(bool active)
	{		
		var go = Object.Instantiate(_numbersPrefab) as GameObject;
		go.layer = FlyingNumbers.DEF_UI_LAYER;   //UI
		var item = go.GetComponent<UIFlyingNumber>();
		item.transform.parent = this.gameObject.transform;
		if (!active)
		{
			item.gameObject.SetActiveRecursively(false);
		}
		return item;
	}

	public void Spawn(NavigationBase target, FlyNumberType type, string val, FlyingNumberList list)
	{
		var item = (_itemCache.CachedObjectsCount == 0) ? null : _itemCache.GetCachedObject();
		if (item == null)
		{				
			item = _create(true);
		}
		else
		{			
			item.gameObject.SetActiveRecursively(true);
		}

		// This callback is the only way a spawned item gets back into the cache.
		item.Init(target, type, val, (UIFlyingNumber a) => {
			list.Remove(a);
			_RemoveNumber(a);
		});
		list.Add(item);
		_active.Add(item);
	}

	private void _RemoveNumber(UIFlyingNumber number)
	{
		_active.Remove(number);
		if (_deleting)
		{			
			Destroy(number.gameObject);
		}
		else
		{			
			number.gameObject.SetActiveRecursively(false);
			_itemCache.AddObject(number);
		}		
	}

	private void OnDestroy()
	{
		DeleteAll(true);
		instance = null;
	}

	/// <summary>
	/// Immediately delete all numbers and release the prefab if required
	/// </summary>
	/// <param name="bReset"></param>
	public void DeleteAll(bool bReset = false)
	{
		_deleting = true;
		// The loop advances only when Kill causes the number to leave _active, as the Init
		// callback does through _RemoveNumber; null entries are dropped here so they cannot stall
		// it.
		while (_active.Count > 0)
		{
			var number = _active[0];
			if (number != null)
			{
				number.Kill();
			}
			else
			{
				_active.RemoveAt(0);
			}
		}
		_deleting = false;
		
		if (bReset)
		{
			// A cleared prefab is loaded again by the next Preload.
			_numbersPrefab = null;
		}
	}
}
