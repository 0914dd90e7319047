using System;
using UnityEngine;

/// <summary>
///  Эффект для доп. способности Disruption
/// </summary>
public class DisruptionDotEffect : MonoBehaviour
{
#region Пул ресурсов
	static GameObject effectPrefab;

	public static void Preload()
	{
		if (effectPrefab == null) {
			effectPrefab = Resources.Load("Prefabs/FX/SpaceShip/Impact/FX_ImpactDisruption") as GameObject;
		}	
	}	
#endregion
	VisualShip startShip;

	GameObject effectsDis;
	// Use this for initialization
	void Start () {
	
	}
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	///  Запустить эффект 
	/// </summary>
	/// <param name="startShip"> Объект, который вызвал проигрывание эффекта</param>
	public void PlayEffect(VisualShip startShip){
		this.startShip = startShip;
		createHitEffect();
	}

	public void StopEffect()
	{
		if (effectsDis != null)
		{
			Destroy(effectsDis);
			effectsDis = null;
		}
		
		Destroy(this);
	}

	void createHitEffect(){
		EffectBase effectHit = null;
		EffectParams param = null;
		GameObject effect;

		// Эффект попадания, который будет висеть определенное время
		// Узлы (Node) эффекта попадания должны быть направлены в мировые координаты, для правильного направления partic Shape,
		// Иначе, если они будут направлены локально для своих узлов, они будут зависить от их родительских узлов
		int ct = startShip.listDamageEngineHooks.Count;
		// A ship with no damage engine hooks gets no effect, and StopEffect then has nothing to
		// destroy.
		if (ct > 0){
			// A single hook is picked at random; the int Range excludes ct, so i stays a valid
			// index.
			int i= UnityEngine.Random.Range(0,ct);// Нужный рычаг для эффекта
			Transform node = startShip.listDamageEngineHooks[i];
			
			// Создание префаба эффекта;
			effect = Instantiate(effectPrefab) as GameObject;
			param = Useful.getComponentAndCheck<EffectParams>(effect); // В prefab эффекта
			
			// Создание компонента попадания
			effectHit = effect.AddComponent<EffectBase>();
			effectHit.timeDestroy = float.MaxValue;
			effectHit.target = startShip.transform;
			
			effect.transform.parent = node;
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localRotation = Quaternion.identity;		
			// Kept so StopEffect can remove it, and nulled there so a second call skips it.
			effectsDis = effect;
		}
	}
}
