/*
 * Decides whether a fleet may start attacking the player and builds PlayerAttackBehavior. SpeedUp
 * and AggroRadius come from input.bool.1 and input.number.1.
 */
using Data;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	public class PlayerAttackBehaviorStaticInfo : FleetBehaviorStaticInfo
	{
		public PlayerAttackBehaviorStaticInfo(bool speedUp, float aggroRadius)
		{
			this.Type = BehaviorTypes.PlayerAttack;
			this.SpeedUp = speedUp;
			this.AggroRadius = aggroRadius;
		}

		[JsonProperty("input.bool.1")]
		public bool SpeedUp { get; [UsedImplicitly] private set; }

		[JsonProperty("input.number.1")]
		public float AggroRadius { get; [UsedImplicitly] private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new PlayerAttackBehavior();
		}

		public override bool CanBeStarted(NewFreeSpaceFleet fleet)
		{
			float num = this.AggroRadius;
			// A radius of 0 means no limit. Otherwise squared distances are compared, so a radius
			// of 200 allows a squared distance of up to 40000.
			if (num == 0f)
			{
				num = float.PositiveInfinity;
			}
			return !PlayerContext.S.Ship.IsWounded && !PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath && PlayerContext.S.FreeSpacePlayer.IsControlled && (PlayerContext.S.FreeSpacePlayer.GamePosition - fleet.GamePosition).sqrMagnitude <= num * num;
		}
	}
}
