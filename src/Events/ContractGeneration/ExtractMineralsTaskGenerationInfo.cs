/*
 * Task spec for mining minerals. The amount range binds from numbered input keys, while
 * AdditionalDeserialize reads asteroid template ids, item ids and destination traits from the raw
 * JSON.
 */
using System.Linq;
using Events.TaskStaticInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ExtractMineralsTaskGenerationInfo>))]
	public class ExtractMineralsTaskGenerationInfo : TaskGenerationInfo {
		public int[] AsteroidTemplateIDs { get; private set; }
		public int[] ItemIDs { get; private set; }

		[JsonProperty("input.number.1")]
		public int AmountMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int AmountMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int AmountStep { get; private set; }

		public GoToObjectTrait[] ToObjects { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			// As with the other id lists, zeros from blank rows are dropped here.
			AsteroidTemplateIDs = ((JArray)obj["arr.window.asteroids.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
			ItemIDs = ((JArray)obj["arr.window.items.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
			// Destinations come from "arr.special.1" and each one delivers from inventory; every
			// key read here must hold an array, or Select throws on null.
			ToObjects = ((JArray)obj["arr.special.1"]).Select(a => new GoToObjectTrait(a, GoToObjectTrait.ItemDeliveryType.DeliverFromInventory)).ToArray();
		}
	}
}
