/*
 * Holds an item reward by template id and amount. The ExecuteNormally override itself only calls
 * the base method. After a load, ExecuteAfterLoad rebuilds the reward, claims it, and reports the
 * operation finished to the manager.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


#endregion



namespace SavedAsyncOps
{
    public class GainItem : SavedAsyncOp
    {
        /// <summary>
        /// Not serialized. After a load it is null until ExecuteAfterLoad recreates it from itemId
        /// and amount.
        /// </summary>
        private Rewards.ItemReward reward;
        [JsonProperty]
        private int itemId;
        [JsonProperty]
        private int amount;

        public GainItem() { }
        public GainItem(Rewards.ItemReward reward)
        {
            this.reward = reward;
            this.itemId = reward.ItemTemplateID;
            this.amount = reward.Amount;
        }

        public override void ExecuteNormally()
        {
            base.ExecuteNormally();
        }

        public override void ExecuteAfterLoad()
        {
            this.reward = new Rewards.ItemReward(this.itemId, this.amount);
            this.reward.Claim(null, false, false, true, false);
            // FinishOp is called directly here, because this path does not go through
            // base.ExecuteNormally.
            SavedAsyncOpsManager.S.FinishOp(this);
        }
    }
}
