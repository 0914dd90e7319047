/*
 * Task spec for delivering items. The amount range binds from numbered input keys, and
 * AdditionalDeserialize builds the unattributed lists: item ids and destinations, each set to
 * deliver from inventory.
 */
using System.Linq;
using Events.TaskStaticInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<DeliverItemsTaskGenerationInfo>))]
	public class DeliverItemsTaskGenerationInfo : TaskGenerationInfo {
		public int[] ItemIDs { get; private set; }

		[JsonProperty("input.number.1")]
		public int AmountMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int AmountMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int AmountStep { get; private set; }

		public GoToObjectTrait[] ToObjects { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			// Both keys must hold arrays; a missing key casts to null and Select then throws. Zero
			// ids are dropped, so [5, 0, 7] yields [5, 7].
			ItemIDs = ((JArray)obj["arr.window.items.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
			ToObjects = ((JArray)obj["arr.special.1"]).Select(a => new GoToObjectTrait(a, GoToObjectTrait.ItemDeliveryType.DeliverFromInventory)).ToArray();
		}
	}
}
