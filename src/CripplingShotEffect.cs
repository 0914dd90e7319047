/*
 * Plays a shot as three timed effects: a muzzle flash at the shooter, a trail toward the target,
 * and an impact at the target. This component stays alive until the longest of the three has
 * ended. PlayEffect builds all three; each builder returns its lifetime, taken from EffectParams
 * or from a default. PlayEffect then stores the end time, and Update destroys the component once
 * SpaceTime.time reaches it. Awake adds an AudioSource to the host object.
 */
using UnityEngine;
//------------------------------------------------------------------------------------
public class CripplingShotEffect : MonoBehaviour {
#region Пул ресурсов
	static GameObject effectPrefabFire;
	static GameObject effectPrefabTrail;
	static GameObject effectPrefabHit;

	public static void Preload()
	{
		effectPrefabFire = Resources.Load("Prefabs/FX/Weapon/Pro_TurboLaserM/FX_Pro_TurboLaserMA_Fire") as GameObject;
		effectPrefabTrail = Resources.Load("Prefabs/FX/Weapon/Pro_TurboLaserM/FX_Pro_TurboLaserMA_Trail") as GameObject;
		effectPrefabHit = Resources.Load("Prefabs/FX/Weapon/Pro_TurboLaserM/FX_Pro_TurboLaserMA_Hit") as GameObject;
	}
#endregion
	GameObject targetObject;
	GameObject startObject;

	/// <summary>
	/// The end time starts at 0, so PlayEffect must run before the first Update; otherwise the
	/// component destroys itself at once.
	/// </summary>
	float timeEnd;
	//------------------------------------------------------------------------------------
	void Awake()
	{
		gameObject.AddComponent<AudioSource>();
	}
	//------------------------------------------------------------------------------------
	void Start (){
	}
	//------------------------------------------------------------------------------------
	void Update (){
		// The check uses <=, so the component is removed on the first Update at or after the end
		// time.
		if (timeEnd <= SpaceTime.time) {
			Destroy(this);	
		}
	}
	//------------------------------------------------------------------------------------
	/// <summary>
	/// Запуск визуального эффекта выстрела и полета эффекта в цель
	/// </summary>
	public void PlayEffect(GameObject start, GameObject target){
		startObject = start;
		targetObject = target;
		// The three builders run left to right, then Max picks the longest. For example, lifetimes
		// 0.5, 1.2 and 1 give 1.2, so timeEnd is now + 1.2.
		float longer = Mathf.Max(createShootEffect(startObject), createTrailEffect(startObject, targetObject), createHitEffect(startObject, targetObject));
		timeEnd = SpaceTime.time + longer;
	}

	float createShootEffect(GameObject start){
		// Создание префаба эффекта
		GameObject effect = Instantiate(effectPrefabFire) as GameObject;
		// Родитель у префаба
		effect.transform.parent = start.transform;
		effect.transform.localPosition = Vector3.zero;

		// Определение параметров из prefab эффекта
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effectPrefabFire); // В prefab эффекта
		float timeEnd = 0;
		if (param != null){
			timeEnd = param.shootEffectValue;
		}
		EffectBase effectCurve = effect.AddComponent<EffectBase>();
		effectCurve.timeDestroy = timeEnd + SpaceTime.time;
		effectCurve.target = start.transform;
		// Первоначальная ориентация эффекта
		effect.transform.LookAt(start.transform);
		effect.transform.Rotate(Vector3.up, 90f);
		effect.transform.Rotate(Vector3.right, 90f);

		return timeEnd;
	}
	/// <summary>
	/// Создание эффекта попадания и определение его времени жизни
	/// DOTA: Как долго будут проигрываться эффекты попадания
	/// </summary>
	public float createHitEffect(GameObject start, GameObject target){
		GameObject effect = Instantiate(effectPrefabHit) as GameObject; 
		effect.transform.parent = target.transform;
		effect.transform.localPosition = Vector3.zero;

		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);
		// 1 s is the impact lifetime when the instance has no EffectParams.
		float timeEnd = 1f;
		if (param != null)
			timeEnd = param.hitEffectValue;

		EffectBase effectCurve = effect.AddComponent<EffectBase>();
		effectCurve.timeDestroy = timeEnd + SpaceTime.time;
		effectCurve.target = target.transform;

		// The impact faces the shooter, then turns -90° about its own up axis and 90° about its
		// right axis. The muzzle turns +90° about up instead.
		effect.transform.LookAt(start.transform);
		effect.transform.Rotate(Vector3.up, -90f);
		effect.transform.Rotate(Vector3.right, 90f);

		return timeEnd;
	}

	float createTrailEffect(GameObject start, GameObject target){
		GameObject effect = Instantiate(effectPrefabTrail) as GameObject;
		effect.transform.parent = start.transform;
		effect.transform.localPosition = Vector3.zero;

		// Добавить компонент определения столкновений и постоянного перемещения от старта к цели
		EffectTrail eTrail = effect.AddComponent<EffectTrail>();

		// Определение параметров из prefab эффекта
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect); // В prefab эффекта
		float timeEnd = 1f;
		if (param != null) {
			timeEnd = param.traceOrTrailEffectValue;
		}

		eTrail.timeDestroy = timeEnd + SpaceTime.time;
		eTrail.target = target.transform;
		// The material accessor gives this trail its own material copy, so render queue 9999
		// affects only this trail and draws it after the standard queues.
		Material mOpacity = effect.GetComponentInChildren<MeshRenderer>().material;
		mOpacity.renderQueue = 9999;

		return timeEnd;
	}
	//------------------------------------------------------------------------------------
} 
