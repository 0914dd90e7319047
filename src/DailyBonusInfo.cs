/*
 * Holds the daily bonus configuration read from JSON: an activation condition, five artifact
 * completion stage strings, four artifact parts with enabled and disabled variants, four per-day
 * rewards and a final artifact reward. Json.NET fills the private fields, then OnDeserialized
 * packs them into ordered arrays for callers. The static S points at the most recently constructed
 * instance.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class DailyBonusInfo
{
	public DailyBonusInfo() { S = this; }
	public static DailyBonusInfo S { get; private set; }

	[JsonProperty("condActivation")]
	[JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition ActivationCondition { get; private set; }

	[JsonProperty("defaultStageArtefact")]
	private string artifactCompletionStage0;
	[JsonProperty("firstStageArtefact")]
	private string artifactCompletionStage1;
	[JsonProperty("secondStageArtefact")]
	private string artifactCompletionStage2;
	[JsonProperty("thirdStageArtefact")]
	private string artifactCompletionStage3;
	[JsonProperty("fullArtefact")]
	private string artifactCompletionStage4;
	[JsonProperty("firstArtefactPart")]
	private string[][] artifactPart0;
	[JsonProperty("secondArtefactPart")]
	private string[][] artifactPart1;
	[JsonProperty("thirdArtefactPart")]
	private string[][] artifactPart2;
	[JsonProperty("fourthArtefactPart")]
	private string[][] artifactPart3;

	public string[] ArtifactCompletionStages { get; private set; }
	public string[] ArtifactParts { get; private set; }
	public string[] ArtifactDisabledParts { get; private set; }

	[JsonProperty("finalReward")]
	[JsonConverter(typeof(RewardJsonConverter))]
	public Rewards.Reward ArtifactReward { get; private set; }

	[JsonProperty("firstDayReward")]
	[JsonConverter(typeof(RewardJsonConverter))]
	private Rewards.Reward reward1;
	[JsonProperty("secondDayReward")]
	[JsonConverter(typeof(RewardJsonConverter))]
	private Rewards.Reward reward2;
	[JsonProperty("thirdDayReward")]
	[JsonConverter(typeof(RewardJsonConverter))]
	private Rewards.Reward reward3;
	[JsonProperty("fourthDayReward")]
	[JsonConverter(typeof(RewardJsonConverter))]
	private Rewards.Reward reward4;

	public Rewards.Reward[] DailyRewards { get; private set; }

	/// <summary>
	/// Runs after Json.NET has set the fields, so the arrays are built from loaded values. Stage
	/// indexes 0 to 4 follow the default, first, second, third and full stages, and the rewards run
	/// from the first to the fourth day. Only the first row of each part array is read, with [0][0]
	/// as the part and [0][1] as its disabled form. A missing part array, or a first row shorter
	/// than two, throws here.
	/// </summary>
	[OnDeserialized]
	private void OnDeserialized(StreamingContext context)
	{
		ArtifactCompletionStages = new[] { artifactCompletionStage0, artifactCompletionStage1, artifactCompletionStage2, artifactCompletionStage3, artifactCompletionStage4 };
		ArtifactParts = new[] { artifactPart0[0][0], artifactPart1[0][0], artifactPart2[0][0], artifactPart3[0][0] };
		ArtifactDisabledParts = new[] { artifactPart0[0][1], artifactPart1[0][1], artifactPart2[0][1], artifactPart3[0][1] };
		DailyRewards = new[] { reward1, reward2, reward3, reward4 };
	}
}
