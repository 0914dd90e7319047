/*
 * Binds one reputation level from JSON: identity, display name, level limits, icons, race, and
 * rewards read through RewardJsonConverter. Members are read by default here, and the attributes
 * also bind the two private name fields.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptOut)]
public class ReputationInfo {
	[JsonProperty("id")]
	public int ID { get; private set; }
	[JsonProperty("title")]
	private string systemName;
	[JsonProperty("shortName")]
	private string gameName;
	/// <summary>
	/// The short name is shown when set; an empty or missing one falls back to the title.
	/// </summary>
	public string Name { get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; } }
	[JsonProperty("level")]
	public int Level { get; private set; }
	[JsonProperty("needLevel")]
	public int NeededPlayerLevel { get; private set; }
	[JsonProperty("iconInfo")]
	public string SpriteNameSmall { get; private set; }
	[JsonProperty("iconPersonage")]
	public string SpriteNameMedium { get; private set; }
	[JsonProperty("iconNewLevel")]
	public string SpriteNameBig { get; private set; }
	[JsonProperty("race")]
	public Races Race { get; private set; }
	[JsonProperty("reputation")]
	public int NeededReputation { get; private set; }
	/// <summary>
	/// Rewards and OpenedItems are both read with the same converter into MultipleRewards.
	/// </summary>
	[JsonProperty("rewards")]
	[JsonConverter(typeof(RewardJsonConverter))]
	public Rewards.MultipleRewards Rewards { get; private set; }
	[JsonProperty("openItems")]
	[JsonConverter(typeof(RewardJsonConverter))]
	public Rewards.MultipleRewards OpenedItems { get; private set; }
}
