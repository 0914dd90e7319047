/*
 * A direct-purchase sale action that reads a product id, a default price and a combined reward
 * from its settings block. The product id is adjusted when running on Android.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewards;

public class DirectItemBuyAction : SaleAction
{
    public double DefaultPrice { get; private set; }
    public string ProductID { get; private set; }
    public Reward Reward { get; private set; }

    public DirectItemBuyAction() {}

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        base.AdditionalDeserialize(serializer, obj);

        var settings = obj["settings"];
        ProductID = settings["input.string.1"].Value<string>();

        // On Android every "hd." substring becomes "android." and every "dirPay" becomes "dirpay",
        // e.g. hd.dirPay5 becomes android.dirpay5.
        if (NativePlugin.IsAndroid())
        {
            ProductID = ProductID.Replace("hd.", "android.").Replace("dirPay", "dirpay");
        }

        DefaultPrice = settings["input.number.1"].Value<double>();

        var rewards = new List<Reward>();
        // The combined reward always holds two parts in this order: one unit of the item chosen in
        // window.items, then the reward parsed from reward.1.
        rewards.Add(new ItemReward(settings["window.items.number.1"]["id"].Value<int>(), 1));
        rewards.Add(Reward.Parse(settings["reward.1"]));

        Reward = new MultipleRewards(rewards);
    }
}
