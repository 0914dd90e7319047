/*
 * A force ability that strikes the caster's target and then jumps to the nearest opposing ship not
 * yet hit, for at most numTargets hits. A single battle action resolves every hit in order and
 * then ends the ability once. The visual effect receives the caster followed by the chain of
 * targets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

internal class ChainLightningAbility : JediAbility
{
	/// <summary>
	/// Read from the NumTarget effect; Single throws unless there is exactly one.
	/// </summary>
	private int numTargets;

	public ChainLightningAbility(CommonContext ctx, AbilityTypes type, int subLevel) : base(ctx, type, subLevel)
	{
		numTargets = (int)I.EffectsWhileUsing.Single(a => a.Type == EffectTypes.NumTarget).Value;
	}

	/// <summary>
	/// Searches the side opposite the context's (a player caster searches the enemy ships) and
	/// compares squared distances. It skips the origin ship and the except list, and returns null
	/// when no candidate is left.
	/// </summary>
	BattleShip GetNearestEnemyShip(BattleShip ship, List<BattleShip> except)
	{
		var best = (BattleShip)null;
		var bestDistance = 0.0f;
		var ships = Context is PlayerContext ? BattleInstance.S.EnemyShips : BattleInstance.S.PlayerShips;
		for (int i = 0; i < ships.size; ++i)
		{
			var auxShip = ships.buffer[i];
			if (auxShip == ship || except.Contains(auxShip))
				continue;
			var distance = (auxShip.Position - ship.Position).sqrMagnitude;
			if (best == null || distance < bestDistance)
			{
				best = auxShip;
				bestDistance = distance;
			}
		}
		return best;
	}

	protected override void PlayEffect()
	{
		// Index 0 holds the caster, so the effect path starts at it; Skip(1) below keeps the
		// caster out of the hits.
		List<BattleShip> listTargets = new List<BattleShip>();
		listTargets.Add(Context.BattleShip);
		var cursor  = Context.BattleShip.Target;
		var usedTarget = new List<BattleShip>(); // Ensures that a ship won't be repeated! Just in case...
		// With numTargets 3, target A, and nearest ships B then C, the list becomes [caster, A, B,
		// C]. The next lookup after C is still made but never added.
		for (int i = 0; i < numTargets; ++i)
		{
			usedTarget.Add(cursor);
			listTargets.Add(cursor);
			cursor = GetNearestEnemyShip(cursor, usedTarget);
			if (cursor == null) // If we've run out of ships, break.
				break;
		}
	
		var battleAction = new BattleActions.ManualAction("Chain lightning hit", () =>
		{
			foreach (var target in listTargets.Skip(1))
			{
				OnEffectHit(target);
			}
			// Called once, after every target has been hit.
			OnEnded(false);
		});
		BattleInstance.S.AddBattleAction(battleAction);
		Context.VisualShip.PlayEffectForAbility(this, listTargets.Select(a => a.gameObject).ToList(), Vector3.zero, battleAction);

	}

	private void OnEffectHit(BattleShip target)
	{
		var damage = target.Ship.Attack(DamageType.JediForce, 1, Context.Ship.GunCriticalHitChance, 
		                                I.Damage.Value*AbilityPower*Context.Ship.AbilityDamageMultiplier + Context.Ship.AbilityDamageBonus,
		                                I, 0, true, true, I.CritRatingMultiplier == 0 ? (float?)null : I.CritRatingMultiplier * 0.01f);
		target.Ship.Damage(damage, Context);

		TryApplyAbilityDebuffOnTarget(target);
	}
}
