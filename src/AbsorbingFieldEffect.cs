/*
 * Shows an effect on a ship's shield: PlayEffect instantiates the prefab that Preload stored in a
 * shared static and parents it to the shield transform with zero offset, unit scale and no
 * rotation. StopEffect destroys the effect and this component.
 */
using UnityEngine;

/// <summary>
///  Эффект для способности Absorbing Field
/// </summary>
public class AbsorbingFieldEffect : MonoBehaviour
{
	const string nameEffect = "Prefabs/FX/Ability/AbsorbingField/FX_Abi_AbsorbingField";
#region Пул ресурсов
	static GameObject prefabEffect;

	public static void Preload()
	{
		// Preload must run before PlayEffect, because Release sets the shared prefab back to null.
		prefabEffect = PrefabCache.Load(nameEffect);
	}

	public static void Release()
	{
		prefabEffect = null;
	}
#endregion
	GameObject effect;

	/// <summary>
	///  Проиграть эффект
	/// </summary>
	public void PlayEffect(VisualShip visualShip)
	{
		effect = Instantiate(prefabEffect) as GameObject;
		effect.transform.parent = visualShip.ShieldTransform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localScale = Vector3.one;
		effect.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	///  Остановить эффект
	/// </summary>
	public void StopEffect()
	{
		Destroy(effect);
		Destroy(this);
	}
}
