/*
 * Works as a scene singleton for visual effects: Awake stores the instance, and Start builds the
 * shoot effect preset list from parsed editor data and loads two prefabs. GetShootPreset does a
 * linear search for the first preset whose type and race both match, and returns null if there is
 * none. GetPrefab loads resources by name and caches each successful load. The two Create methods
 * instantiate the prefabs loaded in Start, so they need Start to have run first.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class EffectManager : MonoBehaviour {
	
	public static EffectManager Instance;
	
	List<ShootEffectPreset> listShootEffect = new List<ShootEffectPreset>();
	
	Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	
	public GameObject prefabPullingEffect, prefabTookEffect;

	
	void Awake() {
		Instance = this;
	}
	
	// Use this for initialization
	void Start () {	
		foreach (JToken jEffectPreset in Data.EditorParsedData.S.ShootEffect.Values())
		{
			listShootEffect.Add(new ShootEffectPreset(jEffectPreset));
		}

		prefabPullingEffect = Resources.Load("Prefabs/FX/Weapon/All_TractorBeam/FX_All_TractorBeam_Trail") as GameObject;
		prefabTookEffect = Resources.Load("Prefabs/FX/SpaceShip/Farm/FX_TookPlace") as GameObject;
	}
	
	// Update is called once per frame
	void Update () {				
	}
	
	public ShootEffectPreset GetShootPreset(ItemType type, Races? race)
	{
		ShootEffectPreset preset = null;
		
		foreach (ShootEffectPreset currentPuack in listShootEffect)
		{
			if (currentPuack.type == type)
			{
				// Race is nullable, so a null race matches only presets whose race is also null.
				if (currentPuack.race == race)
				{
					preset = currentPuack;

					break;
				}
			}
		}
		
		return preset;
	}	
	
	// Load effects
	public GameObject GetPrefab(string namePrefab)
	{
		//if effect already loaded, we return him
		if (prefabs.ContainsKey(namePrefab)) {
	 		return prefabs[namePrefab];
		}
		 
		// loading effects 
		GameObject prefab = Useful.loadResourcesAndCheck(namePrefab);
		// Failed loads are not cached, so a later call tries the load again.
		if (prefab != null) {
			prefabs.Add(namePrefab, prefab);
		}
		return prefab;
	}	
	public GameObject CreatePullingEffect(GameObject start, GameObject target)
	{
		GameObject effect = Instantiate(prefabPullingEffect) as GameObject;
		effect.transform.parent = start.transform;
		effect.transform.localPosition = Vector3.zero;
		
		// Add trails process component
		EffectTrail trail = effect.AddComponent<EffectTrail>();
		// The trail never expires on its own; whoever holds the returned object must remove it.
		trail.timeDestroy = float.MaxValue;
		trail.target = target.transform;		

		Useful.AddSoundAndPlayAutoDestroy(effect.transform, UISoundPreset.S.Pulling, null);
		
		Material mat = effect.GetComponentInChildren<MeshRenderer>().material;
		// A very high render queue draws this material after the usual queues.
		mat.renderQueue = 9999;
		return effect;
	}

	public void CreateTookEffect(GameObject parent) {
		GameObject effect = Instantiate(prefabTookEffect) as GameObject;
		effect.transform.parent = parent.transform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localRotation = Quaternion.identity;

		EffectDestroyer ed = effect.AddComponent<EffectDestroyer>();
		// DestroyTime is an absolute game time, 1.5 seconds from now.
		ed.DestroyTime = SpaceTime.time + 1.5f;
	}
}
