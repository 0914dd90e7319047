/*
 * Reads a contract template from JSON with Newtonsoft. Opt-in properties fill the simple fields,
 * and the type is read through AdditionalDeserializeJsonConverter, whose AdditionalDeserialize
 * hook gets the raw JObject. That hook picks a concrete task spec by the "func" string under
 * settings.special.1 and deserializes that same sub-object into it. AdditionalSettings holds
 * difficulty and duration numbers read from the same "settings" object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ContractGenerationInfo>))]
public class ContractGenerationInfo : IAdditionalDeserializable {

	[JsonProperty("id")]
	public int ID { get; private set; }
	
	[JsonProperty("title")]
	private string systemName;
	[JsonProperty("shortName")]
	private string gameName;
	/// <summary>
	/// Falls back to the "title" value when "shortName" is null or empty; setting null or "" here
	/// makes the getter return the title again.
	/// </summary>
	public string Name {
		get { return string.IsNullOrEmpty (gameName) ? systemName : gameName; }
		set { gameName = value; }
	}

	[JsonProperty("characters")]
	[JsonConverter(typeof (NumberedArrayJsonConverterInt))]
	public int[] GiverNPCIDs { get; private set; }

	[JsonProperty("type")]
	[JsonConverter(typeof(StringEnumConverter))]
	public ContractType Type { get; private set; }

	[JsonProperty("task")]
	public string TaskDescription1 { get; private set; }

	[JsonProperty("task2")]
	public string TaskDescription2 { get; private set; }

	[JsonProperty("description")]
	public string ContractDescription { get; private set; }

	[JsonProperty("conditions")]
	[JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition ActivationCondition { get; private set; }

	[JsonProperty("awards")]
	[JsonConverter(typeof (NumberedArrayJsonConverterInt))]
	public int[] DropTables { get; private set; }

	[JsonProperty("settings")]
	public AdditionalSettings Settings { get; private set; }

	/// <summary>
	/// Difficulty plus a duration range: minimum, maximum and step, read from numbered form keys.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AdditionalSettings {
		[JsonProperty("select.difficulty.string.1")]
		public GeneratedContractDifficulty Difficulty { get; private set; }

		[JsonProperty("input.number.1")]
		public int DurationMin { get; private set; }

		[JsonProperty("input.number.2")]
		public int DurationMax { get; private set; }

		[JsonProperty("input.number.3")]
		public int DurationStep { get; private set; }
	}

	public TaskGenerationInfo TaskInfo { get; private set; }

	public void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
		// Requires "settings" and its "special.1" entry to be present, since indexing a missing
		// token here dereferences null.
		var form = obj["settings"]["special.1"];
		// Strips the 8-character "special." prefix, so "special.genTrade" becomes "genTrade"; a
		// shorter string makes Substring throw.
		var name = form["func"].Value<string>().Substring("special.".Length);
		
		// Each case deserializes the same form object, so the chosen task type reads its
		// input.number values and arr.* lists from "special.1"; an unmatched name leaves TaskInfo
		// null.
		switch (name) {
		case "genKillFleets":
			TaskInfo = serializer.Deserialize<Events.ContractGeneration.KillMultipleEnemiesTaskGenerationInfo>(form.CreateReader());
			break;
			
		case "genDeliveryItems":
			TaskInfo = serializer.Deserialize<Events.ContractGeneration.TransportItemsTaskGenerationInfo>(form.CreateReader());
			break;
			
		case "genExtractAsteroids":
			TaskInfo = serializer.Deserialize<Events.ContractGeneration.ExtractMultipleAsteroidsTaskGenerationInfo>(form.CreateReader());
			break;
			
		case "genTakeItems":
			TaskInfo = serializer.Deserialize<Events.ContractGeneration.GetItemsFromMultipleFleetsTaskGenerationInfo>(form.CreateReader());
			break;
			
		case "genDiggingMinerals":
			TaskInfo = serializer.Deserialize<Events.ContractGeneration.ExtractMineralsTaskGenerationInfo>(form.CreateReader());
			break;
			
		case "genTrade":
			TaskInfo = serializer.Deserialize<Events.ContractGeneration.TradeItemsTaskGenerationInfo>(form.CreateReader());
			break;
		}
	}
}
