/*
 * Lets a fleet patrol for a set time. MoveInAreaNavigator, built from the static info, does the
 * moving, while this class only counts Duration down with game time and ends once the timer
 * reaches zero.
 */
using AIFreeSpace.Navigators;
using Data;
using Navigators;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	internal class MoveInAreaBehavior : FleetBehavior
	{
		public override bool ShouldEnd
		{
			get
			{
				return this.timeLeft <= 0f || this.shouldEnd;
			}
			protected set
			{
				this.shouldEnd = value;
			}
		}

		protected override List<INavigator> CreateNavigators()
		{
			return new List<INavigator>
			{
				new MoveInAreaNavigator(this.Fleet, 0, (MoveInAreaBehaviorStaticInfo)this.I)
			};
		}

		public override void Update()
		{
			this.timeLeft -= SpaceTime.deltaTime;
		}

		public override void Start()
		{
			this.timeLeft = ((MoveInAreaBehaviorStaticInfo)this.I).Duration;
			base.Start();
		}

		private bool shouldEnd;

		/// <summary>
		/// Serialized, so a restored behavior keeps its remaining time instead of starting Duration
		/// over.
		/// </summary>
		[JsonProperty]
		private float timeLeft;
	}
}
