/*
 * Prize definition read from JSON: ID, code, PvP rank ID, a ship reward and item rewards, with the
 * rank object resolved after loading.
 */
using Newtonsoft.Json;
using Rewards;

[JsonObject(MemberSerialization.OptIn)]
public class PrizeInfo
{
    public PrizeInfo()
    {

    }

    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("code")]
    public string Code { get; private set; }

    [JsonProperty("pvpRank")]
    public int PvpRankId { get; private set; }
    /// <summary>
    /// Not serialized; filled in OnDeserialized and left null when the ID is zero, negative or
    /// unknown.
    /// </summary>
    public ReputationInfo PvpRank { get; private set; }

    [JsonProperty("shipReward")]
    [JsonConverter(typeof(RewardJsonConverter))]
    public Reward ShipReward { get; private set; }

    [JsonProperty("rewards")]
    [JsonConverter(typeof(RewardJsonConverter))]
    public MultipleRewards ItemRewards { get; private set; }

    [System.Runtime.Serialization.OnDeserialized]
    void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        // Checks the key first, so a missing rank leaves PvpRank null instead of throwing.
        if ((PvpRankId > 0) && (Data.EditorParsedData.S.Reputations.ContainsKey(PvpRankId)))
        {
            PvpRank = Data.EditorParsedData.S.Reputations[PvpRankId];
        }
    }

    public static bool IsPrizeRecognized(string code)
    {
        // A code counts as recognized only when it is a key of the parsed prizes table.
        return Data.EditorParsedData.S.Prizes.ContainsKey(code);
    }



}
