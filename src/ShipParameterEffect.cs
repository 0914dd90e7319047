/*
 * Applies a parsed effect to a ship by adjusting one ship stat chosen by the effect type, reading
 * Value from the range at each use. Percent-style types scale Value by 0.01, so 20 means 20%. Some
 * cases add to a stat and others multiply it, so the order in which several effects are applied to
 * one ship changes the result. Types without a case leave the ship unchanged.
 */
using System;
using UnityEngine;

public class ShipParameterEffect : Effect {

	public ShipParameterEffect (EffectTypes type, RandomRange value) : base (type, value) {
	}

	/// <summary>
	/// Each call builds on the ship's current values rather than setting them, so applying the same
	/// effect twice doubles an additive bonus and compounds a multiplier.
	/// </summary>
	public void Apply (Ship ship) {
		switch (this.Type) {
			case EffectTypes.HyperJump:
				// The int cast truncates toward zero, so a Value of 2.7 adds 2 jump distance; the
				// other int-cast stats behave the same way.
				ship.HyperJumpDistance += (int)this.Value;
				break;
			case EffectTypes.Capacity:
			case EffectTypes.AddCapacity:
				ship.CargoCapacity += (int)this.Value;
				break;
			case EffectTypes.Shield:
				ship.ShieldPower += this.Value;
				break;
			case EffectTypes.ShieldEnergo:
				ship.ShieldGunAbsorbChance += this.Value * 0.01f;
				break;
			case EffectTypes.ShieldRocket:
				ship.ShieldRocketAbsorbChance += this.Value * 0.01f;
				break;
			case EffectTypes.CritRating:
				ship.GunCrit += this.Value;
				break;
			case EffectTypes.Manoeuver:
				ship.Agility += this.Value;
				break;
			case EffectTypes.AttackPower:
				ship.AttackPower += this.Value;
				break;
			case EffectTypes.EcmProb:
				ship.EcmProbability += this.Value;
				break;
			case EffectTypes.DecAbilityEnergy:
				ship.EnergyReturnAfterAbilityUsePercent += this.Value;
				break;
			case EffectTypes.AddAbilityDamage:
				ship.AbilityDamageBonus += this.Value;
				break;
			case EffectTypes.AddAbilityDamagePercent:
				// Multipliers compound: two 10% bonuses give 1.1 * 1.1 = 1.21, not 1.2.
				ship.AbilityDamageMultiplier *= 1 + this.Value * 0.01f;
				break;
			case EffectTypes.AutoGatherMining:
				ship.AutoGatherMining = true;
				break;
			case EffectTypes.AutoGatherFreeSpace:
				ship.AutoGatherFreeSpace = true;
				break;
			case EffectTypes.AutoPickingUp:
				// Turns on both gathering flags at once; no case here ever clears these flags.
				ship.AutoGatherMining = true;
				ship.AutoGatherFreeSpace = true;
				break;
			case EffectTypes.DecManoeuver:
				// Subtraction is floored at 0, while the percent variant below multiplies instead
				// and has no clamp.
				ship.Agility = Math.Max (0, ship.Agility - this.Value);
				break;
			case EffectTypes.DecManoeuverPercent:
				ship.Agility *= 1 - this.Value * 0.01f;
				break;
			case EffectTypes.DecAttackPower:
				ship.AttackPower = Math.Max (25f, ship.AttackPower - this.Value);//Player cannot have AP less than 25
				break;
			case EffectTypes.DecAttackPowerPercent:
				// Example: AttackPower 100 with Value 20 gives 100 * 0.8 = 80; with Value 80 the
				// product is 20, which is raised to the 25 floor.
				ship.AttackPower = Math.Max (25f, ship.AttackPower * (1 - this.Value * 0.01f));//Player cannot have AP less than 25
				break;
			case EffectTypes.AddAttackPowerPercent:
				ship.AttackPower *= 1 + this.Value * 0.01f;
				break;
			case EffectTypes.DecCritRating:
				ship.GunCrit = Math.Max (0f, ship.GunCrit - this.Value);
				break;
			case EffectTypes.DecCritRatingPercent:
				ship.GunCrit *= 1 - this.Value * 0.01f;
				break;
			case EffectTypes.AddCritRatingPercent:
				ship.GunCrit *= 1 + this.Value * 0.01f;
				break;
			case EffectTypes.AddDamage:
				ship.EveryShotDamageBonus += this.Value;
				break;
			case EffectTypes.AddDamagePercent:
				ship.DamageMultiplier *= 1 + this.Value * 0.01f;
				break;
			case EffectTypes.DecHitPercent:
				ship.GunHitChance *= 1 - this.Value * 0.01f;
				break;
			case EffectTypes.DecAbilityDamagePercent:
				ship.MagicDamageMultiplier *= 1 - this.Value * 0.01f;
				break;
			case EffectTypes.ManouerIgnore:
				ship.GunManouerIgnoreBuff = true;
				break;
			case EffectTypes.AddDotSteps:
				ship.DotDurationBonus += (int)this.Value;
				break;
			case EffectTypes.AddDebuffSteps:
				ship.DebuffDurationBonus += (int)this.Value;
				break;
			case EffectTypes.DotProbability:
				ship.DotProbabilityBonus += this.Value * 0.01f;
				break;
			case EffectTypes.DebuffProbability:
				ship.DebuffProbabilityBonus += this.Value * 0.01f;
				break;
			case EffectTypes.AddDurability:
				ship.MaxHP += this.Value;
				break;
			case EffectTypes.AddManoeuver:
				ship.Agility += this.Value;
				break;
			case EffectTypes.AddRegen:
				ship.AfterBattleRegenSpeed += this.Value;
				break;
			case EffectTypes.AddCritRating:
				ship.GunCrit += this.Value;
				break;
			case EffectTypes.AddHyperJump:
				ship.HyperJumpDistance += (int)this.Value;
				break;
			case EffectTypes.AddAttackPower:
				ship.AttackPower += this.Value;
				break;
			case EffectTypes.ReplaceDestabilizationByOverheat:
			case EffectTypes.ReplaceDestabilizationByCavitation:
			case EffectTypes.ReplaceFireByDisruption:
			case EffectTypes.ReplaceFireByRadiation:
				// Stores the effect type itself, so when several replace effects are applied only
				// the last one stays.
				ship.DebuffReplaceEffect = this.Type;
				break;
			case EffectTypes.DiggingPower:
				ship.MiningPower += this.Value * 0.01f;
				break;
			case EffectTypes.DiggingArea:
				ship.MiningAreaMultiplier += this.Value * 0.01f;
				break;
			case EffectTypes.DrillingAccuracy:
				// Subtracts rather than adds, so a positive Value lowers MiningSpeedMultiplier by
				// Value percentage points.
				ship.MiningSpeedMultiplier -= this.Value * 0.01f;
				break;
			case EffectTypes.DecFuelRegenTimePercent:
				ship.FuelRegenTime *= 1 - this.Value * 0.01f;
				break;
			case EffectTypes.DecRegenTimePercent:
				// Divides by the remaining fraction: Value 20 multiplies the speed by 1 / 0.8 =
				// 1.25.
				ship.AfterBattleRegenSpeed *= 1 / (1 - this.Value * 0.01f);
				break;
			case EffectTypes.AddForcedSpeed:
				ship.AfterburnSpeedBonus += this.Value;
				break;
			case EffectTypes.AddAimedShootCritRating:
				ship.AimedShootedCritChanceIncrease += this.Value * 0.01f;
				break;
			case EffectTypes.AddVolleyAttackPower:
				ship.VolleyedAttackPowerMultiplier *= 1 + this.Value * 0.01f;
				break;
			case EffectTypes.StunShip:
				// These two cases set state flags instead of adjusting numbers, and Value is not
				// read.
				ship.IsShipStunned = true;
				break;
			case EffectTypes.ShieldDisable:
				ship.IsShieldEnabled = false;
				break;
			case EffectTypes.AddManoeuverRocket:
				ship.RocketManouverBonus += this.Value;
				break;
		}
	}
}
