/*
 * Deals damage over time to a target ship on each Tick call, tagging each hit as Normal Dot
 * damage. The amount is a flat Value, a percentage of the target's MaxHP, or superior damage
 * scaled from the ability that caused it.
 */
using System;
using Items;

public class TickEffect : Effect {

	public TickEffect (EffectTypes type, RandomRange value) : base (type, value) {
	}

	public void Tick (CommonContext target, CommonContext sourceContext, object source) {
		switch (Type) {
			case EffectTypes.SuperiorDamage:
				target.Ship.Damage (new AttackResult () {
					Damage = GetCalculatedSuperiorDamage (source).Value,
					DamageKind = AttackResult.DamageKinds.Normal,
					DamageType = DamageType.Dot
				}, sourceContext);
				break;
			case EffectTypes.Damage:
				target.Ship.Damage (new AttackResult () {
					Damage = Value,
					DamageKind = AttackResult.DamageKinds.Normal,
					DamageType = DamageType.Dot
				}, sourceContext);
				break;
			case EffectTypes.DecDurability:
				target.Ship.Damage (new AttackResult () {
					Damage = target.Ship.MaxHP * Value * 0.01f,
					DamageKind = AttackResult.DamageKinds.Normal,
					DamageType = DamageType.Dot
				}, sourceContext);
				break;
			default:
				break;
		}
	}

	public RandomRange GetCalculatedSuperiorDamage (object source) {
		var abillity = source as Ability;
		if (abillity != null) {
			if (abillity is AttackAbility) {
				Gun g = abillity.Context.Ship.ItemsInSlots.Turret;
				// Example: turret Damage 10, 2 shots, AttackPower 100 and Value 50 give 10 * 2 * 1
				// * 0.5 = 10.
				return g.Damage * g.NumShots * abillity.Context.Ship.AttackPower * 0.01f * Value * 0.01f;
			}
			if (abillity is JediAbility) {
				JediAbility jedi = abillity as JediAbility;
				return jedi.I.Damage * jedi.AbilityPower * Value * 0.01f;
			}
		}
		// Any source that is not an AttackAbility or JediAbility, including null, ends here.
		throw new NotSupportedException ();
	}

}
