/*
 * Makes an NPC fleet that was attacked in free space fire back at its attacker for a set time
 * while it moves around its area. Start takes the attacker as target, sets the timer and launches
 * a repeating visual shooting loop. Update counts down and flags the end when the target is gone,
 * dead or docking. Pause and End stop the loop.
 */
using System;
using System.Collections.Generic;
using AIFreeSpace.Navigators;
using BattleActions;
using Data;
using Items;
using System.Linq;
using Navigators;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

namespace FleetBehaviors
{
	public class CounterAttackBehaviorStaticInfo : FleetBehaviorStaticInfo
	{
		[JsonProperty("input.number.1")]
		public int Duration { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new CounterAttackBehavior();
		}
	}

	internal class CounterAttackBehavior : FleetBehavior
	{
		private bool shouldEnd;
		private NewFreeSpaceFleet targetFleet;
		private Async shootOperation;
		private Async rocketShootOperation;

		[JsonProperty]
		private float timeLeft;

		public CounterAttackBehavior()
		{
		}

		public override bool ShouldEnd
		{
			get
			{
				// Ends when Duration has elapsed or when Update or Continue has set the flag.
				return (timeLeft <= 0f) || shouldEnd;
			}
			protected set
			{
				shouldEnd = value;
			}
		}

		protected override List<INavigator> CreateNavigators()
		{
			// A MoveInAreaNavigator with 250 and 400 as its distance arguments, so movement here
			// is not tied to the target.
			return new List<INavigator>
			{
				new MoveInAreaNavigator(Fleet, 0, 250f, 400f, null)
			};
		}

		public override void Start()
		{
			// The attacker is cast to NewFreeSpaceFleet; a null attacker makes Update end the
			// behavior on its first frame.
			targetFleet = (NewFreeSpaceFleet) Fleet.AttackedInFreeSpaceAttacker;
			Fleet.BehaviorTarget = targetFleet;
			timeLeft = ((CounterAttackBehaviorStaticInfo) I).Duration;

			StartShootingEffect();

			base.Start();
		}

		public override void Continue()
		{
			shouldEnd = true;
			base.Continue();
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
			base.End();
		}

		public override void Update()
		{
			// The timer runs every frame from Start, whatever the distance to the attacker.
			timeLeft -= SpaceTime.deltaTime;
			if ((targetFleet == null) || !targetFleet.IsAlive || targetFleet.IsFlyingToOrFromStation)
			{
				shouldEnd = true;
			}

			base.Update();
		}

		private void StartShootingEffect()
		{
			Gun gun = Fleet.Context.Ship.ItemsInSlots.Turret;
			// A fleet without a turret counter-attacks with no shooting effect at all.
			if (gun == null)
			{
				return;
			}

			// Cycles here wait 3 to 4 seconds on top of the turret's burst time, one second more
			// than in the other attack behaviors.
			shootOperation =
				new Async().Repeat(
					() => new Async().Do(() =>
					{
						var ability = Fleet.Context.Ship.NPCAbilities.Random().Ability;
						AbilityStaticInfo abilityInfo = EditorParsedData.S.Abilities.Values.First(a => a.Type == ability);

						if (abilityInfo.Group != AbilityGroups.Attack)
						{
							return;
						}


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

						Fleet.Context.VisualShip.ShootTarget(targetFleet, 0, false, Useful.FillWithValue(new bool[abilityInfo.NumShots], false), new ManualAction("Counter attack effect hit", () => { }), abilityInfo.NumShots,
								shootIntervalTmp, volleyIntervalTmp, abilityInfo, gun.Class);

					}).WaitGameTime((gun.NumShots)*gun.ShootInterval + new RandomRange(3f, 4f).Value),

					() => true).Run();

			asyncOperations.Add(shootOperation);
		}

		private void StopShootingEffect()
		{
			asyncOperations.Remove(shootOperation);
			if (shootOperation != null)
			{
				shootOperation.Dispose();
			}
			Fleet.Context.VisualShip.StopShootingAndClearEffects();
		}

		/// <summary>
		/// Only clears the ship's visual effects before base teardown.
		/// </summary>
		public override void Destroy()
		{
			Fleet.Context.VisualShip.StopShootingAndClearEffects();
			base.Destroy();
		}
	}
}
