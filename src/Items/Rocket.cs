/*
 * Defines a missile consumable fired from a launcher. Loading fills defaults for turn radius,
 * model and shield ignoring. Use spawns one rocket object per shot, set up from this item and the
 * firing ship. Each rocket computes its attack result at launch and is registered with the battle
 * and its owner.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Items {
	/// <summary>
	/// Rocket (actually, missle) is loadable charge which is fired from launcher.
	/// </summary>
	class Rocket : Item, IHasDamage, IUsable {
		Usable usable;
		Usable IHasTrait<Usable>.Trait { get { return usable; } }

		public RocketClass Class { get; private set; }
		public bool AlwaysHits { get; private set; }
		[Stat("damage")] public RandomRange Damage { get; private set; }
		[Stat("speed")] public float Speed { get; private set; }
		[Stat("rotateRadius")] public float TurnRadius { get; private set; }
		[Stat("durability", 100)] public float HP { get; private set; }
		[Stat("manoeuverRocket", 50)] public float Agility { get; private set; }
		public bool IsIgnoringShield { get; private set; }
		public float AverageTotalDamage { get { return Damage.Average; } }
		public string GraphicsModel { get; private set; }

		public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t) {
			base.LoadFromEditorData(t);
			// A turn radius still zero after base loading becomes 10.
			if(TurnRadius == 0f) TurnRadius = 10f;
			Class = Useful.EnumParse<RocketClass>(t["type"].Value<string>());
			usable = new Usable(this);
			if (t["model"] != null) {
				GraphicsModel = Useful.removeStringPostfix(t["model"].Value<string>(), ".prefab");
			} else {
				GraphicsModel = "Prefabs/Consumables/Rocket/Rocket_01";
			}
			if (t["stats"] != null) {
				IsIgnoringShield = t["stats"]["shieldIgnore"].ValueDefaultIfNull<bool>();
			} else {
				IsIgnoringShield = false;
			}

			AlwaysHits = Effects.Any(a => a.Type == EffectTypes.WeaponAlwaysHits);
		}

		public CanUseStatus CanUse() {
			var baseCan = usable.CanUse();
			if(!baseCan) return baseCan;
			// A rocket that can otherwise be used still reports NoTarget when the target is null
			// or dead, or when a player targets a non-enemy; the status from usable is changed in
			// place.
			if(Useful.IsNullOrDead(Context.BattleShip.Target) || (Context is PlayerContext && !Context.BattleShip.Target.IsEnemy)) baseCan.Type = CanUseStatus.SType.NoTarget;
			return baseCan;
		}

		static GameObject rocketPrefab;
		public void Use(BeltInventory.InventoryBagReference bref) {
			// The static prefab is reloaded from this item's model on every Use, before any rocket
			// of this volley is instantiated.
			rocketPrefab = EffectManager.Instance.GetPrefab(GraphicsModel);

			int numShots;
			// NPCs fire the launcher's NumShots capped by the stack size, or 1 without a launcher;
			// a launcher of 3 with a stack of 2 fires 2. Players always fire one.
			if (Context is NPCContext) {
				numShots = Math.Min(Bag.Amount, Context.Ship.ItemsInSlots.Launcher == null ? 1 :
					Context.Ship.ItemsInSlots.Launcher.NumShots);
			} else {
				numShots = 1;
			}
			if(bref != null) {
				bref.Amount -= numShots;
			}

			
		  
	  
			LaunchRocketObject(numShots);
			
			if (Context is PlayerContext) {
				SocialStats.S.AchievementUse("missile");
			}

			// The first rocket leaves at once; each further rocket i is queued as a timer action
			// whose timing argument grows by 0.3 per rocket (0.3, 0.6, ...).
			if(numShots > 1) {
				for (int i = 1; i < numShots; i++) {
					BattleInstance.S.AddBattleAction(new BattleActions.TimerAction("Rocket timer", () => {
						LaunchRocketObject(numShots);
					}, 1, i * 0.3f, 0));
				}	
			}
		}

		private void LaunchRocketObject(int numShots) {
			// usable.Use runs once per launched rocket, so a volley of three records three uses.
			usable.Use();
			var prefab = (GameObject)GameObject.Instantiate(rocketPrefab);
			var rocket = prefab.AddShimComponent<AntiShipBattleRocket>();
			rocket.Type = Type;
			rocket.Race = Race;
			rocket.Damage = Damage;
			rocket.IsIgnoringShield = IsIgnoringShield;
			// With three rockets each gets one third.
			rocket.AlphaEnergyAddMultiplier = 1f / numShots;
			// Percents become 0..1 chances: an ECM probability of 20 gives a hit chance of 0.8,
			// and agility plus bonus is turned into percent through AgilityPointsPerPercent before
			// being subtracted from 1.
			rocket.HitChance = 1 - Context.BattleShip.Target.Ship.EcmProbability * 0.01f;
			rocket.CritChance = Context.Ship.GunCrit / BattleSettings.S.CritPointsPerPercent * 0.01f;
			rocket.HP = HP;
			rocket.AutoTurretHitChance = 1 - (Agility + Context.Ship.RocketManouverBonus) / BattleSettings.S.AgilityPointsPerPercent * 0.01f;
			rocket.AttackPowerModifier = 1;
			rocket.SustainedSpeed = Speed * 0.1f;
			rocket.TurnRadius = TurnRadius;
			rocket.Target = Context.BattleShip.Target;
			rocket.Owner = Context.BattleShip;
			rocket.StartFly();
			rocket.ActionToken = new BattleActions.TokenAction("Rocket token");
			rocket.AlwaysHits = AlwaysHits;
			rocket.SourceContext = Context;
			rocket.InflictsBuffs = ControlledBuffs;
			// The result is computed only after every field is set; in PvP, positive damage is
			// added to the per-item totals of the firing side.
			rocket.CalcAttackResult();
			if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle && rocket.AttackResult.Damage > 0) {
				var stats = Context.BattleShip.IsEnemy ? PlayerContext.S.Pvp.BattleStatsEnemy : PlayerContext.S.Pvp.BattleStatsPlayer;
				if (!stats.DamageDoneByItems.ContainsKey(TemplateID)) stats.DamageDoneByItems[TemplateID] = 0;
				stats.DamageDoneByItems[TemplateID] += rocket.AttackResult.Damage;
			}
			// The token action, the owner's list and the battle's rocket list all receive this
			// rocket.
			BattleInstance.S.AddBattleAction(rocket.ActionToken);
			Context.BattleShip.OwnedRockets.Add(rocket);
			BattleInstance.S.RocketsInSpace.Add(rocket);
		}
	}
}
