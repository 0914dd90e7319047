/*
 * Holds the static description of an ability, read from JSON. The attributes bind the plain
 * fields. AdditionalDeserialize then fills the members that need lookups or parsing: price, stats,
 * effects, intervals, target buffs and combo order. Name and Description are derived from the raw
 * text fields. ToString combines Name and ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

/// <summary>
/// With MemberSerialization.OptIn, only members marked JsonProperty are bound by the serializer;
/// every unmarked property here gets its value in AdditionalDeserialize or stays at its default.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<AbilityStaticInfo>))]
public class AbilityStaticInfo : IAdditionalDeserializable
{
	[JsonProperty("code")]
	public AbilityTypes Type { get; set; }

	[JsonProperty("id")]
	public int ID { get; private set; }

	[JsonProperty("ability")]
	public AbilityGroups Group { get; set; }

	/// <summary>
	/// Only the first inner array is used, read as [crystal item template id, amount].
	/// </summary>
	[JsonConverter(typeof(NumberedArrayJsonConverter<int[]>))]
	[JsonProperty("price")]
	private int[][] price;

	public UICrystalItem.CrystalTypes PriceCrystalType { get; private set; }

	public int PriceCrystalAmount { get; private set; }

	[JsonProperty("title")]
	private string systemName;

	[JsonProperty("shortName")]
	private string gameName;

	/// <summary>
	/// Falls back to the "title" text when "shortName" is null or empty.
	/// </summary>
	public string Name { get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; } }

	[JsonProperty("description")]
	private string rawDescription;

	public string Description { get; private set; }

	[JsonConverter(typeof(ConditionJsonConverter))]
	[JsonProperty("activationConditions")]
	public Conditions.Condition ActivationCondition { get; private set; }

	[JsonProperty("needEnergy")]
	public int EnergyCostOnUse { get; protected set; }

	public List<Effect> EffectsWhileUsing { get; private set; }

	[JsonProperty("weaponType")]
	public GunClass[] BaseAttackApplicableGunsClasses { get; private set; }

	public int NumShots { get; private set; }

	public float VolleyInterval { get; private set; }

	public float ShootInterval { get; private set; }

	public bool OverridesIntervals { get; private set; }

	/// <summary>
	/// Initialised inline, so the list is empty rather than null when the JSON has no "impacts"
	/// array.
	/// </summary>
	public List<BuffsWithConditionAndProbability> BuffsOnTarget = new List<BuffsWithConditionAndProbability>();

	[JsonProperty("abilityPos")]
	public int InterfacePosition { get; private set; }

	[JsonProperty("icon")]
	public string Icon { get; private set; }

	[JsonProperty("sound")]
	public string Sound { get; private set; }

	[JsonProperty("level")]
	public int Level { get; private set; }

	[JsonProperty("grade")]
	public int SubLevel { get; private set; }

	[JsonProperty("needLevel")]
	public int NeededPlayerLevel { get; private set; }

	[JsonProperty("shieldDisabledOnThisTurn")]
	public bool DisablesShieldNextTurn { get; private set; }

	[JsonProperty("increaseEnergyOnThisTurn")]
	public float NextTurnAlphaEnergyGainMultiplier { get; private set; }

	/// <summary>
	/// Null when "stats" has no "damage" entry, because ReadRange returns null for an absent token.
	/// </summary>
	public RandomRange Damage { get; private set; }

	public RandomRange WeaponDamageRange { get; private set; }

	public float CritRatingMultiplier { get; private set; }

	/// <summary>
	/// Nullable so that an absent "fixedCritRating" (null) stays distinct from an explicit 0.
	/// </summary>
	public float? FixedCritRating { get; private set; }

	public bool IsIgnoringShield { get; private set; }

	public bool IsAlwaysHits { get; private set; }

	[JsonProperty("race")]
	public Races Race { get; private set; }

	public string[] ComboOrder { get; private set; }

	/// <summary>
	/// Fills what the attributes cannot: the first price entry [crystal item id, amount] gives the
	/// crystal colour and amount; "stats" gives damage ranges, shot count and intervals, and its
	/// entries named after EffectTypes members the effects; "impacts" lists the buffs put on the
	/// target; "combosOrder" is split at commas, semicolons or spaces.
	/// </summary>
	public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
	{
		// Without a price, PriceCrystalType and PriceCrystalAmount keep their defaults. With a
		// price, First throws if no power crystal has the given template id, and an inner array
		// shorter than two elements throws on the index.
		if (price != null && price.Length > 0)
		{
			PriceCrystalType = ItemUtility.PowerCrystals.First(a => a.Value.TemplateID == price[0][0]).Key;
			PriceCrystalAmount = price[0][1];
		}

		Description = rawDescription;

		// A missing "stats" value, or one that is not an object, becomes an empty object, so every
		// lookup below sees null.
		var stats = obj["stats"] as JObject ?? new JObject();
		// Each stats property goes through Effect.TryParse; null results are filtered out, so the
		// list holds only the properties it accepts.
		EffectsWhileUsing = stats.Properties().Select(Effect.TryParse).Where(a => a != null).ToList();
		Damage = ReadRange(stats["damage"]);
		WeaponDamageRange = ReadRange(stats["weaponDamage"]);
		NumShots = stats["numberOfShoots"].ValueDefaultIfNull<int>();
		CritRatingMultiplier = stats["critRating"].ValueDefaultIfNull<float>();
		// Checked for null explicitly, so the property is null rather than 0 when the key is
		// missing.
		FixedCritRating = stats["fixedCritRating"] == null ? (float?)null : stats["fixedCritRating"].Value<float>();
		IsIgnoringShield = stats["shieldIgnore"].ValueDefaultIfNull<bool>();
		// Taken from the parsed effects, not from a stats key, so EffectsWhileUsing must already
		// be filled.
		IsAlwaysHits = EffectsWhileUsing.Any(a => a.Type == EffectTypes.WeaponAlwaysHits);

		// Both intervals are overridden together, as in the gun's own [shot, volley] pair.
		var intervals = stats["shootingInterval"] as JArray;
		// The array must have at least two elements. When it is absent, both intervals stay 0 and
		// OverridesIntervals is false.
		OverridesIntervals = intervals != null;
		if (OverridesIntervals)
		{
			ShootInterval = intervals[0].Value<float>();
			VolleyInterval = intervals[1].Value<float>();
		}

		var impacts = obj["impacts"] as JArray;
		if (impacts != null)
		{
			BuffsOnTarget.AddRange(impacts.Select(a => new BuffsWithConditionAndProbability(a)));
		}

		// When "combosOrder" is missing or empty, ComboOrder stays null. For example, "a, b;c"
		// becomes ["a", "b", "c"], because empty pieces between separators are removed.
		if (!string.IsNullOrEmpty(comboOrderDelimited))
		{
			ComboOrder = comboOrderDelimited.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	/// <summary>
	/// A [min, max] pair or a single number; null when absent.
	/// </summary>
	private static RandomRange ReadRange(JToken t)
	{
		if (t == null)
		{
			return null;
		}
		// A single number such as 5 gives RandomRange(5, 5), a fixed value.
		return t.Type == JTokenType.Array ? new RandomRange((JArray)t) : new RandomRange(t.Value<float>(), t.Value<float>());
	}

	public override string ToString()
	{
		// For example, "Laser [12]".
		return Name + " [" + ID + "]";
	}

	/// <summary>
	/// Bound by its JsonProperty like the fields above, so comboOrderDelimited is already set when
	/// AdditionalDeserialize runs.
	/// </summary>
	[JsonProperty("combosOrder")]
	private string comboOrderDelimited;
}
