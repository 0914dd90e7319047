/*
 * Has no settings of its own and only creates a SpawnBehavior.
 */
using UnityEngine;
using Newtonsoft.Json;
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
