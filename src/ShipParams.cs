/*
 * Holds per-ship tuning read by other code. Examples are the roll and death-roll speeds, turret
 * angles, weapon scales, collision radius and death effects.
 */
using UnityEngine;

public class ShipParams : MonoBehaviour 
{
	public enum ShipSize
	{
		Small,
		Medium,
		Big,
	}

	public GameObject model;
	public string[] nameHook;
	public Vector2[] BaseAngles;
	public Vector2[] BarrelAngles;
	public float RollSpeed;
	public float RollMaxAngle;
	public float CollisionRadius;
	public float GunScale    = 1.0f;
	public float RocketScale = 1.0f;
	public float TorpedoScale = 1.0f;
	public float TurretScale = 1.0f;
	public GameObject BurnoutHitEffect;
	public float DeathRollSpeed;
	public GameObject BurnDeathEffect;
	public GameObject explosionModel;
	public ShipSize size;
	public GameObject IconForMinimap;
	public GameObject Trail;

	/// <summary>
	/// Copies everything except model, BurnoutHitEffect and Trail. The angle and hook arrays are
	/// assigned by reference, so both components then share the same arrays. BurnDeathEffect and
	/// explosionModel are copied only when explosions is true. Otherwise the target keeps its own.
	/// </summary>
	public void CopyTo(ShipParams other, bool explosions)
	{
		other.BarrelAngles = this.BarrelAngles;
		other.BaseAngles   = this.BaseAngles;
		other.nameHook     = this.nameHook;
		other.RollSpeed = this.RollSpeed;
		other.RollMaxAngle = this.RollMaxAngle;
		other.CollisionRadius = this.CollisionRadius;
		other.GunScale = GunScale;
		other.RocketScale = RocketScale;
		other.TorpedoScale = TorpedoScale;
		other.TurretScale = TurretScale;
		other.DeathRollSpeed = this.DeathRollSpeed;
		if (explosions)
		{
			other.BurnDeathEffect = this.BurnDeathEffect;
			other.explosionModel  = this.explosionModel;
		}
		other.size = this.size;
		other.IconForMinimap = IconForMinimap;
	}
}
