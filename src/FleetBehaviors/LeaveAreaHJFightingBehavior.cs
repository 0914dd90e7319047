/*
 * Runs the same leave-by-hyperjump sequence as LeaveAreaHJBehavior, but reads JumpDistanceFromEdge
 * from LeaveAreaHJFightingBehaviorStaticInfo. The fleet is steered to a random point on the
 * squeezed borderline rectangle. Once its position falls outside that rectangle, Update locks
 * speed and heading with a second navigator, starts the hyperspace effect and sound, and queues
 * game-time callbacks on the base class's asyncOperations. At 0.9 s the fleet is hidden, loses its
 * attacked flag and behavior target, and drops the warp navigator; 1.1 s later shouldEnd is set.
 */
using AIFreeSpace.Navigators;
using Data;
using Navigators;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	internal class LeaveAreaHJFightingBehavior : FleetBehavior
	{
		public override bool ShouldEnd
		{
			get
			{
				return this.shouldEnd;
			}
			protected set
			{
				this.shouldEnd = value;
			}
		}

		protected override List<INavigator> CreateNavigators()
		{
			LeaveAreaHJFightingBehaviorStaticInfo leaveAreaHJBehaviorStaticInfo = (LeaveAreaHJFightingBehaviorStaticInfo)this.I;
			return new List<INavigator>
			{
				new ToPointNavigator(this.Fleet, 0, null)
				{
					Point = Useful.RandomVector2OnRectangle(Useful.Squeeze(FreeSpaceLevel.S.Borderline, leaveAreaHJBehaviorStaticInfo.JumpDistanceFromEdge))
				}
			};
		}

		public override void Update()
		{
			base.Update();
			// Same one-shot jump as the non-fighting version: StartedWarpingOut and startedWarpOut guard against
			// starting it twice.
			if (!Useful.Squeeze(FreeSpaceLevel.S.Borderline, ((LeaveAreaHJFightingBehaviorStaticInfo)this.I).JumpDistanceFromEdge).Contains(this.Fleet.Position) && !this.Fleet.StartedWarpingOut && !this.startedWarpOut)
			{
				this.startedWarpOut = true;
				this.Fleet.StartedWarpingOut = true;
				// Built from the speed and course at the moment of crossing, so the jump continues
				// along the heading the fleet had then.
				this.warpNavigator = new ConstantCourseNavigator(this.Fleet, 1, new float?(this.Fleet.SpeedMagnitude), new Vector2?(this.Fleet.Course));
				this.Fleet.Navigators.Add(this.warpNavigator);
				this.Fleet.gameObject.AddComponent<HyperSpaceEffect>().StartEffectToHyper(false);
				this.Fleet.Context.VisualShip.HyperInSound();
				base.asyncOperations.Add(new Async().WaitGameTime(0.9f).Do(delegate
				{
					this.Fleet.Hide(true);
					this.Fleet.IsAttackedInFreeSpace = false;
					this.Fleet.BehaviorTarget = null;
					this.Fleet.StartedWarpingOut = false;
					this.Fleet.Navigators.Remove(this.warpNavigator);
				}).WaitGameTime(1.1f).Do(delegate
				{
					this.shouldEnd = true;
				}).Run());
			}
		}

		private bool shouldEnd;

		private bool startedWarpOut;

		private INavigator warpNavigator;
	}
}
