/*
 * Fires the ship's turret once, using the ability's weapon damage range and crit multiplier, and
 * applies the ability's debuff to the target if the shot hits.
 */
using UnityEngine;

internal class AttackAbility : Ability
{
    public AttackAbility(CommonContext ctx, AbilityTypes type, int sublevel) : base(ctx, type, sublevel) { }

    public override void Use()
    {
        base.Use();

        Items.Gun weapon = Context.Ship.ItemsInSlots.Turret;
        // With no turret, base.Use has already run but no shot is fired.
        if (weapon == null)
        {
            return;
        }

        Context.VisualShip.ShowInScrollCombatText(I.Name, FlyingNumbers.FlyNumberType.DamageNormal, Context.BattleShip);
        // The arguments that ComboAbility takes from IsAlwaysHits, IsIgnoringShield and
        // FixedCritRating come here from the ship's GunManouerIgnoreBuff, false and null.
        weapon.Fire(1, this, I.WeaponDamageRange, I.CritRatingMultiplier, Context.Ship.GunManouerIgnoreBuff, false, null);
    }

    public override void OnEnded(bool isMissed)
    {
        if (!isMissed)
        {
            TryApplyAbilityDebuffOnTarget(target);
        }

        base.OnEnded(isMissed);
    }
}
