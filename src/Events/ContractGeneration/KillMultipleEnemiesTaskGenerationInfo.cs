/*
 * Task spec for killing enemy fleets. It binds an amount range and a level difference range from
 * numbered input keys and reads the fleet id list in AdditionalDeserialize.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<KillMultipleEnemiesTaskGenerationInfo>))]
	public class KillMultipleEnemiesTaskGenerationInfo : TaskGenerationInfo {
		public int[] EnemyIDs { get; private set; }

		[JsonProperty("input.number.1")]
		public int AmountMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int AmountMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int AmountStep { get; private set; }
		
		[JsonProperty("input.number.4")]
		public int LevelDifferenceMin { get; private set; }

		[JsonProperty("input.number.5")]
		public int LevelDifferenceMax { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			// Zero ids are dropped; the key must hold an array, or the null cast makes Select
			// throw.
			EnemyIDs = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
		}
	}
}
