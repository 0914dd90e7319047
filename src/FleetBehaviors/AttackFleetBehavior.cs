/*
 * Configures and runs an NPC fleet attacking another NPC fleet in free space for a set time.
 * Eligible targets are other templates that are alive, have a behavior other than area entry and
 * no current attacker, optionally limited to one template. Start claims a target by setting its
 * FreeSpaceAttacker. Update switches between chasing and attacking at 400 units, rebuilding
 * navigators and starting or stopping a repeating visual shooting loop. End, Pause and Destroy
 * stop the loop, and End also releases the target.
 */
using System.Collections.Generic;
using AIFreeSpace.Navigators;
using BattleActions;
using Data;
using Items;
using System.Linq;
using Navigators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace FleetBehaviors
{
	[JsonConverter(typeof (AdditionalDeserializeJsonConverter<AttackFleetBehaviorStaticInfo>))]
	public class AttackFleetBehaviorStaticInfo : FleetBehaviorStaticInfo, IAdditionalDeserializable
	{
		public string RocketModel { get; private set; }
		[JsonProperty("input.number.1")]
		public int Duration { get; private set; }
		public int FleetTemplateID { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new AttackFleetBehavior();
		}

		public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
		{
			// A zero id is read by both target filters as "any template".
			FleetTemplateID = obj["window.npcFleet.number.1"]["id"].ValueDefaultIfNull<int>();

			// Takes the graphics model of the first Rocket among the item references; First throws
			// if there is none.
			RocketModel = ItemUtility.ItemReferences.Values.OfType<Rocket>().First().GraphicsModel;
		}

		public override bool CanBeStarted(NewFreeSpaceFleet fleet)
		{
			// Uses the same filter as GetRandomFleet, so a start is allowed only when Start has at
			// least one target to pick from.
			return
				FreeSpaceLevel.S.Fleets.Any(
					a => a.TemplateID != fleet.TemplateID && a.IsAlive && (a.Behavior != null) && (a.Behavior.I.Type != BehaviorTypes.EntryOfArea) && (FleetTemplateID == 0 || a.TemplateID == FleetTemplateID) &&
							a.FreeSpaceAttacker == null);
		}
	}

	internal class AttackFleetBehavior : FleetBehavior
	{
		private bool shouldEnd;

		[JsonProperty]
		private float timeLeft;

		private bool isAttacking;
		private NewFreeSpaceFleet targetFleet;
		/// <summary>
		/// Inside this range the fleet counts as attacking; Update and CreateNavigators compare
		/// squared distances against it.
		/// </summary>
		private const float FlagDistance = 400f;
		private const float FireDistance = 200f;
		private Async shootOperation;
		private Async rocketShootOperation;

		public AttackFleetBehavior()
		{
		}

		public override bool ShouldEnd
		{
			get
			{
				return (timeLeft <= 0f) || shouldEnd;
			}
			protected set
			{
				shouldEnd = value;
			}
		}

		protected override List<INavigator> CreateNavigators()
		{
			if (targetFleet == null)
			{
				return new List<INavigator>();
			}

			Vector2 distance = targetFleet.GamePosition - Fleet.GamePosition;

			// 160000 is FlagDistance squared (400²): inside it the fleet gets an AttackNavigator,
			// outside it a ToObjectNavigator heading for the target.
			if (distance.sqrMagnitude <= 160000f)
			{
				return new List<INavigator>
				{
					new AttackNavigator(Fleet, 0, false, 40f, 80f, Fleet.Context.Ship.Speed*0.1f)
				};
			}
			else
			{

				return new List<INavigator>
				{
					new ToObjectNavigator(Fleet, 0, null, null, null)
					{
						Object = targetFleet
					}
				};
			}

		}

		public override void Start()
		{
			targetFleet = GetRandomFleet();
			// The attack time budget is counted down in the same units as SpaceTime.deltaTime.
			timeLeft = ((AttackFleetBehaviorStaticInfo) I).Duration;
			// Claiming the target here drops it from other attackers' filters, which require
			// FreeSpaceAttacker to be null.
			targetFleet.FreeSpaceAttacker = Fleet;

			base.Start();
		}

		/// <summary>
		/// A resumed attack is flagged to end instead of picking up again.
		/// </summary>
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
			if (targetFleet != null)
			{
				targetFleet.FreeSpaceAttacker = null;
				targetFleet.OnStoppedAttackInFreeSpace();
			}

			base.End();
		}

		public override void Update()
		{
			// Time only runs while in range, so a chase of any length does not use up Duration.
			if (isAttacking)
			{
				timeLeft -= SpaceTime.deltaTime;
			}
		
			// A dead or docking target releases the claim and ends the behavior without calling
			// base.Update.
			if (!targetFleet.IsAlive || targetFleet.IsFlyingToOrFromStation)
			{
				targetFleet.FreeSpaceAttacker = null;
				targetFleet.IsAttackedInFreeSpace = false;
				Fleet.BehaviorTarget = null;
				StopShootingEffect();
				shouldEnd = true;
				return;
			}
			else if (((targetFleet.GamePosition - Fleet.GamePosition).sqrMagnitude <= FlagDistance*FlagDistance) && !isAttacking)
			{
				Fleet.BehaviorTarget = targetFleet;
				StartShootingEffect();
				this.targetFleet.OnAttackedInFreeSpace(Fleet);
				// Navigators are rebuilt on each range crossing because CreateNavigators picks the
				// navigator type from the current distance.
				Fleet.Navigators.Clear();
				Fleet.Navigators.AddRange(CreateNavigators());
				isAttacking = true;
			}
			else if (((targetFleet.GamePosition - Fleet.GamePosition).sqrMagnitude > FlagDistance*FlagDistance) && isAttacking)
			{
				Fleet.BehaviorTarget = null;
				StopShootingEffect();
				this.targetFleet.OnStoppedAttackInFreeSpace();
				Fleet.Navigators.Clear();
				Fleet.Navigators.AddRange(CreateNavigators());
				isAttacking = false;
			}


			base.Update();
		}

		/// <summary>
		/// Picks one fleet at random from those passing the same filter as CanBeStarted.
		/// </summary>
		private NewFreeSpaceFleet GetRandomFleet()
		{
			List<NewFreeSpaceFleet> validFleet = FreeSpaceLevel.S.Fleets.Where(
				a =>
					a.TemplateID != Fleet.TemplateID && a.IsAlive && (a.Behavior != null) && (a.Behavior.I.Type != BehaviorTypes.EntryOfArea) &&
					(((AttackFleetBehaviorStaticInfo) I).FleetTemplateID == 0 || a.TemplateID == ((AttackFleetBehaviorStaticInfo) I).FleetTemplateID) && a.FreeSpaceAttacker == null).ToList();

			return validFleet.Random();
		}

		private void StartShootingEffect()
		{
			Gun gun = Fleet.Context.Ship.ItemsInSlots.Turret;

			// The repeat condition returns true, so the loop stops only when StopShootingEffect
			// disposes it. Each cycle waits the turret's shot count times its shot interval plus 2
			// to 3 seconds: for example, 3 shots at 0.5 give 1.5 + 2–3, which is 3.5 to 4.5.
			shootOperation =
				new Async().Repeat(
					() => new Async().Do(() =>
					{
						// This is checked each cycle, so the loop keeps running but fires nothing
						// while the target is between 200 and 400 units away.
						if ((targetFleet.GamePosition - Fleet.GamePosition).sqrMagnitude > FireDistance*FireDistance)
						{
							return;
						}

						var ability = Fleet.Context.Ship.NPCAbilities.Random().Ability;
						AbilityStaticInfo abilityInfo = EditorParsedData.S.Abilities.Values.First(a => a.Type == ability);

						// Only attack abilities are fired here; one of another group skips
						// that cycle.
						if (abilityInfo.Group != AbilityGroups.Attack)
						{
							return;
						}

						// Volley abilities fire with no gap between volleys. Other abilities use
						// the turret's volley interval unless the ability overrides both
						// intervals.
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

						Fleet.Context.VisualShip.ShootTarget(targetFleet, 0, false, Useful.FillWithValue(new bool[abilityInfo.NumShots], false),
							new ManualAction("FreeSpace attack effect hit", () => { }), abilityInfo.NumShots,
							shootIntervalTmp, volleyIntervalTmp, abilityInfo, gun.Class);
					}).WaitGameTime((gun.NumShots)*gun.ShootInterval + new RandomRange(2f, 3f).Value),

					() => true).Run();

			asyncOperations.Add(shootOperation);
		}

		private void StopShootingEffect()
		{
			// A null operation is tolerated by both Remove and the guard, so this can run before
			// any loop was started.
			asyncOperations.Remove(shootOperation);
			if (shootOperation != null)
			{
				shootOperation.Dispose();
			}
			Fleet.Context.VisualShip.StopShootingAndClearEffects();
		}

		public override void Destroy()
		{
			StopShootingEffect();
			base.Destroy();
		}
	}
}
