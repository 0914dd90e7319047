/*
 * Plays a projectile ability: a muzzle effect attached to the shooter, and a trace that flies from
 * the shooter to the target and runs the caller's hit action when it arrives. PlayEffect records
 * the shooter, the target and the ability type, then looks up the ability's combo sound info. It
 * then builds the muzzle effect and the trace. The Retaliation type swaps in the larger trace and
 * impact prefabs. Preload must fill the static prefabs before the first PlayEffect.
 */
using UnityEngine;
using System.Linq;
//------------------------------------------------------------------------------------
public class BurnoutEffect : MonoBehaviour {
	static GameObject effectPrefabFire;
    static GameObject effectPrefabTrace;
    static GameObject effectPrefabTraceBig;
    static GameObject effectPrefabHit;
    static GameObject effectPrefabHitBig;

    ComboEffectInfo comboInfo; 
	GameObject targetObject;
	GameObject startObject;

    AbilityTypes type;

#region Пул ресурсов
	public static void Preload(){

		effectPrefabFire = Resources.Load("Prefabs/FX/Ability/Burnout/FX_Abi_Burnout_Fire") as GameObject;
		effectPrefabTrace = Resources.Load("Prefabs/FX/Ability/Burnout/FX_Abi_Burnout_Trac") as GameObject;
        effectPrefabTraceBig = Resources.Load("Prefabs/FX/Ability/Burnout/FX_Abi_BurnoutBig_Trac") as GameObject;
        effectPrefabHit = Resources.Load("Prefabs/FX/Ability/Burnout/FX_Abi_Burnout_Hit") as GameObject; 
        effectPrefabHitBig = Resources.Load("Prefabs/FX/Ability/Burnout/FX_Abi_BurnoutBig_Hit") as GameObject; 
	}
#endregion

	//------------------------------------------------------------------------------------
	// Use this for initialization
	void Start () {
	}
	// Update is called once per frame
	void Update () {

	}
	//------------------------------------------------------------------------------------
	/// <summary>
	/// Запустить эффект выстрела из старта в цель
	/// </summary>
	public void PlayEffect(GameObject start, GameObject target, AbilityStaticInfo ability, BattleActions.ManualAction onHit){
		type = ability.Type;
        targetObject = target;
		startObject = start;

		// Single throws if the combo effects hold no entry for this ability ID, or more than one.
		comboInfo = Data.EditorParsedData.S.ComboEffects.Values.Single(a=>a.AbilityID == ability.ID);

		createShootEffect(effectPrefabFire);

        if (type == AbilityTypes.Retaliation)
        {
            createTraceEffect(effectPrefabTraceBig, onHit);
        }
        else
        {
            createTraceEffect(effectPrefabTrace, onHit);
        }       
	}

	void createShootEffect(GameObject prefab){
		// Выстрел
		GameObject effect = Instantiate(prefab) as GameObject;
		effect.transform.parent = startObject.transform;
		effect.transform.localPosition = Vector3.zero;

		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);
		// If the instance has no EffectParams, the lifetime stays 0, so the muzzle effect's
		// destroy time is the current SpaceTime.time.
		float timeEnd = 0;
		if (param != null){
			timeEnd = param.shootEffectValue;
		}
		EffectBase effectTrace = effect.AddComponent<EffectBase>();
		effectTrace.timeDestroy = timeEnd + SpaceTime.time;
		effectTrace.target = targetObject.transform;
		effectTrace.clip = comboInfo.AttackSoundClip;
		// Первоначальная ориентация эффекта
		effect.transform.LookAt(targetObject.transform);
		effect.transform.Rotate(Vector3.up, 90f);
		effect.transform.Rotate(Vector3.right, 90f);
	}

    void createTraceEffect(GameObject prefab, BattleActions.ManualAction onHit)
    {
		GameObject effect = Instantiate(prefab) as GameObject;
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);
        // 150 is the flight speed used when the prefab carries no EffectParams.
        float speed = 150f;
		if (param != null){
			speed = param.traceOrTrailEffectValue;
        }
        EffectTrace eTrace = effect.AddComponent<EffectTrace>();
        eTrace.target = targetObject.transform;
    
		eTrace.speed = speed;
		// The direction is fixed at launch from the two current positions. For example, start
		// (0,0,0) and target (0,0,10) give (0,0,1).
		eTrace.speedVec = (targetObject.transform.position - startObject.transform.position).normalized;

        // BurnoutBig иначе эффект просто прилетает в цель и висит там какое-то время
        if (type == AbilityTypes.Retaliation)
        {
            eTrace.effHit = effectPrefabHitBig;
			// For Retaliation, the big impact is also kept unparented, as setParentOnHitEffect is
			// false.
			eTrace.setParentOnHitEffect = false;
        }
        else
        {
            eTrace.effHit = effectPrefabHit;
        }

        
        eTrace.prevPosition = startObject.transform.position;
		// No time limit is set here; the trace's end is left to EffectTrace, which holds the
		// target, the impact prefab and the hit action.
		eTrace.timeDestroy = float.MaxValue;
		eTrace.clip = comboInfo.HitSoundClip;
		// The lambda defers onHit.Exec until EffectTrace invokes hitAction.
		eTrace.hitAction = ()=>onHit.Exec();

		effect.transform.position = startObject.transform.position;
		// Using the negated camera forward as the up hint turns the effect's up axis toward the
		// camera.
		effect.transform.LookAt(targetObject.transform, -Camera.main.transform.forward);
 		effect.transform.Rotate(Vector3.up, -90f);
		effect.transform.Rotate(Vector3.right, 90f);
    }
    
	//------------------------------------------------------------------------------------
} 
