/*
 * Task spec for trading commodities. It binds an amount range from numbered input keys and reads
 * the commodity id list in AdditionalDeserialize.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<TradeItemsTaskGenerationInfo>))]
	public class TradeItemsTaskGenerationInfo : TaskGenerationInfo {
		public int[] CommodityIDs { get; private set; }

		[JsonProperty("input.number.1")]
		public int AmountMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int AmountMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int AmountStep { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			// The ids come from the "produce" window array with zeros dropped; a missing key makes
			// Select throw on null.
			CommodityIDs = ((JArray)obj["arr.window.produce.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
		}
	}
}
