/*
 * Task spec for taking items from enemy fleets. Numbered input keys give the amount range, a level
 * difference range and quest drop settings. AdditionalDeserialize reads the fleet and item id
 * lists, fills defaults for the drop settings and builds the destinations.
 */
using System.Linq;
using Events.TaskStaticInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.ContractGeneration {
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<GetItemsFromMultipleFleetsTaskGenerationInfo>))]
	public class GetItemsFromMultipleFleetsTaskGenerationInfo : TaskGenerationInfo {
		public int[] EnemyIDs { get; private set; }
		public int[] ItemIDs { get; private set; }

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

		[JsonProperty("input.number.6")]
		public float QuestDropProbability { get; private set; }
		[JsonProperty("input.number.7")]
		public int QuestDropMin { get; private set; }
		[JsonProperty("input.number.8")]
		public int QuestDropMax { get; private set; }
		public GoToObjectTrait[] ToObjects { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
			// Both arrays drop zero ids, so [3, 0] yields [3].
			EnemyIDs = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
			ItemIDs = ((JArray)obj["arr.window.items.number.1"]).Select(a => a["id"].Value<int>()).Where(a => a != 0).ToArray();
			
			// Zero counts as unset: probability becomes 100 and min and max become 1, so an
			// explicit zero in the JSON cannot be kept.
			if ( QuestDropProbability == 0 )
				QuestDropProbability = 100;
			if ( QuestDropMin == 0 )
				QuestDropMin = 1;
			if ( QuestDropMax == 0 )
				QuestDropMax = 1;
			// Destinations come from "arr.special.1" and each one delivers from inventory.
			ToObjects = ((JArray)obj["arr.special.1"]).Select(a => new GoToObjectTrait(a, GoToObjectTrait.ItemDeliveryType.DeliverFromInventory)).ToArray();
		}
	}
}
