/*
 * Describes one ship's PvP loadout as a JSON object; because of OptIn, only the attributed fields
 * are written, under the short keys shown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class PvpShipInfo
{
    [JsonProperty("shId")]
    public int ShipTemplateID;

    [JsonProperty("ab")]
    public int[] AbilityIDs;

    [JsonProperty("eq")]
    public int[] EquipmentIDs;

    [JsonProperty("bId")]
    public int[] BeltIDs;

    [JsonProperty("bN")]
    public int[] BeltAmounts;

    [JsonProperty("md")]
    public int MaxDamage;
}
