using UnityEngine;

/// <summary>
///  Эффект для доп. способности Radiation
/// </summary>
public class RadiationDotEffect : MonoBehaviour
{
#region Пул ресурсов
	static GameObject effectPrefab;

	public static void Preload()
	{
		// Loaded once; repeated Preload calls keep the cached prefab.
		if (effectPrefab == null) {
			effectPrefab = Resources.Load("Prefabs/FX/SpaceShip/Impact/FX_ImpactRadiation") as GameObject;
		}	
	}	
#endregion
	VisualShip startShip;

	GameObject effect;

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
		Destroy(effect);
		Destroy(this);
	}

	void createHitEffect(){
		EffectBase effectHit = null;

		// Эффект попадания, который будет висеть определенное время
		// Узлы (Node) эффекта попадания должны быть направлены в мировые координаты, для правильного направления partic Shape,
		// Иначе, если они будут направлены локально для своих узлов, они будут зависить от их родительских узлов
		effect = Instantiate(effectPrefab) as GameObject;
		effectHit = effect.AddComponent<EffectBase>();
		// Lives until StopEffect; no timeout applies.
		effectHit.timeDestroy = float.MaxValue;
		effectHit.target = startShip.transform;
		// Parented with zero local offset and rotation so it sits on the ship's pivot and moves
		// with it.
		effect.transform.parent = startShip.transform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localRotation = Quaternion.identity;
	}
}
