using UnityEngine;

public class CripplingDotEffect : MonoBehaviour
{
#region Пул ресурсов
	static GameObject effectPrefabHit; 

	public static void Preload()
	{
	}	
#endregion
	GameObject startObject;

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
	/// <param name="start"> Объект, который вызвал проигрывание эффекта</param>
	public void PlayEffect(GameObject start, GameObject prefabEffect){
		// The prefab is passed in by the caller and stored in a static, so the most recent call
		// wins for every instance.
		effectPrefabHit = prefabEffect;
		startObject = start;
		createHitEffect();
	}

	public void StopEffect()
	{
		Destroy(effect);
		Destroy(this);
	}

	void createHitEffect(){
		effect = Instantiate(effectPrefabHit) as GameObject;
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);

		EffectBase effectHit = effect.AddComponent<EffectBase>();
		// Persists until StopEffect removes it.
		effectHit.timeDestroy = float.MaxValue;
		effectHit.target = startObject.transform;
		
		effect.transform.parent = startObject.transform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localRotation = Quaternion.identity;
	}
}
