/*
 * Loads prefabs named PrefabPath plus 1, 2, 3 and so on until one fails to load, keeping a copied
 * material for each. When spawning, it picks a random prefab and gives the instance that material
 * with environment parameters applied.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads numbered asteroid prefabs with copies of their materials
/// and instantiates randomly chosen asteroids at runtime.
/// </summary>

[AddComponentMenu("Game/Scene/Asteroids")]
public class Asteroids : AsteroidsBase
{
	private struct PrefabData {
		public Material mat;
		public GameObject prefab;
	}
	
	private List<PrefabData> asteroidPrefabs;
	public string PrefabPath;
	private Material _asteroidMat;
	
	
	protected override void Load()
	{
		asteroidPrefabs = new List<PrefabData>();
		int i = 1;
		do {
			// Loading stops at the first gap, so prefabs numbered 1, 2 and 4 load only 1 and 2.
			GameObject go = (GameObject)Resources.Load(PrefabPath + i.ToString());
			if (go == null) break;
			
			Renderer rend = go.GetComponent<Renderer>();
			// A prefab without a renderer or shared material is skipped, but numbering continues
			// past it.
			if (rend != null && rend.sharedMaterial != null) {
				Material mat = new Material(rend.sharedMaterial);
				asteroidPrefabs.Add(new PrefabData {mat = mat, prefab = go});
			}
			++i;
		} while(true);
	}
	
	protected override GameObject CreateAsteroid()
	{
		if (asteroidPrefabs == null || asteroidPrefabs.Count == 0) return null;
		
		PrefabData pr = asteroidPrefabs.Random();
		GameObject asteroid = Instantiate(pr.prefab) as GameObject;
		if (EnvironmentParams.S != null) {
			// ApplyTo changes the copied material, not the prefab's shared one.
			EnvironmentParams.S.ApplyTo(pr.mat);
		}
		asteroid.GetComponent<Renderer>().material = pr.mat;
		asteroid.SetLayerRecursively(9);
		return asteroid;
	}
	
	protected override IEnumerable<GameObject> CreateAllAsteroidsForMeasure()
	{
		// Creates one instance per loaded prefab, left with the prefab's own material and layer.
		foreach (PrefabData pr in asteroidPrefabs)
		{
			yield return Instantiate(pr.prefab) as GameObject;
		}
	}
		
	protected override void OnAsteroidMoved(GameObject obj)
	{
		//nothing to do
	}

}
