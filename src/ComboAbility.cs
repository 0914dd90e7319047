/// <summary>
/// Fires the turret once, using the ability's always-hit, shield-ignore and fixed-crit settings. It
/// then resets the ship's combo state and applies the debuff if the shot hits.
/// </summary>
internal class ComboAbility : Ability
{
    public ComboAbility(CommonContext ctx, AbilityTypes type, int sublevel) : base(ctx, type, sublevel) { }

    public override void Use()
    {
        base.Use();

        Items.Gun weapon = Context.Ship.ItemsInSlots.Turret;
        if (weapon == null)
        {
            return;
        }

        Context.VisualShip.ShowInScrollCombatText(I.Name, FlyingNumbers.FlyNumberType.DamageNormal, Context.BattleShip);
        weapon.Fire(1, this, I.WeaponDamageRange, I.CritRatingMultiplier, I.IsAlwaysHits, I.IsIgnoringShield, I.FixedCritRating);

        // The reset runs only when a turret exists, because the early return above skips it.
        Context.BattleShip.ComboProgress = 0;
        Context.BattleShip.ComboFinishAbility = null;
        Context.BattleShip.IsComboCompleted = false;

        if (Context is PlayerContext)
        {
            // Only a player caster refreshes the combo display.
            BattleModeController.Instance.UpdateCombo();
        }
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
