using Data;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	/// <summary>
	/// This configuration has no parameterless constructor and no JSON key attributes; it creates a
	/// LeaveAreaHJFightingBehavior.
	/// </summary>
	public class LeaveAreaHJFightingBehaviorStaticInfo : FleetBehaviorStaticInfo
	{
		public LeaveAreaHJFightingBehaviorStaticInfo(int dist)
		{
			this.Type = BehaviorTypes.DepartureFromArea;
			this.JumpDistanceFromEdge = dist;
		}

		/// <summary>
		/// Distance inside the map border at which the jump begins.
		/// </summary>
		public int JumpDistanceFromEdge { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new LeaveAreaHJFightingBehavior();
		}
	}
}
