using MonoSource;
using UnityEngine;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Data;

namespace FleetBehaviors
{
    public class SpawnBehaviorStaticInfo : FleetBehaviorStaticInfo
    {
        public override FleetBehavior CreateBehavior()
        {
            return new SpawnBehavior();
        }
    }
}
