/*
 * Base for force abilities. Use shows the ability name, then base.Use runs. PlayEffect queues a
 * battle action that the visual effect is given; when it runs, it hits the ship's current target.
 * The damage is scaled by AbilityPower and the ship's ability multiplier and bonus, then the
 * debuff is applied and the ability ends.
 */
using System.Linq;
using UnityEngine;

internal class JediAbility : Ability
{
    /// <summary>
    /// Read from the AbilityPower effect as a percentage and turned into a fraction: 150 gives 1.5.
    /// Single throws unless there is exactly one such effect.
    /// </summary>
    public float AbilityPower;

    public JediAbility(CommonContext ctx, AbilityTypes type, int sublevel) : base(ctx, type, sublevel)
    {
        AbilityPower = I.EffectsWhileUsing.Single(a => a.Type == EffectTypes.AbilityPower).Value * 0.01f;
    }

    public override void Use()
    {
		Context.VisualShip.ShowInScrollCombatText(I.Name, FlyingNumbers.FlyNumberType.DamageNormal, Context.BattleShip);
		base.Use();
    }

    protected override void PlayEffect()
    {
        var battleAction = new BattleActions.ManualAction("Jedi ability effect hit", () =>
		{
			// With no context, ship or target, the ability ends without dealing damage.
			if (Context == null || Context.BattleShip == null || Context.BattleShip.Target == null)
			{
				OnEnded(false);
				return;
			}
			
			OnEffectHit(Context.BattleShip.Target);
		});
        BattleInstance.S.AddBattleAction(battleAction);
        Context.VisualShip.PlayEffectForAbility(this, null, Vector3.zero, battleAction);
    }

    private void OnEffectHit(BattleShip target)
    {
        var damage = target.Ship.Attack(DamageType.JediForce, 1, Context.Ship.GunCriticalHitChance, 
		                                I.Damage.Value*AbilityPower*Context.Ship.AbilityDamageMultiplier + Context.Ship.AbilityDamageBonus,
		                                I, 0, true, true, I.CritRatingMultiplier == 0 ? (float?)null : I.CritRatingMultiplier * 0.01f);
        target.Ship.Damage(damage, Context);

        TryApplyAbilityDebuffOnTarget(target);
        OnEnded(false);
    }
}
