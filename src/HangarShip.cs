/*
 * Holds a ship template ID and an optional expiration time; opt-in serialization writes only these
 * two properties to JSON.
 */
using Newtonsoft.Json;
using System;

[JsonObject(MemberSerialization.OptIn)]
public class HangarShip
{
    /// <summary>
    /// If expirationTime is omitted, ExpirationTime stays null.
    /// </summary>
    public HangarShip(int tid, DateTime? expirationTime = null)
    {
        ShipTemplateID = tid;
        ExpirationTime = expirationTime;
    }
    [JsonProperty]
    public int ShipTemplateID { get; private set; }
    [JsonProperty]
    public DateTime? ExpirationTime { get; private set; }
}
