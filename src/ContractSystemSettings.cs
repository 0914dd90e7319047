/*
 * Holds the contract system's tuning values loaded from JSON and exposes them through the static
 * S. Every constructor call overwrites S with the new instance. Json.NET fills the
 * attribute-mapped properties. AdditionalDeserialize reads the level bounds and the four
 * generation coefficient groups from the raw object, so those keep their defaults until it has
 * run. The level-ranged contract count and reload interval are looked up against the current
 * player level on each read, so they follow the player's level without reloading the settings.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ContractSystemSettings>))]
public class ContractSystemSettings : IAdditionalDeserializable
{
	public static ContractSystemSettings S { get; private set; }

	public ContractSystemSettings() { S = this; }

	[JsonProperty("condActivation")]
	[JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition ContractSystemActivationCondition { get; private set; }
	[JsonProperty("condActivationTimeCont")]
	[JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition GeneratedContractsActivationCondition { get; private set; }
	[JsonProperty("contractListReloadCost")]
	public int ListReloadCost { get; private set; }

	/// <summary>
	/// Each row is read as [value, minLevel, maxLevel], with both bounds inclusive. Rows [3, 1, 10]
	/// and [5, 11, 20] give 3 at level 10 and 5 at level 11. A level outside every row yields 0,
	/// and two rows covering the same level make SingleOrDefault throw.
	/// </summary>
	[JsonProperty("contractAtLevels")]
	private int[][] numContractsForLevelRange;
	public int NumAvailableContracts
	{
		get
		{
			var range = numContractsForLevelRange.SingleOrDefault(a => PlayerContext.S.Level >= a[1] && PlayerContext.S.Level <= a[2]);
			return range == null ? 0 : range[0];
		}
	}

	/// <summary>
	/// Uses the same row layout and lookup as numContractsForLevelRange and returns the reload
	/// interval for the current level, or 0.
	/// </summary>
	[JsonProperty("contractListReloadTime")]
	private int[][] listReloadIntervalForLevelRange;
	public int ListReloadInterval
	{
		get
		{
			var range = listReloadIntervalForLevelRange.SingleOrDefault(a => PlayerContext.S.Level >= a[1] && PlayerContext.S.Level <= a[2]);
			return range == null ? 0 : range[0];
		}
	}

	[JsonProperty("contractUnicGroup")]
	public string DefaultContractUniqueInListID { get; private set; }

	[JsonProperty("probability")]
	public int DefaultContractProbability { get; private set; }

	[JsonProperty("contractDuration")]
	public int DefaultContractDuration { get; private set; }

	/// <summary>
	/// These two are not mapped by attributes. They are set from the two-element
	/// contractLevels["1"] array in AdditionalDeserialize.
	/// </summary>
	public int DefaultContractMinLevel { get; private set; }
	public int DefaultContractMaxLevel { get; private set; }

	[JsonProperty("contractPriority")]
	public int DefaultContractUpdatePriority { get; private set; }

	[JsonProperty("contractReload")]
	public int DefaultContractCooldownInTurns { get; private set; }

	[JsonProperty("contractExtensionCost")]
	public int DefaultContractExtendPrice { get; private set; }

	public GeneratedContractCoeffs GeneratedCreditsCoeff { get; private set; }
	public GeneratedContractCoeffs GeneratedXPCoeff { get; private set; }
	public GeneratedContractCoeffs GeneratedRealExtendCoeff { get; private set; }
	public GeneratedDifficultyCoeffs GeneratedDifficultyCoeff { get; private set; }

	[JsonObject(MemberSerialization.OptIn)]
	public class GeneratedContractCoeffs
	{
		[JsonProperty("input.number.1")]
		public float LevelDiff { get; private set; }
		[JsonProperty("input.number.2")]
		public float Amount { get; private set; }
		[JsonProperty("input.number.3")]
		public float Time { get; private set; }
		[JsonProperty("input.number.4")]
		public float Difficulty { get; private set; }
	}
	[JsonObject(MemberSerialization.OptIn)]
	public class GeneratedDifficultyCoeffs
	{
		[JsonProperty("input.number.1")]
		public float Easy { get; private set; }
		[JsonProperty("input.number.2")]
		public float Normal { get; private set; }
		[JsonProperty("input.number.3")]
		public float Hard { get; private set; }
		[JsonProperty("input.number.4")]
		public float Nightmare { get; private set; }
		[JsonProperty("input.number.5")]
		public float Impossible { get; private set; }

		/// <summary>
		/// Config values are percentages, so a Hard value of 150 returns 1.5. Any enum value
		/// without a case throws.
		/// </summary>
		public float GetCoeff(GeneratedContractDifficulty diff)
		{
			switch (diff)
			{
				case GeneratedContractDifficulty.Easy: return Easy * 0.01f;
				case GeneratedContractDifficulty.Normal: return Normal * 0.01f;
				case GeneratedContractDifficulty.Hard: return Hard * 0.01f;
				case GeneratedContractDifficulty.Nightmare: return Nightmare * 0.01f;
				case GeneratedContractDifficulty.Impossible: return Impossible * 0.01f;
				default: throw new System.Exception("WTF");
			}
		}
	}

	public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
	{
		// A missing contractLevels, or a "1" entry that is absent or does not have exactly two
		// elements, returns early. That also leaves all four coefficient groups unset.
		var contractLevels = obj["contractLevels"];
		if (contractLevels == null) return;
		var levelRange = (JArray)contractLevels["1"];
		if (levelRange == null || levelRange.Count != 2) return;
		DefaultContractMinLevel = levelRange[0].Value<int>();
		DefaultContractMaxLevel = levelRange[1].Value<int>();

		// genSettings must hold exactly one entry for each func name below, because Single throws
		// on none or several. Each matching entry is deserialized into its coefficient type
		// through its "input.number.N" keys.
		var coeffs = (JArray)obj["genSettings"];
		GeneratedCreditsCoeff = serializer.Deserialize<GeneratedContractCoeffs>(coeffs.Single(a => a["func"].Value<string>() == "subject.creditsForComplet").CreateReader());
		GeneratedXPCoeff = serializer.Deserialize<GeneratedContractCoeffs>(coeffs.Single(a => a["func"].Value<string>() == "subject.expForComplet").CreateReader());
		GeneratedRealExtendCoeff = serializer.Deserialize<GeneratedContractCoeffs>(coeffs.Single(a => a["func"].Value<string>() == "subject.realsForProlong").CreateReader());
		GeneratedDifficultyCoeff = serializer.Deserialize<GeneratedDifficultyCoeffs>(coeffs.Single(a => a["func"].Value<string>() == "subject.difficultySettings").CreateReader());
	}
}
