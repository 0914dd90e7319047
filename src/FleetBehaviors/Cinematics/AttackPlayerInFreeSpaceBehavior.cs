/*
 * Runs a cinematic attack in which an NPC fleet and each of its wingmen fire visual volleys at the
 * free-space player for a set time and then switch into a real battle. Start sets the player as
 * target, adds one repeating shooting loop per ship to asyncOperations and plays battle music.
 * Update counts down AttackTime and, when it expires, flags the end and calls
 * TransitionIntoBattle. Pause, End and Destroy dispose the loops and clear effects on the leader
 * and wingmen.
 */
using System.Collections.Generic;
using AIFreeSpace.Navigators;
using BattleActions;
using Data;
using Items;
using System.Linq;
using Navigators;
using Newtonsoft.Json;
using UnityEngine;

namespace FleetBehaviors.Cinematics
{
	public class AttackPlayerInFreeSpaceBehaviorStaticInfo : FleetBehaviorStaticInfo
	{
		[JsonProperty("input.bool.1")]
		public bool SpeedUp { get; private set; }

		[JsonProperty("input.number.time.1")]
		public float AttackTime { get; private set; }

		[JsonProperty("input.number.fireDistance.1")]
		public float FireDistance { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new AttackPlayerInFreeSpaceBehavior();
		}
	}

	internal class AttackPlayerInFreeSpaceBehavior : FleetBehavior
	{
		private bool shouldEnd;

		[JsonProperty]
		private float timeLeft;

		private bool isAttacking;

		public AttackPlayerInFreeSpaceBehavior()
		{
		}

		public override bool ShouldEnd
		{
			get
			{
				return shouldEnd;
			}
			protected set
			{
				shouldEnd = value;
			}
		}

		protected override List<INavigator> CreateNavigators()
		{
			// The AttackNavigator gets 30 and 40 as its distance arguments and a tenth of the ship
			// speed.
			return new List<INavigator>
			{
				new AttackNavigator(Fleet, 0, false, 30f, 40f, Fleet.Context.Ship.Speed*0.1f)
			};
		}

		public override void Start()
		{
			timeLeft = ((AttackPlayerInFreeSpaceBehaviorStaticInfo) I).AttackTime;

			Fleet.BehaviorTarget = PlayerContext.S.FreeSpacePlayer;
			StartShootingEffect(Fleet.Context);
			foreach (FreeSpaceWingman wingman in Fleet.Wingmans)
			{
				wingman.AttackPlayerInFreeSpace();
				StartShootingEffect((NPCContext) wingman.Context);
			}

			SoundManager.instance.playMusic(GameScreen.Battle);

			base.Start();
		}

		public override void Pause()
		{
			StopShootingEffect();
			base.Pause();
		}

		public override void End()
		{
			Fleet.BehaviorTarget = null;
			StopShootingEffect();
			foreach (FreeSpaceWingman wingman in Fleet.Wingmans)
			{
				wingman.StopAttackingPlayerInFreeSpace();
			}

			base.End();
		}

		public override void Update()
		{
			base.Update();
			// Unlike the fleet-versus-fleet attack, time runs from Start regardless of distance.
			timeLeft -= SpaceTime.deltaTime;
			if (timeLeft <= 0f)
			{
				shouldEnd = true;
				FreeSpaceLevel.S.TransitionIntoBattle(Fleet, false, false);
			}
		}

		private void StartShootingEffect(NPCContext ctx)
		{
			var attackInfo = (AttackPlayerInFreeSpaceBehaviorStaticInfo) I;

			Gun gun = ctx.Ship.ItemsInSlots.Turret;

			// Each cycle waits the shooting ship's turret shot count times its shot interval plus
			// 2 to 3 seconds before repeating.
			asyncOperations.Add(
				new Async().Repeat(
					() => new Async().Do(() =>
					{
						// For every ship, wingmen included, range is measured from the fleet's
						// position against FireDistance from the static info.
						if ((PlayerContext.S.FreeSpacePlayer.GamePosition - Fleet.GamePosition).sqrMagnitude > attackInfo.FireDistance*attackInfo.FireDistance)
						{
							return;
						}

						// Any of the ship's NPC abilities may be picked; unlike the other attack
						// behaviors, there is no attack-group check here.
						var ability = ctx.Ship.NPCAbilities.Random().Ability;
						AbilityStaticInfo abilityInfo = EditorParsedData.S.Abilities.Values.First(a => a.Type == ability);

						float volleyIntervalTmp = (abilityInfo.Type == AbilityTypes.VolleyRed) ||
						                          (abilityInfo.Type == AbilityTypes.VolleyGreen) ||
						                          (abilityInfo.Type == AbilityTypes.VolleyBlue)
							? 0f
							: gun.VolleyInterval;

						float shootIntervalTmp = gun.ShootInterval;

						if (abilityInfo.OverridesIntervals)
						{
							volleyIntervalTmp = abilityInfo.VolleyInterval;
							shootIntervalTmp = abilityInfo.ShootInterval;
						}

						ctx.VisualShip.ShootTarget(PlayerContext.S.FreeSpacePlayer, 0, false, Useful.FillWithValue(new bool[abilityInfo.NumShots], false), new ManualAction("Attack player in freespace effect hit", () => { }), abilityInfo.NumShots,
								shootIntervalTmp, volleyIntervalTmp, abilityInfo, gun.Class);
					}).WaitGameTime((gun.NumShots)*gun.ShootInterval + new RandomRange(2f, 3f).Value),
					() => true).Run());
		}

		private void StopShootingEffect()
		{
			// Iterates over a copy so that entries can be removed inside the loop; every operation
			// in asyncOperations is disposed.
			foreach (Async asyncOperation in asyncOperations.ToArray())
			{
				asyncOperation.Dispose();
				asyncOperations.Remove(asyncOperation);
			}
			Fleet.Context.VisualShip.StopShootingAndClearEffects();
			foreach (FreeSpaceWingman wingman in Fleet.Wingmans)
			{
				wingman.Context.VisualShip.StopShootingAndClearEffects();
			}
		}

		public override void Destroy()
		{
			StopShootingEffect();
			base.Destroy();
		}
	}
}
