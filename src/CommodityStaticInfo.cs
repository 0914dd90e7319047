/*
 * Static trade data for one commodity linked to an item ID, with separate price ranges for buying
 * and for selling, all bound from JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class CommodityStaticInfo
{
    public CommodityStaticInfo()
    {
    }

    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("item")]
    public int ItemID { get; private set; }

    [JsonProperty("title")]
    public string Name { get; private set; }

    [JsonProperty("description")]
    public string Description { get; private set; }

    [JsonProperty("minBuyingPrice")]
    public int MinBuyPrice { get; private set; }

    [JsonProperty("maxBuyingPrice")]
    public int MaxBuyPrice { get; private set; }

    [JsonProperty("minSalePrice")]
    public int MinSellPrice { get; private set; }

    [JsonProperty("maxSalePrice")]
    public int MaxSellPrice { get; private set; }

    /// <summary>
    /// Has no JSON binding, so deserialization leaves it at 0.
    /// </summary>
    public int Order { get; private set; }
}
