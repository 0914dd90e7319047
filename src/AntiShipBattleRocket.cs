/*
 * Flies a rocket at a ship, with the attack outcome decided before impact. CalcAttackResult asks
 * the target Ship for the result and stores it in AttackResult. Update then reads that result each
 * frame: a shield absorb detonates on contact with the target's shield ellipsoid, and any other
 * result detonates near the target's position. Detonate applies the stored result and rolls buffs
 * unless the attack was dodged or absorbed. It then removes the rocket from RocketsInSpace and
 * marks its ActionToken for deletion, so CalcAttackResult and ActionToken must be set before
 * Update or Detonate run.
 */
using Data;
using UnityEngine;

public class AntiShipBattleRocket : BattleRocket
{
	internal BattleShip Target;
	internal override Vector3 TargetPosition
	{
		get
		{
			return this.Target.transform.position;
		}
	}

	internal BattleActions.TokenAction ActionToken
	{
		get;
		set;
	}

	internal override Vector3 TargetSpeed
	{
		get
		{
			if (this.Target == null)
			{
				return Vector3.zero;
			}
			return this.Target.Speed;
		}
	}
	public float AlphaEnergyAddMultiplier
	{
		get;
		set;
	}

	public Item.BuffControl[] InflictsBuffs
	{
		get;
		set;
	}

	public CommonContext SourceContext
	{
		get;
		set;
	}
	public AttackResult AttackResult
	{
		get;
		set;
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
		if (Useful.IsNullOrDead(this.Target))
		{
			this.LoseTarget();
			base.Update();
			return;
		}
		Vector3 intersRelative = Vector3.zero;
		// Only absorbed attacks stop at the shield surface. The intersection point written into
		// intersRelative is passed on to Detonate.
		if (this.AttackResult.DamageKind == AttackResult.DamageKinds.ShieldAbsorb && this.ShouldDetonateOnShield(ref intersRelative))
		{
			this.Detonate(true, intersRelative);
			return;
		}
		if (Useful.IsPointNearSegment(this.transform.position, this.lastStepPosition, this.TargetPosition, this.DetonateDistance))
		{
			this.Detonate(true, Vector3.zero);
			return;
		}
		base.Update();
	}
	/// <summary>
	/// Casts a ray from the rocket toward the target's centre against the shield ellipsoid. The
	/// ellipsoid is oriented by the ship's rotation combined with ShieldEllipseRotationAngles. A
	/// hit means the rocket is still outside, so the method returns false.
	/// </summary>
	public bool ShouldDetonateOnShield(ref Vector3 intersRelative)
	{
		// If the ray from the rocket misses the ellipsoid, the rocket is taken to be inside the
		// shield. The ray is cast again from a point one unit past the largest axis, so it finds the
		// contact point.
		if (!Useful.RayEllipsoidNearestIntersection(
			this.Target.transform.position,
			this.Target.Context.VisualShip.ShieldEllipseAxes.x,
			this.Target.Context.VisualShip.ShieldEllipseAxes.y,
			this.Target.Context.VisualShip.ShieldEllipseAxes.z,
			this.Target.transform.rotation * Quaternion.Euler(this.Target.Context.VisualShip.ShieldEllipseRotationAngles),
			this.transform.position, (this.Target.transform.position - this.transform.position).normalized, ref intersRelative).HasValue)
		{
			// The start point lies on the line from the centre through the rocket. For example,
			// axes (20, 10, 30) put it 31 units from the centre.
			Vector3 vector = this.Target.transform.position + 
				(this.transform.position - this.Target.transform.position)
					.normalized * (Mathf.Max(this.Target.Context.VisualShip.ShieldEllipseAxes.x, this.Target.Context.VisualShip.ShieldEllipseAxes.y, this.Target.Context.VisualShip.ShieldEllipseAxes.z) + 1f);
			Useful.RayEllipsoidNearestIntersection(
				this.Target.transform.position, this.Target.Context.VisualShip.ShieldEllipseAxes.x,
				this.Target.Context.VisualShip.ShieldEllipseAxes.y,
				this.Target.Context.VisualShip.ShieldEllipseAxes.z,
				this.Target.transform.rotation * Quaternion.Euler(this.Target.Context.VisualShip.ShieldEllipseRotationAngles),
				vector, (this.Target.transform.position - this.transform.position).normalized, ref intersRelative);
			// The second cast's result is not checked; contact is reported either way.
			return true;
		}
		return false;
	}
	/// <summary>
	/// The outcome is computed once, when this is called. Detonate applies the stored result
	/// without rolling again.
	/// </summary>
	public void CalcAttackResult()
	{
		Ship ship = this.Target.Ship;
		float alpha = this.AlphaEnergyAddMultiplier;
		this.AttackResult = ship.Attack(DamageType.Rocket, this.HitChance, this.CritChance, 
			this.Damage.Value, null, alpha, this.AlwaysHits, this.IsIgnoringShield, null, null);
	}
	public override void Detonate(bool damageTarget, Vector3 intersRelative)
	{
		if (damageTarget)
		{
			this.Target.Ship.Damage(this.AttackResult, this.SourceContext);
			// Each BuffControl rolls once, and on success all of its BuffIDs are applied.
			// Probability 0.5 applies every buff of that control or none, and the <= test makes
			// Probability 1 always apply.
			if (this.InflictsBuffs != null && this.AttackResult.DamageKind != AttackResult.DamageKinds.Dodge
			    && this.AttackResult.DamageKind != AttackResult.DamageKinds.ShieldAbsorb)
			{
				foreach (Item.BuffControl buffControl in this.InflictsBuffs)
				{
					if (!buffControl.IsRemove && UnityEngine.Random.value <= buffControl.Probability)
					{
						foreach (int num in buffControl.BuffIDs)
						{
							// BuffIDs index EditorParsedData.S.Buffs. Each buff is parsed afresh
							// with the target and source contexts and this rocket.
							Buff buff = Buff.Parse(this.Target.Context, this.SourceContext, this, EditorParsedData.S.Buffs[num]);
							this.Target.Buffs.ApplyBuff(buff);
						}
					}
				}
			}
		}
		base.Detonate(damageTarget, intersRelative);
		// After removal, interceptors scanning RocketsInSpace can no longer pick this rocket.
		BattleInstance.S.RocketsInSpace.Remove(this);
		this.ActionToken.IsMarkedForDeletion = true;
	}
}
