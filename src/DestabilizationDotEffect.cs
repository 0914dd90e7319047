using UnityEngine;

/// <summary>
///  Эффект для доп. способности Destabilization
/// </summary>
public class DestabilizationDotEffect : MonoBehaviour
{
#region Пул ресурсов
	static GameObject effectPrefab;

	public static void Preload()
	{
		// Cached after the first load; later Preload calls do nothing.
		if (effectPrefab == null) {
			effectPrefab = Resources.Load("Prefabs/FX/SpaceShip/Impact/FX_ImpactDestabilization") as GameObject;
		}	
	}	
#endregion
	VisualShip startShip;

	GameObject effect;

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
		// Never expires by time; only StopEffect clears it.
		effectHit.timeDestroy = float.MaxValue;
		effectHit.target = startShip.transform;
		// Parented with zero local pose so it rides on the ship's pivot.
		effect.transform.parent = startShip.transform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localRotation = Quaternion.identity;
	}
}
