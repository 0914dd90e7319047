/*
 * Task spec for extracting asteroids. It binds an amount range from numbered input keys and reads
 * the asteroid id list in AdditionalDeserialize.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ExtractMultipleAsteroidsTaskGenerationInfo>))]
	public class ExtractMultipleAsteroidsTaskGenerationInfo : TaskGenerationInfo {
		public int[] AsteroidIDs { get; private set; }

		[JsonProperty("input.number.1")]
		public int AmountMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int AmountMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int AmountStep { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			// Drops zero ids; a missing key casts to null and Select throws.
			AsteroidIDs = ((JArray)obj["arr.window.asteroids.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
		}
	}
}
