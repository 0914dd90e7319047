/*
 * Brings an NPC fleet into free space with a hyperspace exit effect. Start picks an entry point
 * and course from one of four sources and shows the fleet there at SpeedMultiplier times its
 * sustained speed, with effect and sound. The fleet then keeps a constant course until Duration
 * runs out.
 */
using System.Collections.Generic;
using AIFreeSpace.Navigators;
using Navigators;
using Newtonsoft.Json;
using UnityEngine;

namespace FleetBehaviors
{
	public class EnterAreaHJBehaviorStaticInfo: FleetBehaviorStaticInfo
	{
		/// <summary>
		/// These defaults apply when the info comes from JSON: 1.5× speed for 3 seconds.
		/// </summary>
		public EnterAreaHJBehaviorStaticInfo()
		{
			SpeedMultiplier = 1.5f;
			Duration = 3f;

		}

		/// <summary>
		/// Code-built entries with a fixed position and course take precedence over every
		/// type-based choice in Start.
		/// </summary>
		public EnterAreaHJBehaviorStaticInfo(Vector2 point, Vector2 course, float speedMultiplier, float duration)
		{
			HasExactPosition = true;
			ExactPoint = point;
			ExactCourse = course;
			SpeedMultiplier = speedMultiplier;
			Duration = duration;
		}

		public float SpeedMultiplier { get; private set; }

		public float Duration { get; private set; }

		[JsonProperty("input.number.1")]
		public int JumpDistanceFromEdge { get; private set; }

		[JsonProperty("input.number.posx.1")]
		public float CinematicsPositionX { get; private set; }

		[JsonProperty("input.number.posy.1")]
		public float CinematicsPositionY { get; private set; }

		[JsonProperty("input.number.angle.1")]
		public float CinematicsCourse { get; private set; }

		public bool HasExactPosition { get; private set; }

		public Vector2 ExactPoint { get; private set; }

		public Vector2 ExactCourse { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new EnterAreaHJBehavior();
		}
	}

	internal class EnterAreaHJBehavior : FleetBehavior
	{
		private bool shouldEnd;

		[JsonProperty]
		private float timeLeft;

		public EnterAreaHJBehavior()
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
			return
				new List<INavigator>
				{
					new ConstantCourseNavigator(Fleet, 0, Fleet.SustainedSpeed, Fleet.Course)
				};
		}

		public override void Start()
		{
			var info = (EnterAreaHJBehaviorStaticInfo) I;
			Vector2 position;
			Vector2 course;

			if (info.HasExactPosition)
			{
				position = info.ExactPoint;
				course = info.ExactCourse;
			}
			else if (info.Type == BehaviorTypes.EntryOfAreaForCinema)
			{
				position = new Vector2(info.CinematicsPositionX, info.CinematicsPositionY);
				// The angle is in degrees, clockwise from +Y: 0 gives (0, 1) and 90 gives (1, 0).
				course = new Vector2(Mathf.Sin(Mathf.Deg2Rad*info.CinematicsCourse),
					Mathf.Cos(Mathf.Deg2Rad*info.CinematicsCourse));
			}
			else if (info.Type == BehaviorTypes.EntryOfAreaOnCameraForCinema)
			{
				position = ActionScreenCamera.S.LookAtPoint;
				var toPlayer = (PlayerContext.S.FreeSpacePlayer.Position - position).normalized;
				// Enters at the camera's look-at point, with the course rotated by
				// CinematicsCourse degrees from the direction to the player.
				course = toPlayer.RotateBy(Mathf.Deg2Rad*info.CinematicsCourse);
			}
			else
			{
				int jumpDistance = info.JumpDistanceFromEdge;
				// Takes a random point on the Borderline rectangle squeezed by
				// JumpDistanceFromEdge and heads for its center.
				Rect q = FreeSpaceLevel.S.Borderline.Squeeze(jumpDistance);
				position = q.RandomVector2OnRectangle();
				course = (q.center - position).normalized;
			}
			
			Fleet.Position = position;
			Fleet.Course = course;
			// For example, a sustained speed of 100 with the default multiplier gives an entry
			// speed of 150.
			Fleet.SpeedMagnitude = Fleet.SustainedSpeed*info.SpeedMultiplier;
			Fleet.Show();

			Fleet.gameObject.AddComponent<HyperSpaceEffect>().StartEffectFromHyper(false);
			Fleet.Context.VisualShip.HyperOutSound();
			timeLeft = info.Duration;

			base.Start();
		}

		public override void Update()
		{
			// Update does not call base.Update; it only counts Duration down to end the behavior.
			timeLeft -= SpaceTime.deltaTime;
			if (timeLeft <= 0f)
			{
				shouldEnd = true;
			}
		}
	}
}
