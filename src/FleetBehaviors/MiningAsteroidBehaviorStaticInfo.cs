/*
 * Configures asteroid mining. Duration comes from input.number.1, and AdditionalDeserialize reads
 * the asteroid template ID from the nested object under window.asteroids.number.1 when the custom
 * converter runs. CanBeStarted applies the same filter as MiningAsteroidBehavior's asteroid pick,
 * so the behavior is offered only while an alive, unclaimed asteroid of that template exists.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Data;
using Newtonsoft.Json.Linq;

namespace FleetBehaviors
{
    [JsonConverter(typeof(AdditionalDeserializeJsonConverter<MiningAsteroidBehaviorStaticInfo>))]
    public class MiningAsteroidBehaviorStaticInfo : FleetBehaviorStaticInfo, IAdditionalDeserializable
    {
        [JsonProperty("input.number.1")]
        public int Duration { get; [UsedImplicitly] private set; }

        public int AsteroidTemplateID { get; private set; }

        public override FleetBehavior CreateBehavior()
        {
            return new MiningAsteroidBehavior();
        }

        public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
        {
            this.AsteroidTemplateID = obj["window.asteroids.number.1"]["id"].Value<int>();
        }

        public override bool CanBeStarted(NewFreeSpaceFleet fleet)
        {
            return FreeSpaceLevel.S.Asteroids.Any((FreeSpaceAsteroid a) => a.IsAlive && a.TemplateID == this.AsteroidTemplateID && a.MiningNPC == null);
        }
    }
}
