/*
 * Flies a fleet toward a random point on the level borderline rectangle squeezed by
 * JumpDistanceFromEdge, then jumps it out once its position falls outside that rectangle.
 * CreateNavigators supplies the approach course. On the first crossing, Update holds the fleet's
 * current speed and heading with an extra navigator, plays the hyperspace effect and sound, and
 * schedules two game-time callbacks. The first hides the fleet and clears its combat state; the
 * second lets the behavior end.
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
	internal class LeaveAreaHJBehavior : FleetBehavior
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
			LeaveAreaHJBehaviorStaticInfo leaveAreaHJBehaviorStaticInfo = (LeaveAreaHJBehaviorStaticInfo)this.I;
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
			// Fires once per departure: the startedWarpOut flag keeps later frames from
			// stacking another warp navigator, effect and timer for the rest of this behavior.
			if (!Useful.Squeeze(FreeSpaceLevel.S.Borderline, ((LeaveAreaHJBehaviorStaticInfo)this.I).JumpDistanceFromEdge).Contains(this.Fleet.Position) && !this.Fleet.StartedWarpingOut && !this.startedWarpOut)
			{
				this.startedWarpOut = true;
				this.Fleet.StartedWarpingOut = true;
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
					// Removes the instance kept in warpNavigator, so the field has to hold the
					// navigator added when the jump began.
					this.Fleet.Navigators.Remove(this.warpNavigator);
				}).WaitGameTime(1.1f).Do(delegate
				{
					// Runs 1.1 s after the hide step, so ShouldEnd turns true about 2.0 game
					// seconds after the warp starts.
					this.shouldEnd = true;
				}).Run());
			}
		}

		private bool shouldEnd;

		private bool startedWarpOut;

		private INavigator warpNavigator;
	}
}
