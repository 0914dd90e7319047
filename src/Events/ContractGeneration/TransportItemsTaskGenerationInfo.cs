/*
 * Task spec for carrying items between places. The amount range binds from numbered input keys.
 * AdditionalDeserialize reads item ids, then builds source traits from "arr.special.1" and
 * destination traits from "arr.special.2".
 */
using System.Linq;
using Events.TaskStaticInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<TransportItemsTaskGenerationInfo>))]
	public class TransportItemsTaskGenerationInfo : TaskGenerationInfo {
		public int[] ItemIDs { get; private set; }

		[JsonProperty("input.number.1")]
		public int AmountMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int AmountMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int AmountStep { get; private set; }

		public GoToObjectTrait[] FromObjects { get; private set; }

		public GoToObjectTrait[] ToObjects { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			ItemIDs = ((JArray)obj["arr.window.items.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
			// Sources use ItemDeliveryType.None and only destinations deliver from inventory; both
			// keys must hold arrays.
			FromObjects = ((JArray)obj["arr.special.1"]).Select(a => new GoToObjectTrait(a, GoToObjectTrait.ItemDeliveryType.None)).ToArray();
			ToObjects = ((JArray)obj["arr.special.2"]).Select(a => new GoToObjectTrait(a, GoToObjectTrait.ItemDeliveryType.DeliverFromInventory)).ToArray();
		}
	}
}
