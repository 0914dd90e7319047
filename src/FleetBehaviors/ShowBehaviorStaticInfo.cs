/*
 * Configures where a fleet is launched from. AdditionalDeserialize reads the id under
 * window.spaceStations.number.1. A missing entry or an id of 0 leaves NearObjectTemplateID null,
 * and ShowBehavior then launches from the level's docking object; any other id selects the station
 * with that template.
 */
using UnityEngine;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Data;
using Newtonsoft.Json.Linq;

namespace FleetBehaviors
{
    [JsonConverter(typeof(AdditionalDeserializeJsonConverter<ShowBehaviorStaticInfo>))]
    public class ShowBehaviorStaticInfo : FleetBehaviorStaticInfo, IAdditionalDeserializable
    {
        public ObjectTypes NearObjectType { get; private set; }

        public int? NearObjectTemplateID { get; private set; }

        [JsonProperty("input.number.1")]
        public int DistanceToObject { get; [UsedImplicitly] private set; }

        public override FleetBehavior CreateBehavior()
        {
            return new ShowBehavior();
        }

        public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
        {
            JToken jtoken = obj["window.spaceStations.number.1"];
            if (jtoken != null)
            {
                int num = jtoken["id"].Value<int>();
                if (num != 0)
                {
                    this.NearObjectType = ObjectTypes.Station;
                    this.NearObjectTemplateID = new int?(num);
                }
            }
        }
    }
}
