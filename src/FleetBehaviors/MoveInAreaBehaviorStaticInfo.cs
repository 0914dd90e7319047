/*
 * Holds the patrol settings read from the JSON keys input.number.1 to input.number.3: the Duration
 * that MoveInAreaBehavior counts down, and the minimum and maximum distances. MoveInAreaNavigator
 * receives these distances along with the whole object. Builds a MoveInAreaBehavior.
 */
using Data;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	public class MoveInAreaBehaviorStaticInfo : FleetBehaviorStaticInfo
	{
		public MoveInAreaBehaviorStaticInfo(int duration, int min, int max)
		{
			this.Type = BehaviorTypes.PatrollingArea;
			this.Duration = duration;
			this.MinDistToNextPoint = min;
			this.MaxDistToNextPoint = max;
		}

		[JsonProperty("input.number.1")]
		public int Duration { get; [UsedImplicitly] private set; }

		[JsonProperty("input.number.2")]
		public int MinDistToNextPoint { get; [UsedImplicitly] private set; }

		[JsonProperty("input.number.3")]
		public int MaxDistToNextPoint { get; [UsedImplicitly] private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new MoveInAreaBehavior();
		}
	}
}
