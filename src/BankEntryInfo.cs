/*
 * Holds one bank shop entry read from JSON: its price, grid position, currency amount and optional
 * bonus. After the opted-in properties are set, the converter calls AdditionalDeserialize. That
 * method builds a box bonus from the raw bonus object and rewrites the store product ID on
 * Android. Init runs once the entries are parsed and rolls the fixed reward of each box bonus.
 */
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Rewards;
using System.Collections.Generic;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<BankEntryInfo>))]
public partial class BankEntryInfo : IAdditionalDeserializable
{
    [JsonProperty("real")]
    private int crystalsValue;
    [JsonProperty("credit")]
    private int creditsValue;

    [JsonProperty("ID")]
    public int ID { get; private set; }
    [JsonProperty("title")]
    public string Title { get; private set; }
    [JsonProperty("appleID")]
    public string AppleID { get; private set; }
    [JsonProperty("dollar")]
    public float DefaultPrice { get; private set; }
    [JsonProperty("row")]
    public int Row { get; private set; }
    [JsonProperty("column")]
    public int Column { get; private set; }
    [JsonProperty("bestBuying")]
    public bool IsBestBuying { get; private set; }

    /// <summary>
    /// An entry pays crystals whenever its real value is nonzero, and otherwise Value falls back to
    /// the credit amount. An entry with both values set pays crystals only.
    /// </summary>
    public bool IsCrystals { get { return this.crystalsValue != 0; } }

    public int Value { get { return this.IsCrystals ? this.crystalsValue : this.creditsValue; } }

    [JsonProperty("action")]
    public bool IsBonusActive { get; private set; }
    [JsonProperty("paymentNotConsideredInAction")]
    public bool IsActionMultiplierDiscarded { get; private set; }
    [JsonProperty("bonusIcon")]
    public string BonusIcon { get; private set; }
    [JsonProperty("bonusCondition")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Conditions.Condition BonusCondition { get; private set; }
    [JsonProperty("bonusDescription")]
    public string BonusDescription { get; private set; }
    [JsonProperty("bonusShortName")]
    public string BonusInfoWindowTitle { get; private set; }

    public IBonus Bonus { get; private set; }

    public SKProductData ServerInfo { get; set; }

    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        // Only the BonusBox type produces a Bonus; every other bonus type leaves it null.
        if(obj["bonus"] != null)
        {
            var bonusType = serializer.Deserialize<BonusTypes>(obj["bonus"]["func"].CreateReader());
            if(bonusType == BonusTypes.BonusBox)
            {
                this.Bonus = new BoxBonus(this.ID, serializer, obj["bonus"]);
            }
        }

        if(NativePlugin.IsAndroid())
        {
            // Maps the product ID to Android naming, for example "hd.dirPay5" becomes
            // "android.dirpay5".
            this.AppleID = this.AppleID.Replace("hd.", "android.").Replace("dirPay", "dirpay");
        }
    }

    public static void Init()
    {
        foreach(var entry in EditorParsedData.S.BankEntries.Values)
        {
            // The cast holds because AdditionalDeserialize only ever assigns a BoxBonus.
            if(entry.Bonus != null)
            {
                ((BoxBonus)entry.Bonus).FixReward(entry.ID, false);
            }
        }
    }

    public class BoxBonus : IBonus
    {
        private MultipleRewards reward;

        public BoxBonus(int parentId, JsonSerializer serializer, JToken t)
        {
            // Reads the reward list from the "arr.reward.1" key of the bonus object.
            this.reward = serializer.Deserialize<MultipleRewards>(t["arr.reward.1"].CreateReader());
        }

        public List<ItemIDAndAmount> FixedReward { get; private set; }

        public string FixedRewardDesc
        {
            get
            {
                // Builds one line per item: the store name, plus " xN" only for amounts above one,
                // so 3 of an item reads "Name x3".
                return string.Join("\n", this.FixedReward.Select(ida => ItemUtility.ItemReferences[ida.ID].StoreName + (ida.Amount > 1 ? " x" + ida.Amount : string.Empty)).ToArray());
            }
        }

        public void FixReward(int entryId, bool isNew)
        {
            // Expects the first reward to be a drop table. The drop is fixed for this entry ID
            // with isNew passed through, and it is kept so the description and the delivered box
            // list the same items.
            var dropTableReward = (DropTableReward)this.reward.Rewards[0];
            this.FixedReward = DropsManager.S.DropFromTablesFixed(dropTableReward.DropTableIDs.ToList(), null, entryId, isNew, 0f);
        }
    }

    /// <summary>
    /// Serialized through the prefix converter with the "special." prefix.
    /// </summary>
    [JsonConverter(typeof(EnumMemberPrefixJsonConverter))]
    [EnumMemberPrefix("special.")]
    public enum BonusTypes
    {
        Nil,
        ActionX2X3,
        BonusBox,
        Marafon,
    }
}
