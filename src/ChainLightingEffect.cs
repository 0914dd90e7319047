/*
 * Plays a lightning ability from a start object to the objects in a list. PlayEffect reads the
 * ability's combo sound info and adds an extra Storm shoot effect for LightningStorm. Then, for
 * each list element after the first, it creates a shoot, a trail and a hit effect. ChainLightning
 * moves each next bolt's start onto the object just hit; every other type fires all bolts from the
 * original start. The caller's hit action runs after a fixed 1.5 s. Preload fills the static
 * prefabs and Release clears them.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
//------------------------------------------------------------------------------------
public class ChainLightingEffect : MonoBehaviour
{
	static GameObject effectPrefabFire; // Выстрел
	static GameObject effectPrefabFireStorm; // Выстрел Storm
	static GameObject effectPrefabTrail;
	static GameObject effectPrefabHit; // Попадание

	AbilityTypes type;
	ComboEffectInfo comboInfo;

	#region Пул ресурсов
	public static void Preload()
	{
		effectPrefabFire = PrefabCache.Load("Prefabs/FX/Ability/ChainLightning/FX_Abi_ChainLightning_Fire");
		effectPrefabFireStorm = PrefabCache.Load("Prefabs/FX/Ability/ChainLightning/FX_ElectroGeneric");
		effectPrefabTrail = PrefabCache.Load("Prefabs/FX/Ability/ChainLightning/FX_Abi_ChainLightningNew_Trail");
		effectPrefabHit = PrefabCache.Load("Prefabs/FX/Ability/ChainLightning/FX_Abi_ChainLightning_Hit");
	}
	public static void Release()
	{
		effectPrefabFire = null;
		effectPrefabTrail = null;
		effectPrefabHit = null;
		effectPrefabFireStorm = null;
	}
	#endregion

	List<GameObject> listObjects;

	/// <summary>
	///  Запустить эффект, цепная молния
	/// </summary>
	/// <param name="start"> Старт </param>
	/// <param name="listObjects"> Первый элемент listObjects==target </param>
	public void PlayEffect(GameObject start, List<GameObject> listObjects, AbilityStaticInfo ability, BattleActions.ManualAction onHit)
	{
		this.listObjects = listObjects;

		type = ability.Type;

		// Single throws unless exactly one combo effect matches this ability ID.
		comboInfo = Data.EditorParsedData.S.ComboEffects.Values.Single(a=>a.AbilityID == ability.ID);

		GameObject startNext = start;

		if (type == AbilityTypes.LightningStorm) {
			createShootEffect(startNext, effectPrefabFireStorm);
		}

		// The loop starts at the second element. With three objects it runs twice, hitting
		// elements 1 and 2. With one object, or none, it does nothing, and onHit still fires.
		for (int a = 0; a < (listObjects.Count -1); a++) {
			createShootEffect(startNext, effectPrefabFire);
			createTrailEffect(startNext, listObjects[a+1], effectPrefabTrail);
			createHitEffect(startNext, listObjects[a+1]);
			if (type == AbilityTypes.ChainLightning) {
				// Only ChainLightning hops, A→B then B→C. For all other types startNext stays at
				// start, so every bolt fans out from it.
				startNext = listObjects[a+1];
			} 	
		}

		// The delay is a constant and is not derived from any effect lifetime.
		new Async().Wait(1.5f).Do(()=>onHit.Exec()).Run();
	}

	void createShootEffect(GameObject start, GameObject prefab)
	{
		GameObject effect = Instantiate(prefab) as GameObject;
		// For LightningStorm the effect is only moved to the start's position, not parented.
		// updatePositionFromTarget is set below so the effect follows the start.
		if (type != AbilityTypes.LightningStorm) {
			effect.transform.parent = start.transform;
			effect.transform.localPosition = Vector3.zero;
		} else {
			effect.transform.position = start.transform.position;
		}

		// The params are read from the prefab asset, not the instance. Without them the lifetime
		// is 0, so the destroy time is the current time.
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(prefab);
		float timeEnd = 0;
		if (param != null) {
			timeEnd = param.shootEffectValue;
		}

		EffectBase effectTrace = effect.AddComponent<EffectBase>();
		effectTrace.timeDestroy = timeEnd + SpaceTime.time;
		effectTrace.target = start.transform;
		effectTrace.clip = comboInfo.AttackSoundClip;
		// Обновлять позицию, если на земле (StasisFieldShootEffect)
		if (type == AbilityTypes.LightningStorm)
			effectTrace.updatePositionFromTarget = true;
		// Первоначальная ориентация эффекта
		effect.transform.LookAt(start.transform);
		effect.transform.Rotate(Vector3.up, 90f);
		effect.transform.Rotate(Vector3.right, 90f);
	}

	public GameObject createHitEffect(GameObject start, GameObject target)
	{
		GameObject effect = Instantiate(effectPrefabHit) as GameObject; 
		effect.transform.parent = target.transform;
		effect.transform.localPosition = Vector3.zero;

		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);
		// Hit and trail lifetimes default to 1 s when the instance has no EffectParams.
		float timeEnd = 1f;
		if (param != null) {
			timeEnd = param.hitEffectValue;
		}
		
		EffectBase effectBase = effect.AddComponent<EffectBase>();
		effectBase.timeDestroy = timeEnd + SpaceTime.time;
		effectBase.target = target.transform;
		effectBase.clip = comboInfo.HitSoundClip;
		
		effect.transform.LookAt(start.transform);
		effect.transform.Rotate(Vector3.up, -90f);
		effect.transform.Rotate(Vector3.right, 90f);

		return effect;
	}

	void createTrailEffect(GameObject start, GameObject target, GameObject prefab)
	{
		GameObject effect = Instantiate(prefab) as GameObject;
		effect.transform.parent = start.transform;
		effect.transform.localPosition = Vector3.zero;

		// Добавить компонент определения столкновений и постоянного перемещения от старта к цели
		EffectLighting eRay = effect.AddComponent<EffectLighting>();

		// Определение параметров из prefab эффекта
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect); // В prefab эффекта
		float timeEnd = 1f;
		if (param != null) {
			timeEnd = param.traceOrTrailEffectValue;
		}

		eRay.timeDestroy = timeEnd + SpaceTime.time;
		eRay.target = target.transform;
		// EffectLighting also receives the whole params object, which is null when the prefab has
		// none.
		eRay.param = param;
		Material mOpacity = effect.GetComponentInChildren<MeshRenderer>().material;
		// The material accessor gives this instance its own material copy, so queue 9999 affects
		// only this trail and draws it after the standard render queues.
		mOpacity.renderQueue = 9999;
	}
}
//------------------------------------------------------------------------------------
