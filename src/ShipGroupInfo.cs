/*
 * Holds a titled group of ship classes read from JSON via opt-in properties.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class ShipGroupInfo
{
    [JsonProperty("shipTypesInGroup")]
    public ShipClass[] ShipClasses { get; private set; }

    [JsonProperty("title")]
    public string Name { get; private set; }
}
