/*
 * Stores a reward as plain records so a save can hold it. The constructor flattens items and
 * positive resource amounts into a list. Execution rebuilds matching rewards, claims them together
 * and then removes the op from the manager.
 */
using Newtonsoft.Json;
using Rewards;


namespace SavedAsyncOps
{
    public class GainReward : SavedAsyncOp
    {
        public GainReward()
        {
        }


        /// <summary>
        /// Adds one record per item, then up to three resource records; for example, 50 experience,
        /// 0 money and 5 crystals yields an Exp record of 50 and a Crystals record of 5.
        /// </summary>
        public GainReward(
            Reward reward,
            bool isTextAnimated,
            bool itemRewardShouldGoIntoStorage)
        {
            this.isTextAnimated = isTextAnimated;
            this.itemRewardShouldGoIntoStorage = itemRewardShouldGoIntoStorage;

            rewards = new System.Collections.Generic.List<SReward>();

            foreach (var item in RewardUtility.GetItems(reward))
            {
                rewards.Add(new SRewardItem { ItemIDAndAmount = new ItemIDAndAmount(item.ItemTemplateID, item.Amount) });
            }

            var exp = RewardUtility.GetExperience(reward);
            var money = RewardUtility.GetMoney(reward);
            var crystals = RewardUtility.GetCrystals(reward);
            if (exp > 0)
            {
                // Type is left unset, so it keeps the enum's first value, Exp.
                rewards.Add(new SRewardResource { Amount = exp });
            }
            if (money > 0)
            {
                rewards.Add(new SRewardResource { Type = SRewardResource.Types.Money, Amount = money});
            }
            if (crystals > 0)
            {
                rewards.Add(new SRewardResource { Type = SRewardResource.Types.Crystals, Amount = crystals});
            }
        }


        /// <summary>
        /// Maps each record back to a reward, in recorded order, inside one MultipleRewards, so the
        /// whole list is claimed in a single call with the saved flags.
        /// </summary>
        public override void ExecuteNormally()
        {
            var multipleReward = new MultipleRewards();
            foreach (var sreward in rewards)
            {
                Reward reward = null;

                if (sreward is SRewardItem)
                {
                    var itemIDAndAmount = ((SRewardItem)sreward).ItemIDAndAmount;
                    reward = new ItemReward(itemIDAndAmount.ID, itemIDAndAmount.Amount);
                }
                else if (sreward is SRewardResource)
                {
                    var sres = (SRewardResource) sreward;
                    switch (sres.Type)
                    {
                        // Crystals map to RealMoneyReward and Money to GameMoneyReward; keep this
                        // in step with the constructor's GetCrystals and GetMoney reads.
                        case SRewardResource.Types.Crystals:
                            reward = new RealMoneyReward(sres.Amount);
                            break;
                        case SRewardResource.Types.Exp:
                            reward = new ExperienceReward(sres.Amount);
                            break;
                        case SRewardResource.Types.Money:
                            reward = new GameMoneyReward(sres.Amount);
                            break;
                    }
                }
                else
                {
                    // Any other SReward subclass has no mapping, so execution stops here before
                    // anything is claimed.
                    throw new System.NotSupportedException();
                }
                multipleReward.Rewards.Add(reward);
            }
            multipleReward.Claim(
                                 null,
                                 isTextAnimated: isTextAnimated,
                                 itemRewardShouldGoIntoStorage: itemRewardShouldGoIntoStorage);

            // Removal from the manager happens only after Claim returns; if Claim throws, the op
            // stays pending.
            base.ExecuteNormally();
        }


        [JsonProperty]
        private System.Collections.Generic.List<SReward> rewards;

        [JsonProperty]
        private bool isTextAnimated;

        [JsonProperty]
        private bool itemRewardShouldGoIntoStorage;

        [JsonObject]
        private abstract class SReward
        {
        }

        private class SRewardResource : SReward
        {
            public enum Types
            {
                Exp,
                Money,
                Crystals
            }

            /// <summary>
            /// The enum is stored by name, and Include makes Type be written even when it equals
            /// the default, Exp.
            /// </summary>
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public Types Type;


            [JsonProperty]
            public int Amount;
        }

        private class SRewardItem : SReward
        {
            [JsonProperty]
            public ItemIDAndAmount ItemIDAndAmount;
        }
    }
}
