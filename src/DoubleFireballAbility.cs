/*
 * A force ability that makes two half-damage hits on the caster's current target, 0.2 seconds
 * apart. It applies the debuff and ends the ability after the second hit.
 */
using UnityEngine;

internal class DoubleFireballAbility : JediAbility
{
	const int numEffects = 2;

	/// <summary>
	/// Counts the hits that have landed. It is reset at the start of each PlayEffect, so
	/// OnEffectHit ends the ability when it reaches numEffects.
	/// </summary>
	private int counter;
	
	public DoubleFireballAbility(CommonContext ctx, AbilityTypes type, int subLevel) : base(ctx, type, subLevel)
	{
	
	}

	protected override void PlayEffect()
	{
		counter = 0;
		// Repeats numEffects times: each round queues a battle action, plays the effect for it,
		// then waits 0.2 seconds. A round does nothing once BattleInstance.S is null.
		new Async().Repeat(()=> new Async().Do(()=>
		                                       {
			if (BattleInstance.S == null)
				return;
			var battleAction = new BattleActions.ManualAction("Double fireball hit", () => 
			                                                  {
			    OnEffectHit(Context.BattleShip.Target);
			});
			BattleInstance.S.AddBattleAction(battleAction);
			Context.VisualShip.PlayEffectForAbility(this, null, Vector3.zero, battleAction); 
		}).Wait(0.2f), numEffects).Run();
		
       
    }

    private void OnEffectHit(BattleShip target)
    {
        // A missing or dead target ends the ability at once, without waiting for the other hit.
        if (target.IsNullOrDead())
        {
           	OnEnded(false);
			return;
        }
		var damage = target.Ship.Attack(DamageType.JediForce, 1, Context.Ship.GunCriticalHitChance, 
                                                (I.Damage.Value * AbilityPower * Context.Ship.AbilityDamageMultiplier + Context.Ship.AbilityDamageBonus) / 2f,
		                                I, 0, true, true, I.CritRatingMultiplier == 0 ? (float?)null : I.CritRatingMultiplier * 0.01f);
		target.Ship.Damage(damage, Context); 
		counter++;
		if (counter == numEffects)
		{
			TryApplyAbilityDebuffOnTarget(target);
			OnEnded(false);
		}
       
    }
}
