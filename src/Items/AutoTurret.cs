/*
 * Shoots at rockets aimed at the owning battle ship. Arm starts an async loop that waits until no
 * volley is in progress and a rocket targets our ship, picks the nearest one and calls Fire. Fire
 * precomputes the attack results, registers a manual battle action that applies them hit by hit,
 * and starts the visual volley. The isFiringNow flag links the two and keeps volleys from
 * overlapping.
 */
using Items;
using System;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Items
{
	/// <summary>
	/// AutoTurret performs automatic operations in battle.
	/// </summary>
	public class AutoTurret : TurretLikeItem, IHasDamage
	{
		private Async operation;
		[StatAttribute("damage")]
		public RandomRange Damage { get; private set; }

	    [StatAttribute("numberOfShoots")]
	    public int NumShots { get; private set; }

		[StatAttribute("numberOfAttacks")]
		public int MaxRocketsToShoot { get; private set; }

	    /// <summary>
	    /// Example: an average damage of 10 and 3 shots give 30.
	    /// </summary>
	    public float AverageTotalDamage { get { return Damage.Average * NumShots; } }

	    public float ShootInterval { get; private set; }
	    public float VolleyInterval { get; private set; }


	    public AutoTurret() { }

	    public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t)
	    {
	        base.LoadFromEditorData(t);
	        var sint = (Newtonsoft.Json.Linq.JArray)t["stats"]["shootingInterval"];
	        // shootingInterval is a pair, shot interval then volley interval; when it is absent,
	        // 0.3 and 0.05 are used.
	        if (sint != null)
	        {
	            ShootInterval = sint[0].Value<float>();
	            VolleyInterval = sint[1].Value<float>();
	        }
	        else
	        {
	            VolleyInterval = 0.05f;
	            ShootInterval = 0.3f;
	        }
	    }

		private bool isFiringNow = false;
		public void Arm()
		{
			// Disposing the previous loop first keeps a second call from running two loops at
			// once.
			if(operation != null) operation.Dispose();
			AntiShipBattleRocket nearestRocket = null;
			operation = new Async().Repeat(() => new Async()
			//wait for any rocket in space
			.Wait(() => !isFiringNow && BattleInstance.S.RocketsInSpace.Any(a => a.Target == Context.BattleShip))
			.Do(() => nearestRocket = BattleInstance.S.RocketsInSpace.Where(a => a.Target == Context.BattleShip)
			.MinBy(a => (a.transform.position - Context.BattleShip.transform.position).sqrMagnitude))
			.Wait(0)
			.Do(() =>
			{
				if(nearestRocket != null)
					Fire(nearestRocket, 0);
			}), MaxRocketsToShoot).Run();
		}

		private void Fire(NavigationBase target, int effectIndex)
		{
			Ship ourShip = Context.Ship;
			DamageType dmgType = DamageType.Gun;
			AntiShipBattleRocket rocket = target as AntiShipBattleRocket;
			isFiringNow = true;
			// One result per shot is computed up front; each hit callback consumes the next one,
			// so with 3 shots the hits read indices 0, 1 and 2.
			AttackResult[] precalcResults = Enumerable.Range(0, NumShots)
				.Select(a => rocket.Attack(dmgType, Damage.Value*ourShip.AttackPowerMultiplier, 1f, ourShip.GunCriticalHitChance)).ToArray();
			int index = 0;
			System.Action afterActHit = null;
			afterActHit = () =>
			{
				rocket.ReceiveDamage(precalcResults[index++].Damage);
			};
			BattleActions.ManualAction act =
				new BattleActions.ManualAction("AutoTurret effect hit", afterActHit);
			BattleInstance.S.AddBattleAction(act);
			// The flag is cleared only once the battle action is marked for deletion, which is
			// what lets Arm's loop move on to the next rocket.
			new Async().Wait(() => act.IsMarkedForDeletion).Do(() => isFiringNow = false).Run();
			Context.VisualShip.ShootTarget(target, 0, 
	                                        true, new bool[NumShots].FillWithValue(false),
	                                        act,
	                                        NumShots, 
	                                        ShootInterval,
	                                        VolleyInterval,
	                                        new AbilityStaticInfo { Type = AbilityTypes.AutoTurret, Group = AbilityGroups.Attack },
	                                        GunClass.Laser);
		}

		public void DisposeOperation()
		{
			if (operation != null) operation.Dispose();
		}
	}
}
