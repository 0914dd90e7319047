/*
 * Holds one ship of a fleet template. Opt-in serialization fills only the attribute-mapped stats
 * and flags, and AdditionalDeserialize adds the ship template ID and the item list from nested
 * JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(AdditionalDeserializeJsonConverter<FleetShipInfo>))]
[JsonObject(MemberSerialization.OptIn)]
public class FleetShipInfo : IAdditionalDeserializable
{
    public int ShipTemplateID { get; private set; }

    [JsonProperty("input.tstring.1")]
    public string Name { get; private set; }

    [JsonProperty("input.bool.1")]
    public bool IsLeaderShip { get; private set; }

    [JsonProperty("input.bool.2")]
    public bool IsShieldDisabled { get; private set; }

    [JsonProperty("input.number.1")]
    public int HP { get; private set; }

    [JsonProperty("input.number.2")]
    public int AttackPower { get; private set; }

    [JsonProperty("input.number.3")]
    public int Speed { get; private set; }

    [JsonProperty("input.number.4")]
    public int Agility { get; private set; }

    [JsonProperty("input.number.5")]
    public int Crit { get; private set; }

    [JsonProperty("input.number.6")]
    public int RocketVolleyCount { get; private set; }

    public List<ItemIDAndAmount> Items { get; private set; }

    [JsonProperty("func")]
    public FleetShipInfoTypes Type { get; private set; }

    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        ShipTemplateID = obj["window.ships.number.1"]["id"].Value<int>();
        // Items from the plain item array get amount -1. The "arr.window.items.number.1" key is
        // required, since a missing one makes the cast yield null and Select throw.
        Items = ((JArray)obj["arr.window.items.number.1"]).Select(a => new ItemIDAndAmount(a["id"].Value<int>(), -1)).ToList();
        // Optional entries with explicit amounts are appended after the plain ones, e.g. items
        // [{id:5}] plus special [{item 7, amount 3}] give [(5, -1), (7, 3)].
        if (obj["arr.special.1"] != null)
        {
            Items.AddRange(((JArray)obj["arr.special.1"]).Select(a => new ItemIDAndAmount(a["window.items.number.1"]["id"].Value<int>(), a["input.number.1"].Value<int>())));
        }
    }
}
