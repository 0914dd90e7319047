/*
 * Shows a burning state on a ship until it is stopped: one fire effect on each damage engine hook,
 * plus one smoke effect on the ship root. Preload loads each prefab only while it is still null.
 * Every effect gets an EffectBase with destroy time float.MaxValue. So the effects last until
 * StopEffect destroys them, then this component.
 */
using UnityEngine;

/// <summary>
///  Эффект для доп. способности Burn
/// </summary>
public class FireDotEffect : MonoBehaviour
{
#region Пул ресурсов
	static GameObject effectPrefabFire;
	static GameObject effectPrefabSmoke;

	public static void Preload()
	{
		if (effectPrefabFire == null) {
			effectPrefabFire = Resources.Load("Prefabs/FX/SpaceShip/Impact/FX_ImpactFire") as GameObject;
		}	
		if (effectPrefabSmoke == null) {
			effectPrefabSmoke = Resources.Load("Prefabs/FX/SpaceShip/Impact/FX_ImpactFireSmoke") as GameObject;
		}
	}	
#endregion
	VisualShip startShip;

	GameObject[] effectFire;
	GameObject effectSmoke;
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
		if (effectFire != null)
		{
			for(int i=0; i<effectFire.Length; i++){
				Destroy(effectFire[i]);
			}
			// Nulling the array means a later StopEffect call skips the loop.
			effectFire = null;
		}
		
		Destroy(effectSmoke);
		Destroy(this);
	}

	void createHitEffect(){
		GameObject effect = null;
		EffectParams param = null;
		EffectBase effectHit = null;;

		// With no hooks, effectFire stays null and only the smoke is created. With 3 hooks, the
		// array holds 3 fires in hook order.
		int cnt = startShip.listDamageEngineHooks.Count;
		if (cnt>0)
		{
			effectFire = new GameObject[cnt];
			for(int i=0; i<cnt; i++)
			{
				Transform node = startShip.listDamageEngineHooks[i];
				effect = Instantiate(effectPrefabFire) as GameObject;
				param = Useful.getComponentAndCheck<EffectParams>(effect);
				effectHit = effect.AddComponent<EffectBase>();
				effectHit.timeDestroy = float.MaxValue;
				effectHit.target = startShip.transform;
				effect.transform.parent = node;
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localRotation = Quaternion.identity;		
				effectFire[i] = effect;
			}
		}

		// Дым
		effectSmoke = Instantiate(effectPrefabSmoke) as GameObject;
		param = Useful.getComponentAndCheck<EffectParams>(effectSmoke);
		effectHit = effectSmoke.AddComponent<EffectBase>();
		effectHit.timeDestroy = float.MaxValue;
		effectHit.target = startShip.transform;
		// The smoke is parented to the ship root, not a hook, so it is created even when the ship
		// has no hooks.
		effectSmoke.transform.parent = startShip.transform;
		effectSmoke.transform.localPosition = Vector3.zero;
		effectSmoke.transform.localRotation = Quaternion.identity;	
	}
}
