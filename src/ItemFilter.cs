/*
 * Models one shop filter: its display data (text, description, icon, order, item group) and the
 * set of item templates it contains, each with stocking parameters. CreateShopFilter reads an
 * editor JSON node and fills the display data from its header. AddTemplateIDs then expands each
 * source node into entries, either from an explicit ID list or by querying every sellable item of
 * a type or group within a level range and race. RefreshRecommendedFilter instead rebuilds the set
 * from a shop's current stock. Filters compare by Group and entries by TemplateID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ItemFilter
{
    /// <summary>
    /// One template in a filter, with its stocking rules: Probability is a fraction, the amounts
    /// form a range, and GroupID is the index of the source node it came from.
    /// </summary>
    public class EntryInfo : IEquatable<EntryInfo>
    {
        public EntryInfo(int templateId)
        {
            TemplateID = templateId;
        }

        public EntryInfo(int groupId, int templateId, float probability, bool isInfinite, int minAmount = 0, int maxAmount = 0, int MinInGroup = 0)
        {
            GroupID = groupId;
            TemplateID = templateId;
            Probability = probability;
            IsAmountInfinite = isInfinite;
            MinAmount = minAmount;
            MaxAmount = maxAmount;
            this.MinInGroup = MinInGroup;
        }

        public float Probability { get; private set; }

        public int TemplateID { get; private set; }

        public int MinAmount { get; private set; }

        public int MaxAmount { get; private set; }

        public bool IsAmountInfinite { get; private set; }

        public int GroupID { get; private set; }

        public int MinInGroup { get; private set; }

        /// <summary>
        /// Identity is the template alone, so the HashSet in ItemFilter keeps the first entry added
        /// for a template and ignores later ones with different settings.
        /// </summary>
        public override int GetHashCode()
        {
            return TemplateID;
        }

        public override bool Equals(object obj)
        {
            return ((EntryInfo)obj).TemplateID == TemplateID;
        }

        public bool Equals(EntryInfo other)
        {
            return other.TemplateID == TemplateID;
        }
    }

    public static ItemFilter CreateShopFilter(JToken t, int minLevel, int maxLevel, Races? race)
    {
        var result = new ItemFilter();
        result.EntryInfos = new HashSet<EntryInfo>();

        // The "subject." prefix is stripped before matching; any other func leaves Text, Icon and
        // Group unset.
        var func = t["func"].Value<string>().Substring("subject.".Length);
        string filterName;
        switch (func)
        {
            case "itemTypesShop":
                result.Text = filterName = t["window.itemTypes.number.1"]["title"].Value<string>();
                result.Description = filterName;
                result.Icon = "Equipment_icon_1";
                break;
            case "itemGroupShop":
                int id = t["window.itemGroups.number.1"]["id"].Value<int>();
                // Single requires exactly one group with this ID in the parsed data.
                var groupInfo = Data.EditorParsedData.S.ItemGroups.Values.Single(a => a.ID == id);
                string description = groupInfo.Description;
                result.Group = groupInfo.Group;
                result.Text = filterName = groupInfo.Name;
                result.Description = description ?? filterName;
                result.Icon = groupInfo.Icon;
                result.Order = groupInfo.Order;
                break;
        }

        var itemsToken = t["arr.subject.1"].Value<JArray>();
        // With no children, the node itself is the only source, with group 0; otherwise each child
        // is a source whose group ID is its index.
        if (itemsToken.Count == 0)
        {
            AddTemplateIDs(result, t, 0, minLevel, maxLevel, race);
            return result;
        }

        for (int i = 0; i < itemsToken.Count; ++i)
        {
            AddTemplateIDs(result, itemsToken[i], i, minLevel, maxLevel, race);
        }
        return result;
    }

    private static void AddTemplateIDs(ItemFilter f, JToken j, int groupId, int minLevel, int maxLevel, Races? race)
    {
        var func = j["func"].Value<string>().Substring("subject.".Length);
        switch (func)
        {
            case "itemsShop":
                // Stored as a percentage and scaled to a fraction, so 25 becomes 0.25. Missing
                // fields read as their defaults.
                float probability = JsonExtensions.ValueDefaultIfNull<float>(j["input.number.3"]) * 0.01f;
                bool isInfinite = JsonExtensions.ValueDefaultIfNull<bool>(j["input.bool.1"]);
                int minGroupInStack = JsonExtensions.ValueDefaultIfNull<int>(j["input.number.4"]);
                int minAmount = 0;
                int maxAmount = 0;
                // Infinite stock keeps both amounts at 0. Otherwise a maximum below the minimum is
                // raised to it; for example, min 5 and max 3 give 5 and 5.
                if (!isInfinite)
                {
                    minAmount = JsonExtensions.ValueDefaultIfNull<int>(j["input.number.1"]);
                    maxAmount = JsonExtensions.ValueDefaultIfNull<int>(j["input.number.2"]);
                    if (maxAmount < minAmount) maxAmount = minAmount;
                }
                IEnumerable<int> templateIDs = j["arr.window.items.number.1"].Value<JArray>().Select(a => a["id"].Value<int>());
                foreach (var templateID in templateIDs)
                {
                    f.EntryInfos.Add(new ItemFilter.EntryInfo(groupId, templateID, probability, isInfinite, minAmount, maxAmount, minGroupInStack));
                }
                break;
            case "itemTypesShop":
                var type = Data.EditorParsedData.S.ItemTypes.Values.Single(a => a.ID == j["window.itemTypes.number.1"]["id"].Value<int>()).Type;
                // Takes every sellable item of this type whose level lies in [minLevel, maxLevel].
                // Race is compared only when both the item and the request have one. The resulting
                // entries are infinite, with probability 1.
                IEnumerable<int> items = ItemUtility.ItemReferences.Where(a => !a.Value.CantBeSold && a.Value.Type == type && a.Value.Level >= minLevel && a.Value.Level <= maxLevel
                    && (a.Value.Race.HasValue && race.HasValue ? (a.Value.Race == race) : true)).Select(a => a.Key);
                foreach (var templateID in items)
                {
                    f.EntryInfos.Add(new EntryInfo(groupId, templateID, 1f, true, 0, 0, 0));
                }
                break;
            case "itemGroupShop":
                var group = Data.EditorParsedData.S.ItemGroups.Values.Single(a => a.ID == j["window.itemGroups.number.1"]["id"].Value<int>()).Group;
                // The same query as for item types, but matched by item group.
                items = ItemUtility.ItemReferences.Where(a => !a.Value.CantBeSold && a.Value.Group == group && a.Value.Level >= minLevel && a.Value.Level <= maxLevel
                    && (a.Value.Race.HasValue && race.HasValue ? (a.Value.Race == race) : true)).Select(a => a.Key);
                foreach (var templateID in items)
                {
                    f.EntryInfos.Add(new EntryInfo(groupId, templateID, 1f, true, 0, 0, 0));
                }
                break;
        }
    }

    public ItemGroup? Group { get; private set; }

    public string Text { get; private set; }

    public string Description { get; private set; }

    public string Icon { get; private set; }

    public int Order { get; private set; }

    public HashSet<EntryInfo> EntryInfos { get; private set; }

    public void RefreshRecommendedFilter(Shop shop)
    {
        // The price-step cache is built before the query and cleared after the foreach. The LINQ
        // is lazy and runs only inside the foreach, so this order keeps the cache available while
        // it is used.
        EntryInfos.Clear();
        ItemUtility.CreateItemSatisfiesPriceStepRuleCache();
        // Candidates are in-stock shop entries that are equipment or in the Ammunition, Equipment
        // or Modules group, pass CanUseItemStatus for store mode, have a recommended group above
        // 0, and fail PlayerHaveNotWorseItemThan.
        var suitableRecommendedItems = shop.Entries.Values.Where(a => !a.IsOutOfStock).Select(a => ItemUtility.ItemReferences[a.TemplateID]).Where(a => (a.IsEquipment || a.Group == ItemGroup.Ammunition || a.Group == ItemGroup.Equipment || a.Group == ItemGroup.Modules)
                                                                                                                && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.STORE) && a.RecommendedShopFilterGroup > 0 && !ItemUtility.PlayerHaveNotWorseItemThan(a));

        // Candidates that pass the price-step rule are grouped by recommended group and item
        // group, and each group contributes the item with the highest StoreSortOrder.
        IEnumerable<int> recommendedIDs = suitableRecommendedItems.Where(a => ItemUtility.ItemSatisfiesPriceStepRule(a, suitableRecommendedItems)).GroupBy(a => new { Filter = a.RecommendedShopFilterGroup, type = a.Group }).
            Select(a => a.MaxBy(b => b.StoreSortOrder).TemplateID);

        foreach (var id in recommendedIDs)
        {
            // Recommended entries carry only a template ID; their other fields keep their
            // defaults.
            EntryInfos.Add(new EntryInfo(id));
        }
        ItemUtility.ClearItemSatisfiesPriceStepRuleCache();
    }

    /// <summary>
    /// Equality is by Group alone, so filters without a group, such as item-type filters, all
    /// compare equal.
    /// </summary>
    public override int GetHashCode()
    {
        return Group.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        var other = obj as ItemFilter;
        if (other == null) return false;
        return Group == other.Group;
    }
}
