/*
 * Intercepts anti-ship rockets that are aimed at this rocket's owner. Each frame, Update picks the
 * nearest such rocket when the current target is gone or dead. If none remain, the rocket loses
 * its target. Otherwise it detonates once the proximity test against DetonateDistance passes, and
 * Detonate rolls hit and crit before applying damage.
 */
using System.Linq;
using UnityEngine;

public class AntiRocketBattleRocket : BattleRocket
{
	internal AntiShipBattleRocket Target;
	internal override Vector3 TargetPosition
	{
		get
		{
			return this.Target.transform.position;
		}
	}

	internal override Vector3 TargetSpeed
	{
		get
		{
			if (this.Target == null)
			{
				return Vector3.zero;
			}
			return this.Target.currentSpeed;
		}
	}

	public override void Update()
	{
		if (this.isDead)
		{
			return;
		}
		if (this.isLostTarget)
		{
			base.Update();
			return;
		}
		if (this.Target == null || this.Target.isDead)
		{
			// Distance is squared and measured in the x-z plane only, ignoring height. For
			// example, a rocket 3 units away along x and 4 along z scores 25 whatever its y.
			AntiShipBattleRocket antiShipBattleRocket = Useful.MinBy(BattleInstance.S.RocketsInSpace.
				Where((AntiShipBattleRocket a) => a.Target == this.Owner),
				(AntiShipBattleRocket a) =>
			      (new Vector2(a.transform.position.x, a.transform.position.z) 
			       - new Vector2(this.transform.position.x, this.transform.position.z))
			      .sqrMagnitude);
			if (antiShipBattleRocket == null)
			{
				this.LoseTarget();
				base.Update();
				return;
			}
			this.Target = antiShipBattleRocket;
		}
		// The proximity test uses the previous step's position as well as the current one and the
		// target's position, not just the current point.
		if (Useful.IsPointNearSegment(this.transform.position, this.lastStepPosition.Value, this.TargetPosition, this.DetonateDistance))
		{
			this.Detonate(true, Vector3.zero);
			return;
		}
		base.Update();
	}

	public override void Detonate(bool damageTarget, Vector3 intersRelative)
	{
		// Both chances are compared against uniform rolls between 0 and 1. HitChance 0.8 hits
		// about four times in five, and a crit multiplies Damage by CriticalDamageMultiplier. A
		// miss still runs base Detonate.
		if (damageTarget && UnityEngine.Random.value < this.HitChance)
		{
			float num = this.Damage.Value;
			if (UnityEngine.Random.value < this.CritChance)
			{
				num *= BattleSettings.S.CriticalDamageMultiplier;
			}
			this.Target.ReceiveDamage(num);
		}
		base.Detonate(damageTarget, intersRelative);
	}
}
