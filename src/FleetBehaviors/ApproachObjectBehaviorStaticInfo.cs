/*
 * Holds the JSON-configured settings for an approach behavior and creates ApproachObjectBehavior
 * instances. Besides the mapped distance, a second deserialization pass reads the target object
 * from "special.1", except for the flight-to-player variant. CanBeStarted admits the behavior only
 * while some live free-space object matches the stored template ID and type.
 */
using AIFreeSpace.Navigators;
using AnimationOrTween;
using System.Linq;
using Navigators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace FleetBehaviors
{
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ApproachObjectBehaviorStaticInfo>))]
	public class ApproachObjectBehaviorStaticInfo : FleetBehaviorStaticInfo, IAdditionalDeserializable
	{
		[JsonProperty("input.number.1")]
		public int ApproachDistance { get; private set; }

		public ObjectTypeAndId Object { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new ApproachObjectBehavior();
		}

		public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
		{
			var type = Useful.EnumParse<BehaviorTypes>(obj["func"].Value<string>().Substring("action.".Length));

			// The flight-to-player variant has no target object, so Object stays unset and
			// "special.1" is not read.
			if (type == BehaviorTypes.FlightToPlayer)
			{
				return;
			}

			var specialInfo = obj["special.1"];
			Object = serializer.Deserialize<ObjectTypeAndId>(specialInfo.CreateReader());
		}


		public override bool CanBeStarted(NewFreeSpaceFleet fleet)
		{
			if(Type == BehaviorTypes.FlightToPlayer)
				return true;
			
			return FreeSpaceLevel.S.AllFreeSpaceObjects.Any(a => a.IsAlive && a.TemplateID == Object.TemplateID && a.Type == Object.Type);
		}
	}
}
