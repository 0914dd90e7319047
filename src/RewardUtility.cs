/*
 * Helpers that flatten a reward tree and pick values out of it. GetRewards recurses through nested
 * MultipleRewards so that only leaf rewards are yielded. The public methods then filter those
 * leaves by type.
 */
using System.Collections.Generic;
using System.Linq;
using Rewards;

public static class RewardUtility
{
    public static IEnumerable<ItemReward> GetItems(this Reward reward)
    {
        // Items in nested groups are included, since the filter runs on the flattened leaves.
        return GetRewards(reward).OfType<ItemReward>();
    }

    /// <summary>
    /// Only the first GameMoneyReward found counts, and 0 is returned when there is none, e.g. a
    /// group with money 100 and 50 gives 100.
    /// </summary>
    public static int GetMoney(Reward reward)
    {
        var rewards = GetRewards(reward);

        var moneyReward = rewards.OfType<GameMoneyReward>().FirstOrDefault();
        return moneyReward == null ? 0 : moneyReward.GetNumericValue();
    }

    /// <summary>
    /// Like GetMoney but for RealMoneyReward, and usable as an extension method.
    /// </summary>
    public static int GetCrystals(this Reward reward)
    {
        var rewards = GetRewards(reward);

        var crystalsReward = rewards.OfType<RealMoneyReward>().FirstOrDefault();
        return crystalsReward == null ? 0 : crystalsReward.GetNumericValue();
    }

    public static int GetExperience(Reward reward)
    {
        var rewards = GetRewards(reward);

        var experienceReward = rewards.OfType<ExperienceReward>().FirstOrDefault();
        return experienceReward == null ? 0 : experienceReward.GetNumericValue();
    }

    private static IEnumerable<Reward> GetRewards(Reward reward)
    {
        // A group is flattened depth first, so its leaves come out in order; any other reward is
        // returned on its own through SingleItemAsEnumerable.
        var rewards = reward as MultipleRewards;
        return rewards != null
            ? rewards.Rewards.SelectMany(GetRewards)
            : reward.SingleItemAsEnumerable();
    }
}
