/*
 * Holds the static description of a sales point read from JSON and turns its raw numbered demand,
 * equipment-demand and supply tables into typed ID-and-probability arrays once deserialization
 * finishes. Json.NET fills the private int[][] fields through the custom converter, and the
 * OnDeserialized hook then builds the public arrays from them. The public arrays are therefore
 * usable only after that hook has run.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using System.Runtime.Serialization;
using Data;

[JsonObject(MemberSerialization.OptIn)]
public class SalesPointStaticInfo
{
    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("title")]
    public string Name { get; private set; }

    [JsonProperty("description")]
    public string Description { get; private set; }

    [JsonProperty("supplyCount")]
    public int MinSupplyCount { get; private set; }

    [JsonProperty("demandCount")]
    public int MinDemandCount { get; private set; }

    [JsonProperty("outlet")]
    public ObjectTypeAndId Object { get; private set; }

    [JsonProperty("buyingUp")]
    public float LowBuyPricePercent { get; private set; }

    /// <summary>
    /// Raw rows from the "demand" key; each row is read as [id, percent], so every row needs at
    /// least two elements.
    /// </summary>
    [JsonConverter(typeof(NumberedArrayJsonConverter<int[]>))]
    [JsonProperty("demand")]
    private int[][] demand = null;

    [JsonConverter(typeof(NumberedArrayJsonConverter<int[]>))]
    [JsonProperty("demandItem")]
    private int[][] demandEquip = null;

    [JsonConverter(typeof(NumberedArrayJsonConverter<int[]>))]
    [JsonProperty("supply")]
    private int[][] supply = null;

    public CommodityOrItemIDAndProbability[] Demand { get; private set; }
    public CommodityOrItemIDAndProbability[] DemandEquip { get; private set; }
    public CommodityOrItemIDAndProbability[] Supply { get; private set; }

    /// <summary>
    /// Runs after Json.NET has populated the object. A missing table becomes an empty array, so
    /// callers never get null. Percent becomes a fraction: row [12, 35] gives ID 12 with
    /// Probability 0.35.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
        if (demand == null) Demand = new CommodityOrItemIDAndProbability[0];
        else Demand = demand.Select(a => new CommodityOrItemIDAndProbability(a[0], a[1] * 0.01f)).ToArray();
        if (supply == null) Supply = new CommodityOrItemIDAndProbability[0];
        else Supply = supply.Select(a => new CommodityOrItemIDAndProbability(a[0], a[1] * 0.01f)).ToArray();
        if (demandEquip == null) DemandEquip = new CommodityOrItemIDAndProbability[0];
        else DemandEquip = demandEquip.Select(a => new CommodityOrItemIDAndProbability(a[0], a[1] * 0.01f)).ToArray();
    }

    /// <summary>
    /// Immutable pair of an ID and the fractional probability produced by OnDeserialized.
    /// </summary>
    public class CommodityOrItemIDAndProbability
    {
        public CommodityOrItemIDAndProbability(int id, float prob)
        {
            ID = id;
            Probability = prob;
        }

        public int ID { get; private set; }
        public float Probability { get; private set; }
    }
}
