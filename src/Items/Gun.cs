/*
 * Loads a ship gun's type, firing intervals and hit-related effects from editor JSON, and resolves
 * one firing of the gun in battle. Fire works out every shot's outcome up front through the target
 * ship's Attack. A battle action then applies the stored results in order while the visual ship
 * plays the shots. When that action is deleted, the ability learns whether all shots missed.
 * Finally the battle ship's combo sequence is advanced, reset or generated.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System;

namespace Items {
	/// <summary>
	/// Turret or gun is a weapon of a ship.
	/// </summary>
	
	public class Gun : TurretLikeItem, IHasDamage {
		[Stat("damage")] public RandomRange Damage { get; private set; }
		[Stat("numberOfShoots")] public int NumShots { get; private set; }
		public float HitChance { get { return 1; } }
		public float AverageTotalDamage { get { return Damage.Average * NumShots; } }
		public GunClass Class { get; private set; }
		public float ShootInterval { get; private set; }
		public float VolleyInterval { get; private set; }

		public bool AlwaysHits { get; private set; }

		public float? PercentFromLeftHPDamage { get; private set; }

		public override void LoadFromEditorData(JToken t) {
			base.LoadFromEditorData(t);

			Class = Useful.EnumParse<GunClass>(t["type"].Value<string>());
			// shootingInterval is read as a two-element array of shot interval then volley
			// interval; without the array the defaults 0.3 and 0.05 are used.
			var arr = t["stats"]["shootingInterval"] as JArray;
			if(arr != null) {
				ShootInterval = arr[0].Value<float>();
				VolleyInterval = arr[1].Value<float>();
			} else {
				ShootInterval = 0.3f;
				VolleyInterval = 0.05f;
			}

			AlwaysHits = Effects.Any(a => a.Type == EffectTypes.WeaponAlwaysHits);
			var ef = Effects.FirstOrDefault(a => a.Type == EffectTypes.DamagePercent);
			// The effect value is a percent, so 25 becomes 0.25; null means the gun carries no
			// such effect.
			PercentFromLeftHPDamage = ef == null ? (float?)null : (ef.Value * 0.01f);
		}	
		
		public void Fire(float dmgMultiplier, Ability ability, RandomRange damageRange = null, float critMultiplier = 0, bool cannotMiss = false, bool bypassesShield = false, float? critRating = null) {
			// Volley abilities fire with no pause between volleys; an ability that overrides
			// intervals replaces both values just below.
			float volleyInterval = (ability.I.Type == AbilityTypes.VolleyRed || ability.I.Type == AbilityTypes.VolleyGreen || ability.I.Type == AbilityTypes.VolleyBlue || ability.I.Type == AbilityTypes.VolleyTutorial) ? 0 : VolleyInterval;

			float shootInterval = ShootInterval;
			if (ability.I.OverridesIntervals) {
				volleyInterval = ability.I.VolleyInterval;
				shootInterval = ability.I.ShootInterval;
			}

		 
			
			if(AlwaysHits || (Context is PlayerContext && PlayerContext.S.IsPlayerCannotMiss)) {
				cannotMiss = true;
			}

			// The shot count comes from the ability, not from the gun's NumShots; modifier spreads
			// damage so 5 shots give 1x each and 2 shots give 2.5x each.
			var numShots = ability.I.NumShots;
			float modifier = 5f / numShots;
			var ourShip = Context.Ship;
			var target = Context.BattleShip.Target;
			
			var isDrone = Context.BattleShip.IsDrone;


			float attackPowerMultiplier = ourShip.AttackPowerMultiplier;
			if (!isDrone && (ability.I.Type == AbilityTypes.VolleyBlue || ability.I.Type == AbilityTypes.VolleyGreen || ability.I.Type == AbilityTypes.VolleyRed || ability.I.Type == AbilityTypes.VolleyTutorial)) {
				attackPowerMultiplier *= target.Ship.VolleyedAttackPowerMultiplier;
			}

			
			var damage = Damage * dmgMultiplier * modifier * attackPowerMultiplier * ourShip.DamageMultiplier + ourShip.EveryShotDamageBonus;
			if(damageRange != null) {
				// damageRange holds percents of the scaled span: for damage 10 to 20 and a range
				// of 20 to 80, the span of 10 narrows the damage to 12 to 18.
				var realTotalDamageRange = damage.Max - damage.Min;
				damage = new RandomRange(damage.Min + realTotalDamageRange * damageRange.Min * 0.01f,
					damage.Max - realTotalDamageRange * (1f - damageRange.Max * 0.01f));
			}
			
			var dmgType = DamageType.Gun;
			// A supplied crit rating is converted from points to a 0..1 chance through
			// CritPointsPerPercent; otherwise the ship's gun crit chance is used.
			float critChance = !critRating.HasValue ? ourShip.GunCriticalHitChance : critRating.Value / BattleSettings.S.CritPointsPerPercent * 0.01f;
			if (!isDrone && (ability.I.Type == AbilityTypes.AimedShootBlue || ability.I.Type == AbilityTypes.AimedShootGreen || ability.I.Type == AbilityTypes.AimedShootRed || ability.I.Type == AbilityTypes.AimedShootTutorial)) {
				critChance += target.Ship.AimedShootedCritChanceIncrease;
			}
			
			// ToArray fixes all outcomes now, each shot weighted 1/numShots; every run of the hit
			// callback below applies the next result through index.
			var precalcResults = Enumerable.Range(0, numShots).Select(a => target.Ship.Attack(dmgType,
				HitChance * ourShip.GunHitChance,
				critChance,
				damage.Value,
				ability.I,
				1f / numShots,
				cannotMiss,
				bypassesShield,
				critMultiplier == 0 ? (float?) null : critMultiplier * 0.01f,
				PercentFromLeftHPDamage)
			).ToArray();
			// A shot counts as missed when it is dodged or absorbed by the shield; this flag
			// drives both ability.OnEnded and combo progress.
			var isAllMissed = precalcResults.All(a => a.DamageKind == AttackResult.DamageKinds.Dodge || a.DamageKind == AttackResult.DamageKinds.ShieldAbsorb);
			
			var index = 0;
			var act = new BattleActions.ManualAction("Gun effect hit", () => {
				target.Ship.Damage(precalcResults[index++], Context);
			});

			var intervalStuff = shootInterval;
			
			BattleInstance.S.AddBattleAction(act);
			new Async().Wait(() => act.IsMarkedForDeletion == true).Do(() => ability.OnEnded(isAllMissed)).Run();
			var turnOff = precalcResults.Select(ar => ar.DamageKind == AttackResult.DamageKinds.ShieldAbsorb).ToArray();
			Context.VisualShip.ShootTarget(Context.BattleShip.Target, 0, false, turnOff, act, numShots, intervalStuff, volleyInterval, ability.I, Class);

			// With a combo in play, a non-combo ability that differs from the expected step resets
			// progress once at least one step was made. A matching ability advances progress only
			// if some shot landed, and reaching the list length marks the combo complete. Without
			// a combo, one is generated from this ability.
			if (Context.BattleShip.ComboFinishAbility != null) {
				var bship = Context.BattleShip;
				var isCombo = ability is ComboAbility;
				if (!isCombo && !bship.IsComboCompleted) {
					if (bship.ComboProgress > 0 && ability.I.Type != bship.CurrentCombo[bship.ComboProgress]) {
						// missed ability
						bship.ComboProgress = 0;
						bship.ComboFinishAbility = null;
						bship.IsComboCompleted = false;
						if (Context is PlayerContext) BattleModeController.Instance.UpdateCombo();
					} else if (!isAllMissed && ability.I.Type == bship.CurrentCombo[bship.ComboProgress]) {
						bship.ComboProgress++;
						if (bship.ComboProgress == bship.CurrentCombo.Count) {
							bship.IsComboCompleted = true;
						} 
						if (Context is PlayerContext) BattleModeController.Instance.UpdateCombo();
					}
				}
			} else {
				Context.BattleShip.GenerateCombo(ability.I);
			}
		}
	}
}
