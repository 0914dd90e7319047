/*
 * Holds the wait bounds from input.number.1 and input.number.2 and creates WaitNotInSpaceBehavior.
 * The behavior type is passed in by the caller, so several BehaviorTypes can share this
 * configuration.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Data;

namespace FleetBehaviors
{
    public class WaitNotInSpaceBehaviorStaticInfo : FleetBehaviorStaticInfo
    {
        public WaitNotInSpaceBehaviorStaticInfo(BehaviorTypes type, int minDuration, int maxDuration)
        {
            this.Type = type;
            this.MinDuration = minDuration;
            this.MaxDuration = maxDuration;
        }

        [JsonProperty("input.number.1")]
        public int MinDuration { get; [UsedImplicitly] private set; }

        [JsonProperty("input.number.2")]
        public int MaxDuration { get; [UsedImplicitly] private set; }

        public override FleetBehavior CreateBehavior()
        {
            return new WaitNotInSpaceBehavior();
        }
    }
}
