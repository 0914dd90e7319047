using UnityEngine;
using System.Linq;

/// <summary>
///  Эффект для способностей Telekinetic Throw, Ravage и Shock Wave: a burst at the shooter, a
///  projectile thrown at the target and a hit effect where it lands.
/// </summary>
public class TelekinesisEffect : MonoBehaviour
{
	static GameObject effectPrefabFire;
	static GameObject effectPrefabTrace;
	static GameObject effectPrefabHit;

	ComboEffectInfo comboInfo;
	GameObject targetObject;
	GameObject startObject;

#region Пул ресурсов
	public static void Preload()
	{
		effectPrefabFire = PrefabCache.Load("Prefabs/FX/Ability/Telekinesis/FX_Abi_Telekinesis_Fire");
		effectPrefabTrace = PrefabCache.Load("Prefabs/FX/Ability/Telekinesis/FX_Abi_Telekinesis_Trac");
		effectPrefabHit = PrefabCache.Load("Prefabs/FX/Ability/Telekinesis/FX_Abi_Telekinesis_Hit");
	}
#endregion

	/// <summary>
	/// Запустить эффект броска из старта в цель; onHit runs when the projectile reaches the target.
	/// </summary>
	public void PlayEffect(GameObject start, GameObject target, AbilityStaticInfo ability, BattleActions.ManualAction onHit)
	{
		targetObject = target;
		startObject = start;
		comboInfo = Data.EditorParsedData.S.ComboEffects.Values.Single(a => a.AbilityID == ability.ID);

		createShootEffect();
		createTraceEffect(onHit);
	}

	void createShootEffect()
	{
		GameObject effect = Instantiate(effectPrefabFire) as GameObject;
		effect.transform.parent = startObject.transform;
		effect.transform.localPosition = Vector3.zero;

		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);
		float timeEnd = 0;
		if (param != null)
		{
			timeEnd = param.shootEffectValue;
		}
		EffectBase effectBase = effect.AddComponent<EffectBase>();
		effectBase.timeDestroy = timeEnd + SpaceTime.time;
		effectBase.target = targetObject.transform;
		effectBase.clip = comboInfo.AttackSoundClip;
		effect.transform.LookAt(targetObject.transform);
		effect.transform.Rotate(Vector3.up, 90f);
		effect.transform.Rotate(Vector3.right, 90f);
	}

	void createTraceEffect(BattleActions.ManualAction onHit)
	{
		GameObject effect = Instantiate(effectPrefabTrace) as GameObject;
		EffectParams param = Useful.getComponentAndCheck<EffectParams>(effect);
		// Default speed 150 when the prefab has no EffectParams, as for the other thrown effects.
		float speed = 150f;
		if (param != null)
		{
			speed = param.traceOrTrailEffectValue;
		}
		EffectTrace eTrace = effect.AddComponent<EffectTrace>();
		eTrace.target = targetObject.transform;
		eTrace.speed = speed;
		eTrace.speedVec = (targetObject.transform.position - startObject.transform.position).normalized;
		eTrace.effHit = effectPrefabHit;
		eTrace.prevPosition = startObject.transform.position;
		// Ends only on reaching the target, where hitAction fires.
		eTrace.timeDestroy = float.MaxValue;
		eTrace.clip = comboInfo.HitSoundClip;
		eTrace.hitAction = () => onHit.Exec();

		effect.transform.position = startObject.transform.position;
		effect.transform.LookAt(targetObject.transform, -Camera.main.transform.forward);
		effect.transform.Rotate(Vector3.up, -90f);
		effect.transform.Rotate(Vector3.right, 90f);
	}
}
