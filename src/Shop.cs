using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Data;

[JsonObject(MemberSerialization.OptIn)]
public class Shop    
{
    [JsonProperty]
    public int ID { get; private set; }

    /// <summary>
    /// Not serialized; null until Init assigns it.
    /// </summary>
    public ShopSettings I { get; private set; }

    [JsonProperty]
    public Dictionary<int, Entry> Entries { get; private set; }

    public Shop() { }
    public Shop(int id)
    {
        ID = id;
        Entries = new Dictionary<int, Entry>();
    }

    public void Init()
    {
        var settings = EditorParsedData.S.Shops[ID];
        I = settings;

        // Special-group filters are left out, so their items never get entries here. This is a
        // lazy query, re-evaluated on each use below.
        var possibleEntries = I.Filters.Where(a => a.Group != ItemGroup.Special).SelectMany(a => a.EntryInfos);
        // Iterates a copy because entries are removed inside the loop. Amounts come from
        // Random.Range(int, int), whose upper bound is exclusive, hence the +1: Min 2, Max 5
        // yields 2 to 5. A finite saved entry under a finite setting keeps its saved amount.
        foreach (var e in Entries.ToArray())
        {
            var info = possibleEntries.FirstOrDefault(a => a.TemplateID == e.Key);
            if (info == null) Entries.Remove(e.Key);
            else if (e.Value.IsAmountInfinite && !info.IsAmountInfinite)
            {
                e.Value.AmountLeft = UnityEngine.Random.Range(info.MinAmount, info.MaxAmount+1);
                e.Value.IsAmountInfinite = false;
            }
            else if (!e.Value.IsAmountInfinite && info.IsAmountInfinite)
            {
                e.Value.IsAmountInfinite = true;
            }
        }

        // Adds only template IDs not yet present, so a template listed under several filters is
        // added once.
        foreach (var i in possibleEntries)
        {
            if (Entries.ContainsKey(i.TemplateID)) continue;
            if (i.IsAmountInfinite)
            {
                Entries.Add(i.TemplateID, new Entry(i.TemplateID, true));
            }
            else
            {
                Entries.Add(i.TemplateID, new Entry(i.TemplateID, false, UnityEngine.Random.Range(i.MinAmount, i.MaxAmount + 1)));
            }
        }
    }

    public void CheckRestock()
    {
        var now = DateTime.UtcNow;
        foreach (var entry in Entries.Values)
        {
            // Only finite entries at zero whose restock time has passed are refilled; First
            // assumes Init has already removed entries without settings.
            if (entry.IsOutOfStock && now > entry.NextStockUpdate)
            {
                var relevantEntryInfo = I.Filters
                    .Where(a => a.Group != ItemGroup.Special)
                    .SelectMany(a => a.EntryInfos)
                    .First(a => a.TemplateID == entry.TemplateID);
                entry.AmountLeft = UnityEngine.Random.Range(relevantEntryInfo.MinAmount, relevantEntryInfo.MaxAmount+1);
                // Refreshes whichever open store list is showing this stock.
                if ((WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.STORE))
                    FittingModeControler.Instance.ItemsList.UpdateItems();
                else if (WindowManager.IsOnTop<FuelWindow>() && FuelWindow.Mode == FuelWindow.Modes.MINI_STORE) FuelWindow.Instance.updateItemsList();
            }
        }
    }

    /// <summary>
    /// Same refill as CheckRestock, but it ignores NextStockUpdate and refreshes no window.
    /// </summary>
    public void ForceRestockEverything()
    {
        foreach (var entry in Entries.Values)
            if (entry.IsOutOfStock)
            {
                var relevantEntryInfo = I.Filters
                    .Where(a => a.Group != ItemGroup.Special)
                    .SelectMany(a => a.EntryInfos)
                    .First(a => a.TemplateID == entry.TemplateID);
                entry.AmountLeft = UnityEngine.Random.Range(relevantEntryInfo.MinAmount, relevantEntryInfo.MaxAmount + 1);
            }
    }

    public IEnumerable<Entry> Filter(ItemFilter filter)
    {
        // Matches through Contains on a probe EntryInfo built only from the template ID, so the
        // result depends on how EntryInfo defines equality.
        return Entries.Values.Where(a => filter.EntryInfos.Contains(new ItemFilter.EntryInfo(a.TemplateID)));
    }

    /// <summary>
    /// An unknown id throws from the dictionary indexer. Infinite entries return before saving;
    /// dontSpend skips the decrement but still saves.
    /// </summary>
    public void Buy(int id, out bool boughtLast, bool dontSpend = false)
    {
        boughtLast = false;
        if (Entries[id].IsAmountInfinite) return;
        if (!dontSpend)
        {
            Entries[id].AmountLeft--;   
            if (Entries[id].AmountLeft == 0)
            {
                boughtLast = true;
                // A setting of -1 means never restock; otherwise, for example, 30 schedules the
                // refill 30 minutes from now, in UTC to match CheckRestock.
                Entries[id].NextStockUpdate = TradeSettings.S.ShopRestockTimeMinutes == -1 ? DateTime.MaxValue : (DateTime.UtcNow + TimeSpan.FromMinutes(TradeSettings.S.ShopRestockTimeMinutes));
            }
        }
        PlayerContext.S.SaveToDisk(false);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Entry
    {
        public Entry(int id, bool isInfinite, int left = 0)
        {
            TemplateID = id;
            IsAmountInfinite = isInfinite;
            AmountLeft = left;
        }

        [JsonProperty]
        public int TemplateID { get; private set; }

        [JsonProperty]
        public bool IsAmountInfinite { get; set; }

        [JsonProperty]
        public int AmountLeft { get; set; }

        [JsonProperty]
        public DateTime NextStockUpdate { get; set; }

        /// <summary>
        /// Infinite entries are never out of stock, whatever AmountLeft holds.
        /// </summary>
        public bool IsOutOfStock
        {
            get { return !IsAmountInfinite && AmountLeft == 0; }
        }
    }
}
