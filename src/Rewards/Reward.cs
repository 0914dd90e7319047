/*
 * The base of all reward kinds. Each subclass implements Claim and may report a numeric value.
 * Parse picks a subclass from the text after the "reward." prefix of a JSON node's func field.
 * ShowAnimatedRewardText queues flying combat text behind a shared semaphore of count one, so
 * texts from several rewards take turns before each reward action runs.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Rewards {
    public abstract class Reward {
        /// <summary>
        /// Static asynchronous semaphore for the game reward flying text.
        /// Obviously should only be waited during the rewarding process.
        /// </summary>
        public static AsyncSemaphore RewardFlyingTextSemaphore = new AsyncSemaphore("RewardsSemaphore", 1);

        public string Source { get; set; }

        public abstract void Claim(object source, bool isTextAnimated = true, bool itemRewardShouldGoIntoStorage=false, bool ignoreMaxCount=false, bool replaceItemsSilently = false);

        /// <summary>
        /// Reward kinds without a numeric amount return 0, which RewardUtility reports as no money,
        /// crystals or experience.
        /// </summary>
        public virtual int GetNumericValue() {
            return 0;
        }

        public static Reward Parse(JToken t) {
            // Substring removes the "reward." prefix without checking it, e.g. reward.dropItem
            // gives dropItem; a func shorter than the prefix throws.
            string type = t["func"].Value<string>().Substring("reward.".Length);

            switch (type) {
                case "experience":
                case "dropExperience":
                    return new ExperienceReward(t);
                case "ingameMoney":
                case "dropIngameMoney":
                    return new GameMoneyReward(t);
                // Unlike the other cases, this one is built from the input.number.1 value through
                // GetDifferenceReward instead of from the whole node.
                case "deficitIngameMoney":
                    return GameMoneyReward.GetDifferenceReward(t["input.number.1"].Value<int>());
                case "reputation":
                case "dropReputation":
                    return new ReputationReward(t);
                case "realMoney":
                case "dropRealMoney":
                    return new RealMoneyReward(t);
                case "rewardItem":
                case "dropItem":
                case "openItem":
                    return new ItemReward(t);
                case "rewardGroupItems":
                    return new MultipleRewards(t);
                case "rewardItemInGroup":
                    return new OneFromGroupReward(t);
                case "loot":
                    return new DropTableReward(t);
                case "artifact":
                    return new ActivateArtifactReward(t);
                case "ship":
                case "openShip":
                    return new ShipReward(t);
                default:
                    // An unknown type throws rather than being skipped, so the exception reaches
                    // the caller, such as DirectItemBuyAction's deserialization.
                    throw new ArgumentException("Undefined reward type: " + type);
            }
        }


        protected void ShowAnimatedRewardText(FlyingNumbers.FlyNumberType type, string text, Action rewardAction, float delay) {
            // The steps are: take the semaphore, wait delay in game time, release it and show the
            // text, then wait 1.5 more game time and run rewardAction. Releasing before that last
            // wait means only the texts are serialized.
            new Async()
            .WaitOne(RewardFlyingTextSemaphore)
            .WaitGameTime(delay)
            .Do(() => {
                RewardFlyingTextSemaphore.Release();
                // Without a free-space player the text is skipped, but rewardAction still runs
                // later in the chain.
                if (PlayerContext.S.FreeSpacePlayer != null) {
                    PlayerContext.S.FreeSpacePlayer.ShowInScrollCombatText(type, text);
                }
            })
            .WaitGameTime(1.5f).Do(rewardAction)
            .Run();
        }
    }
}
