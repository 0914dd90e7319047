/*
 * Holds the settings for leaving the area by hyperjump: JumpDistanceFromEdge from the JSON key
 * input.number.1, plus an optional Speed. The behavior it builds is LeaveAreaHJBehavior.
 */
using Data;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	public class LeaveAreaHJBehaviorStaticInfo : FleetBehaviorStaticInfo
	{
		public LeaveAreaHJBehaviorStaticInfo()
		{
		}

		public LeaveAreaHJBehaviorStaticInfo(int dist, float speed)
			: this()
		{
			this.Type = BehaviorTypes.DepartureFromArea;
			this.JumpDistanceFromEdge = dist;
			this.Speed = new float?(speed);
		}

		public float? Speed { get; [UsedImplicitly] private set; }

		[JsonProperty("input.number.1")]
		public int JumpDistanceFromEdge { get; [UsedImplicitly] private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new LeaveAreaHJBehavior();
		}
	}
}
