using System.Collections.Generic;
using UnityEngine;

/// <summary>
///  Эффект для кнки Combat Evasion
/// </summary>
public class CombatEvasionEffect : MonoBehaviour
{
	GameObject prefabTrail;
	GameObject prefabWave;
	// Путь до ресурсов
	string nameTrail = "Prefabs/FX/Ability/CombatEvasion/FX_Abi_CombatEvasion_Trail";
	string nameWave = "Prefabs/FX/Ability/CombatEvasion/FX_Abi_CombatEvasion_Wave";
	// Названия узлов куда крепить эффекты
	string nameHookTrail = "H_CETrail_";
	string nameHookWave = "H_AirWave";

	List<GameObject> listEffect = new List<GameObject>();

	/// <summary>
	/// Prefabs load on every component instance instead of being shared through a static cache.
	/// </summary>
	void Awake()
	{
		prefabTrail = Resources.Load(nameTrail) as GameObject;
		prefabWave = Resources.Load(nameWave) as GameObject;
		Log.Print(prefabTrail);
		Log.Print(prefabWave);
	}
	// Update is called once per frame
	void Update()
	{
	}
	/// <summary>
	///  Запустить эффект 
	/// </summary>
	public void PlayEffect(GameObject visualShip)
	{
		int i = 0; // Указатель на следующий хук
		Transform hook;
		// Hooks are looked up by prefix and index, _0, _1 and so on, until one is missing; a gap
		// ends the search, so later hooks are skipped.
		while ((hook = Useful.getHookObject(visualShip.transform, nameHookTrail, i)) != null) {
			GameObject effectT = Instantiate(prefabTrail) as GameObject;
			effectT.transform.parent = hook;
			effectT.transform.localPosition = Vector3.zero;
			effectT.transform.rotation = Quaternion.identity;
			effectT.transform.localScale = Vector3.one;
			listEffect.Add(effectT);
			i++;
		}	
		// Определение узла крепления эффекта
		Transform hookVisualShip = Useful.findChildByName(visualShip.transform, nameHookWave);

		// Волна
		if (hookVisualShip != null) {
			GameObject effectW = Instantiate(prefabWave) as GameObject;
			effectW.transform.parent = hookVisualShip;
			effectW.transform.localPosition = Vector3.zero;
			effectW.transform.localScale = Vector3.one;
			effectW.transform.localRotation = Quaternion.identity;
			listEffect.Add(effectW);
		}
	}
	/// <summary>
	///  Остановить эффект
	/// </summary>
	public void StopEffect()
	{
		// Clearing the list after destroying keeps a repeated StopEffect from destroying stale
		// references.
		foreach (GameObject effect in listEffect) {
			Destroy(effect);
		}
		listEffect.Clear();
		Destroy(this);
	}
}
