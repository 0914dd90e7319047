using System;
using System.Collections.Generic;
using System.Linq;
using Items;
using System.Security.Principal;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;

/// <summary>
/// Contains information about types of the items and equipment in game.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ItemTypeInfo>))]
public class ItemTypeInfo : IAdditionalDeserializable
{

	// Да, тут одни сплошные кастыли.
	// (Некоторые костыли становятся неизбежным злом)
	[JsonProperty("title")]
	private string systemName;
	[JsonProperty("shortName")]
	private string gameName;

	#region Properties

	public string Name
	{
		// The short in-game name wins; the editor title is the fallback when it is null or empty.
		get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; }
	}

	[JsonProperty("code")]
    public ItemType Type { get; private set; }

	[JsonProperty("id")]
	public int ID { get; private set; }

	[JsonProperty("itemDescOnPanel")]
	public bool ShowDescriptionInTooltip { get; private set; }

	[JsonProperty("description")]
	public string InfoWindowDescription { get; private set; }

	[JsonProperty("specification")]
	public string PanelDescription { get; private set; }

	[JsonProperty("condition")]
	[JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition ItemGainCondition { get; private set; }

	// Message When "Condition" is not satisfied.
	[JsonProperty("condMessage")]
	public string ItemGainConditionFailedMessage { get; private set; }

	/// <summary>
	/// Flags of the type, e.g. whether its items can be traded; given as a number or as flag names.
	/// </summary>
	[JsonProperty("flags")]
	public ItemFlags Flags { get; private set; }

	// How to sort equipment thas is better.
	[JsonProperty("sort")]
	public int BetterEquipmentSortOrder { get; private set; }

	/// <summary>
	/// Order of the tooltip characteristics per type. Only for equipment.
	/// Keys are ItemStat codes (for example "itemDurability", "activationChance").
	/// </summary>
	public List<string> TooltipStatsOrder { get; private set; }

	/// <summary>
	/// Icon of the belt slot. Works only for equipment.
	/// </summary>
	[JsonProperty("slotIcon")]
	public string NewSlotsEmptyIcon { get; private set; }

	/// <summary>
	/// Description for user when slot is empty. Works only for equipment.
	/// </summary>
	[JsonProperty("slotDescription")]
	public string NewSlotsEmptyDescription { get; private set; }
	#endregion
	/// <summary>
	/// TooltipStatsOrder is not a JSON property; it is built here from a map of stat code to
	/// position, e.g. {"damage":2,"itemDurability":1} gives ["itemDurability","damage"]. Without
	/// that key it stays null.
	/// </summary>
	public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
	{
		//-----Fill TooltipStatsOrder property-----
		var sortez = obj["sortСharacteristics"];
		if (sortez != null)
		{
			TooltipStatsOrder = ((JObject)sortez).Properties()
			.OrderBy(a => a.Value.Value<int>())
			.Select(a => a.Name).ToList();
		}
	}

} // end of ItemTypeInfo class
