/*
 * Starter-pack sale action that reads its ship id, discount percentages and combined reward from
 * the "settings" object after the base deserialization.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Linq;

#endregion



public class StarterPackAction : SaleAction
{
    public int ShipID { get; private set; }
    public int[] DiscountPercent { get; private set; }
    public Rewards.Reward Reward { get; private set; }

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        base.AdditionalDeserialize(serializer, obj);

        var settings = obj["settings"];
        this.ShipID = settings["window.ships.number.1"]["id"].ValueDefaultIfNull<int>();
        // Produces one int per element of the special array, taken from each element's number
        // field.
        this.DiscountPercent = settings["arr.special.1"].Select(a => (int)a["input.number.1"]).ToArray();
        // Every entry of the reward array goes into one MultipleRewards.
        this.Reward = new Rewards.MultipleRewards((JArray)settings["arr.reward.1"]);
    }
}
