/*
 * Reward types read their settings from editor JSON tokens or take them directly, and apply them
 * to PlayerContext.S when Claim is called. Experience and money are wrapped in
 * SavedAsyncOps.GainResource ops, which are launched first. Each op is then executed at once, or
 * from the callback handed to ShowAnimatedRewardText when flying text is shown in free space
 * outside minimap mode. Item and drop-table rewards add items to the inventory or station storage,
 * then report and label each entry of the list the add call returns. MultipleRewards and
 * OneFromGroupReward hold child rewards built with Reward.Parse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Rewards
{
    /// <summary>
    /// Activates an artifact buff for TimeHours. Artifact is read from ItemUtility.ItemReferences
    /// through an as cast, so an item of another type leaves it null.
    /// </summary>
    public class ActivateArtifactReward : Reward
    {
        public Items.NewArtifact Artifact { get; private set; }
        public int TimeHours { get; private set; }

        public ActivateArtifactReward(JToken t)
            : base()
        {
            Artifact = ItemUtility.ItemReferences[t["window.items.number.1"]["id"].Value<int>()] as Items.NewArtifact;
            TimeHours = t["input.number.1"].Value<int>();
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently)
        {
            // The source must be a ComplexEvent; any other non-null object makes this cast throw.
            ComplexEvent ce = (ComplexEvent)source;
            PlayerContext.S.ArtifactBuffs.ActivateByComplexEvent(Artifact, TimeHours, ce);
        }
    }

    /// <summary>
    /// Rolls drop tables through DropsManager and hands out the results like item rewards.
    /// </summary>
    public class DropTableReward : Reward
    {
        public int[] DropTableIDs { get; private set; }
        public Conditions.Condition Condition { get; private set; }

        public DropTableReward(JToken t)
            : base()
        {
            JArray items = (JArray)t["arr.window.drops.number.1"];
            DropTableIDs = items.Select(a => a["id"].Value<int>()).ToArray();
            // Condition is only stored here and exposed; this Claim does not read it. The int[]
            // constructor uses a TrueCondition instead.
            Condition = Conditions.Condition.ParseArrayDefaultsToAnd((JArray)t["arr.cond.1"], true);
        }

        public DropTableReward(int[] tableIds)
            : base()
        {
            DropTableIDs = tableIds;
            Condition = new Conditions.TrueCondition();
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            // Each drop becomes player items. They go to station storage when
            // itemRewardShouldGoIntoStorage is set, otherwise to the inventory, honouring
            // ignoreMaxCount.
            var drops = DropsManager.S.DropFromTables(DropTableIDs.ToList(), source, 0);
            foreach (var item in drops)
            {
                var itemInstances = ItemUtility.CreateItemsForPlayer(item.ID, item.Amount);
                List<ItemIDAndAmount> restAmount;
                if (itemRewardShouldGoIntoStorage)
                {
                    restAmount = PlayerContext.S.StationStorage.AddItem(itemInstances, false);
                }
                else
                {
                    restAmount = PlayerContext.S.Inventory.AddItem(itemInstances,ignoreMaxCount);
                }
                // Every entry of the list AddItem returns is reported under this reward's Source.
                // If text animation applies, the entry is also shown. The null check on
                // FreeSpaceLevel.S lets the label step be skipped when no free-space level exists.
                foreach (var remainItem in restAmount)
                {
                    PlayerContext.S.AutoSetBattleOrb();
                    SocialStats.S.ReportDataGeneralMetric(Source, remainItem.ID, remainItem.Amount, PlayerContext.S.Level, 0, string.Empty, string.Empty);
                    if (isTextAnimated
                        && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace
                        && FreeSpaceLevel.S != null
                        && !FreeSpaceLevel.S.IsInMinimapMode)
                    {
                        Item itemToShow = ItemUtility.ItemReferences[remainItem.ID];
                        string label;
                        // Minerals and quest items are labelled by name, and other items by their
                        // type string, as in "Name x3".
                        if (itemToShow.Type == ItemType.Mineral
                            || itemToShow.Group == ItemGroup.QuestItems)
                        {
                            label = itemToShow.Name + " x" + remainItem.Amount.ToString();
                        }
                        else
                        {
                            label = itemToShow.TypeString + " x" + remainItem.Amount.ToString();
                        }

                        // Goods are tested before quality, so they always use TradeItem. Any
                        // quality other than the three listed keeps DamageNormal.
                        FlyingNumbers.FlyNumberType type = FlyingNumbers.FlyNumberType.DamageNormal;
                        if (itemToShow.Group == ItemGroup.Goods)
                        {
                            type = FlyingNumbers.FlyNumberType.TradeItem;
                        }
                        else if (itemToShow.Quality == ItemQuality.Common)
                        {
                            type = FlyingNumbers.FlyNumberType.CommonItem;
                        }
                        else if (itemToShow.Quality == ItemQuality.Advanced)
                        {
                            type = FlyingNumbers.FlyNumberType.AdvancedItem;
                        }
                        else if (itemToShow.Quality == ItemQuality.Rare)
                        {
                            type = FlyingNumbers.FlyNumberType.RareItem;
                        }

                        // The callback is empty because the items were already added before the
                        // text appears.
                        ShowAnimatedRewardText(type, label, () => { },
                            Data.EditorParsedData.S.Settings["delayToLootMessage"].Value<float>());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grants a fixed experience amount, which an artifact bonus can raise.
    /// </summary>
    public class ExperienceReward : Reward
    {
        private readonly int amount;

        public ExperienceReward(JToken t)
            : base()
        {
            amount = t["input.number.1"].Value<int>();
        }

        public ExperienceReward(int amount)
            : base()
        {
            this.amount = amount;
        }

        public override int GetNumericValue()
        {
            return amount;
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            if (amount > 0)
            {
                int expAmount = amount;
                // The AddExpRewardPercent effect applies only when the source is a
                // NewFreeSpaceFleet. A Value of 50 turns 200 into about 200 × 1.5 = 300, and the
                // int cast truncates toward zero.
                ShipParameterEffect bonus = PlayerContext.S.ArtifactBuffs.Effects.FirstOrDefault(a => a.Type == EffectTypes.AddExpRewardPercent);
                if (bonus != null && source is NewFreeSpaceFleet)
                {
                    expAmount = (int)(expAmount * (1 + bonus.Value * 0.01f));
                }

                // The op is launched before it runs. When flying text is shown, ExecuteNormally is
                // deferred to the text callback; otherwise it runs immediately. Amounts of zero or
                // less skip all of this.
                var expGainOp = new SavedAsyncOps.GainResource(SavedAsyncOps.GainResource.ResourceType.Exp, expAmount);

                SavedAsyncOpsManager.S.LaunchOp(expGainOp);

                if ((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace) && !FreeSpaceLevel.S.IsInMinimapMode && isTextAnimated)
                {
                    ShowAnimatedRewardText(FlyingNumbers.FlyNumberType.Experience,
                       "+" + expAmount.ToString() + " " + Localization.Instance.Get("FreeSpace.Exp")
                       , () => expGainOp.ExecuteNormally(),
                        Data.EditorParsedData.S.Settings["delayToLootMessage"].Value<float>());
                }
                else
                {
                    expGainOp.ExecuteNormally();
                }
            }
        }
    }

    /// <summary>
    /// Grants game money: either a fixed amount or, through GetDifferenceReward, only what is
    /// missing to reach a target balance.
    /// </summary>
    public class GameMoneyReward : Reward
    {
        private readonly int amount;
        private bool isDifference;

        public GameMoneyReward(JToken t)
            : base()
        {
            amount = t["input.number.1"].Value<int>();
        }

        public GameMoneyReward(int amount)
            : base()
        {
            this.amount = amount;
        }

        public override int GetNumericValue()
        {
            return amount;
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            if (amount > 0)
            {
                // In difference mode, amount is the target. With a target of 1000 and 750 money
                // the gain is 250; at 1200 money it is 0, but an op is still launched. The
                // positive check above tests the target, not the difference.
                var moneyAmount = isDifference ? Math.Max(0, amount - PlayerContext.S.GameMoney) : amount;

                // The AddMoneyRewardPercent bonus applies only to fixed amounts from a
                // NewFreeSpaceFleet source, so a difference top-up is never scaled.
                if (!isDifference)
                {
                    ShipParameterEffect bonus = PlayerContext.S.ArtifactBuffs.Effects.FirstOrDefault(a => a.Type == EffectTypes.AddMoneyRewardPercent);
                    if (bonus != null && source is NewFreeSpaceFleet)
                    {
                        moneyAmount = (int)(moneyAmount * (1 + bonus.Value * 0.01f));
                    }
                }

                var moneyGainOp = new SavedAsyncOps.GainResource(SavedAsyncOps.GainResource.ResourceType.Money, moneyAmount);
                SavedAsyncOpsManager.S.LaunchOp(moneyGainOp);

                if ((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace) && !FreeSpaceLevel.S.IsInMinimapMode && isTextAnimated)
                {
                    ShowAnimatedRewardText(FlyingNumbers.FlyNumberType.Credits,
                        "+" + moneyAmount.ToString() + " " + Localization.Instance.Get("FreeSpace.Money"),
                         () => moneyGainOp.ExecuteNormally(),
                        Data.EditorParsedData.S.Settings["delayToLootMessage"].Value<float>());
                }
                else
                {
                    moneyGainOp.ExecuteNormally();
                }
            }
        }

        /// <summary>
        /// isDifference is set only here; no other member assigns it.
        /// </summary>
        public static GameMoneyReward GetDifferenceReward(int targetValue)
        {
            return new GameMoneyReward(targetValue) { isDifference = true };
        }
    }

    /// <summary>
    /// Grants Amount items of one template into the inventory or station storage.
    /// </summary>
    public class ItemReward : Reward
    {
        public int ItemTemplateID { get; private set; }

        public int Amount { get; set; }

        public ItemReward(int tid, int amount)
            : base()
        {
            ItemTemplateID = tid;
            Amount = amount;
        }

        public ItemReward(JToken t)
            : base()
        {
            ItemTemplateID = t["window.items.number.1"]["id"].Value<int>();
            Amount = t["input.number.1"].ValueDefaultIfNullOrZero<int>(1);
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            IItemStack itemInstances = ItemUtility.CreateItemsForPlayer(ItemTemplateID, Amount);
            List<ItemIDAndAmount> restAmount;
            if (itemRewardShouldGoIntoStorage)
            {
                restAmount = PlayerContext.S.StationStorage.AddItem(itemInstances, false);
            }
            else
            {
                restAmount = PlayerContext.S.Inventory.AddItem(itemInstances, ignoreMaxCount);
            }
            foreach (var remainItem in restAmount)
            {
                // The displayed item is found by template id in the container just filled; First
                // throws if none matches.
                Item itemToShow = itemRewardShouldGoIntoStorage ? PlayerContext.S.StationStorage.Items.First(a => a.TemplateID == remainItem.ID)
                    : PlayerContext.S.Inventory.Items.First(a => a.TemplateID == remainItem.ID);
                PlayerContext.S.AutoSetBattleOrb();
                SocialStats.S.ReportDataGeneralMetric(Source, remainItem.ID, remainItem.Amount, PlayerContext.S.Level, 0, string.Empty, string.Empty);
                if (isTextAnimated
                    && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace
                    && !FreeSpaceLevel.S.IsInMinimapMode)
                {
                    string label;
                    // Unlike the drop-table labels, goods and chest boxes are also labelled by
                    // name here.
                    if (itemToShow.Type == ItemType.Mineral || itemToShow.Group == ItemGroup.QuestItems || itemToShow.Group == ItemGroup.Goods
                        || itemToShow.Type == ItemType.ChestBox)
                    {
                        label = itemToShow.Name + " x" + remainItem.Amount.ToString();
                    }
                    else
                    {
                        label = itemToShow.TypeString + " x" + remainItem.Amount.ToString();
                    }
                    FlyingNumbers.FlyNumberType type = FlyingNumbers.FlyNumberType.DamageNormal;
                    if (itemToShow.Group == ItemGroup.Goods)
                    {
                        type = FlyingNumbers.FlyNumberType.TradeItem;
                    }
                    else if (itemToShow.Quality == ItemQuality.Common)
                    {
                        type = FlyingNumbers.FlyNumberType.CommonItem;
                    }
                    else if (itemToShow.Quality == ItemQuality.Advanced)
                    {
                        type = FlyingNumbers.FlyNumberType.AdvancedItem;
                    }
                    else if (itemToShow.Quality == ItemQuality.Rare)
                    {
                        type = FlyingNumbers.FlyNumberType.RareItem;
                    }

                    ShowAnimatedRewardText(type, label, () => { },
                        Data.EditorParsedData.S.Settings["delayToLootMessage"].Value<float>());
                }

                // When the item is equipment and CanUseItemStatus returns null,
                // FittingModeControler is asked to suggest installing it.
                if (itemToShow.IsEquipment && ItemUtility.CanUseItemStatus(itemToShow) == null)
                {
                    FittingModeControler.SuggestInstallReceivedEquipment(itemToShow, true);
                }
            }
        }
    }

    /// <summary>
    /// Claims every child reward in list order.
    /// </summary>
    public class MultipleRewards : Reward
    {
        private List<Reward> rewards = new List<Reward>();

        public MultipleRewards()
        {

        }

        /// <summary>
        /// Keeps the caller's list object itself, so later changes to that list change what gets
        /// claimed.
        /// </summary>
        public MultipleRewards(List<Reward> rewards)
        {
            this.rewards = rewards;
        }

        /// <summary>
        /// A null array leaves the list empty.
        /// </summary>
        public MultipleRewards(JArray jar)
            : base()
        {
            if (jar != null)
            {
                foreach (var item in jar)
                {
                    rewards.Add(Reward.Parse(item));
                }
            }
        }

        public MultipleRewards(JToken t)
            : base()
        {
            foreach (var item in t["arr.reward.1"])
            {
                rewards.Add(Reward.Parse(item));
            }
        }

        public List<Reward> Rewards { get { return rewards; } }

        public override void Claim(object source, bool isTextAnimated = true, bool itemRewardShouldGoIntoStorage = false, bool ignoreMaxCount = false, bool replaceItemsSilently = false)
        {
            foreach (var reward in rewards)
            {
                // Each child takes this Source before claiming, so its reports carry the same
                // origin. replaceItemsSilently is always passed on as false.
                reward.Source = Source;
                reward.Claim(source, isTextAnimated, itemRewardShouldGoIntoStorage, ignoreMaxCount, false);
            }
        }
    }

    /// <summary>
    /// Holds alternatives parsed from the token; only the reward picked through ChooseReward is
    /// claimed.
    /// </summary>
    public class OneFromGroupReward : Reward
    {
        public List<Reward> Rewards { get; private set; }
        private Reward chosenReward;

        public OneFromGroupReward(JToken t)
            : base()
        {
            Rewards = new List<Reward>();
            foreach (var item in t["arr.reward.1"])
            {
                Rewards.Add(Reward.Parse(item));
            }
        }

        /// <summary>
        /// Claiming before ChooseReward has been called grants nothing.
        /// </summary>
        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            if (chosenReward != null)
            {
                chosenReward.Claim(source, isTextAnimated, itemRewardShouldGoIntoStorage, ignoreMaxCount, false);
            }
        }

        /// <summary>
        /// Any reward is accepted; it is not checked against Rewards.
        /// </summary>
        public void ChooseReward(Reward reward)
        {
            chosenReward = reward;
        }
    }

    /// <summary>
    /// Honor is added as pvp reputation through GainReputation, so it obeys the top-level cap and
    /// the player-level limit there.
    /// </summary>
    public class PvpHonorReward : Reward
    {
        private readonly int amount;

        public PvpHonorReward(int amount)
        {
            this.amount = amount;
        }

        public override int GetNumericValue()
        {
            return amount;
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            PlayerContext.S.Reputation.GainReputation(Races.pvp, amount);
        }
    }

    public class PvpRatingReward : Reward
    {
        private readonly int amount;

        public PvpRatingReward(int amount)
        {
            this.amount = amount;
        }

        public override int GetNumericValue()
        {
            return amount;
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false)
        {
            
        }
    }

    /// <summary>
    /// Adds directly to PlayerContext.S.RealMoney rather than going through a GainResource op.
    /// </summary>
    public class RealMoneyReward : Reward
    {
        private int amount;

        public RealMoneyReward(JToken t)
        {
            amount = t["input.number.1"].Value<int>();
        }

        public RealMoneyReward(int n)
            : base()
        {
            amount = n;
        }

        /// <summary>
        /// Also sets Source, which is later passed to ReportRealMoneyReward.
        /// </summary>
        public RealMoneyReward(int n, string s)
            : base()
        {
            amount = n;
            Source = s;
        }

        public override int GetNumericValue()
        {
            return amount;
        }

        public override void Claim(object source, bool isTextAnimated = true, bool itemRewardShouldGoIntoStorage = false, bool ignoreMaxCount = false, bool replaceItemsSilently = false)
        {
            if (amount > 0)
            {
                if ((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace) && !FreeSpaceLevel.S.IsInMinimapMode && isTextAnimated)
                {
                    ShowAnimatedRewardText(FlyingNumbers.FlyNumberType.Credits,
                       "+" + amount.ToString() + " " + Localization.Instance.Get("FreeSpace.Crystals")
                       , RewardAction,
                        Data.EditorParsedData.S.Settings["delayToLootMessage"].Value<float>());
                }
                else
                {
                    RewardAction();
                }
                // The report is sent at claim time, even when the credit itself waits for the text
                // callback.
                SocialStats.S.ReportRealMoneyReward(amount, Source);
            }
        }

        private void RewardAction()
        {
            PlayerContext.S.RealMoney += amount;
        }
    }

    public class ReputationReward : Reward
    {
        private Races race;
        private int amount;

        public ReputationReward(JToken t)
        {
            // Finds the editor race record whose id matches the token's id and parses its code
            // into Races. Single throws unless exactly one record matches.
            race = Useful.EnumParse<Races>(
                (from a in Data.EditorParsedData.S.Races.PropertyValues()
                 where a["id"].Value<int>() == t["window.kinds.number.1"]["id"].Value<int>()
                 select a["code"].Value<string>()).Single());
            amount = t["input.number.1"].Value<int>();
        }

        public ReputationReward(Races race, int amount)
            : base()
        {
            this.race = race;
            this.amount = amount;
        }

        public Races Race { get { return race; } }

        public override int GetNumericValue()
        {
            return amount;
        }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage,
            bool ignoreMaxCount, bool replaceItemsSilently)
        {
            // GainReputation ignores the gain when the race is already at its top level.
            PlayerContext.S.Reputation.GainReputation(race, amount);
        }
    }
}
