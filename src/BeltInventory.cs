/*
 * Manages four belt slots, each naming an item template and an amount taken from the player's
 * inventory bags. The slot amounts add up to VolumeUsed, which installs clamp to Capacity. When
 * space runs out, eviction and trimming pick slots whose item's newest bag has the lowest
 * Awesomeness. IsAcceptedItem must be assigned before AutoFill, ForceAutoSet or TryAutoSet run,
 * because they call it directly. SaveConfig takes a snapshot of the slots and LoadConfig restores
 * it, then reconciles the slots with current stock and Capacity. Of this class, only References
 * and Capacity are serialized.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class BeltInventory
{
    /// <summary>
    /// Sizes References and bounds every per-slot loop below.
    /// </summary>
    public const int NumSlots = 4;

    public BeltInventory()
    {
        // A null slot means empty; it adds nothing to VolumeUsed and is skipped by every item
        // list.
        References = new InventoryBagReference[NumSlots];
    }

    [JsonProperty] public InventoryBagReference[] References { get; private set; }
    [JsonProperty] public int Capacity { get; set; }

    /// <summary>
    /// Not serialized; decides which items the auto-set methods may place on the belt.
    /// </summary>
    public Func<Item, bool> IsAcceptedItem { get; set; }

    public bool WasUsedOnCurrentPhase { get; set; }

    public int VolumeUsed
    {
        get
        {
            // Only non-null slots are counted, so amounts 3, null, 2, null give 5, and a kept-zero
            // slot adds 0.
            return References.Where(a => a != null).Sum(a => a.Amount);
        }
    }

    public Item[] Items
    {
        get
        {
            var items = new System.Collections.Generic.List<Item>();
            foreach (var reference in References)
            {
                if (reference != null)
                {
                    // Includes zero-amount slots; results follow slot order with empty slots
                    // skipped.
                    items.Add(ItemUtility.ItemReferences[reference.ItemTemplateID]);
                }
            }
            return items.ToArray();
        }
    }

    public Item[] MeaningfulItems
    {
        get
        {
            var items = new System.Collections.Generic.List<Item>();
            foreach (var reference in References)
            {
                // Unlike Items, slots holding 0 are dropped here.
                if (reference != null && reference.Amount > 0)
                {
                    items.Add(ItemUtility.ItemReferences[reference.ItemTemplateID]);
                }
            }
            return items.ToArray();
        }
    }

    public Item[] NanitesInInventory
    {
        get
        {
            var items = new System.Collections.Generic.List<Item>();            
            foreach (var item in MeaningfulItems)
            {
                if (item.Type == ItemType.Nanite)
                {
                    items.Add(item);
                }
                // An Energone counts as a nanite only when it restores durability; because a type
                // is either Nanite or Energone, each slot adds its item at most once.
                if (item.Type == ItemType.Energone && ((Items.Energone)item).RestoreDurabilityPercent > 0)
                {
                    items.Add(item);
                }
            }
            return items.ToArray();
        }
    }

    public Item[] PowercellsInInventory
    {
        get
        {
            var items = new System.Collections.Generic.List<Item>();            
            foreach (var item in MeaningfulItems)
            {
                if (item.Type == ItemType.PowerCell)
                {
                    items.Add(item);
                }
                // Same rule as NanitesInInventory, but keyed on restored energy.
                if (item.Type == ItemType.Energone && ((Items.Energone)item).RestoreEnergyPercent > 0)
                {
                    items.Add(item);
                }
            }
            return items.ToArray();
        }
    }

    public void Clear()
    {
        for (var i = 0; i < NumSlots; i++)
        {
            References[i] = null;
        }
    }

    public void AutoFill()
    {
        // Walks accepted, usable bags from highest Awesomeness down; several bags of one template
        // each call the install, which tops up the existing slot rather than adding a new one.
        foreach (var bag in PlayerContext.S.Inventory.Bags.Where(a => IsAcceptedItem(a.BaseItem) && 
            ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE)).OrderByDescending(a => a.BaseItem.Awesomeness))
        {
            // Stops once no volume is free; a bag that finds all four slots taken installs 0 and
            // the loop moves on.
            if (Capacity - VolumeUsed == 0) return;
            InstallMaxAmountOfItem(bag.BaseItem.TemplateID, int.MaxValue);
        }
    }

    public void ForceAutoSet(int itemId, int maxAmount = int.MaxValue, int? preferredIndex = null)
    {
        var bags = PlayerContext.S.Inventory.Bags.Where(a => a.BaseItem.TemplateID == itemId);
        // First throws when no bag has this template.
        var item = bags.First().BaseItem;
        int totalAmount = bags.Sum(a => a.Amount);
        if (IsAcceptedItem(item) && ItemUtility.CanUseItemStatus(item, FittingModeControler.FittingModes.NONE))
        {            
            // For example, with stock 10, maxAmount 6 and 2 already installed, 4 remain; if the
            // slot already holds at least the target, nothing is added or removed.
            int remainingToInstall = Math.Min(totalAmount, maxAmount);
            var reference = References.SingleOrDefault(a => a != null && a.ItemTemplateID == itemId);
            if (reference != null) remainingToInstall -= reference.Amount;

            int previousInstalledAmount = -1;
            // Each pass installs what fits; when nothing fits, one slot of another template is
            // evicted and the next pass retries.
            while (remainingToInstall > 0)
            {
                int installedAmount = InstallMaxAmountOfItem(itemId, remainingToInstall, preferredIndex);
                if (installedAmount == 0)
                {
                    // A second install of 0 in a row means eviction made no room, so the loop
                    // throws instead of spinning.
                    if (previousInstalledAmount == 0) throw new Exception("WTF");

                    var worstIndex = WorstIndexIfNoSpace(itemId);
                    if (!worstIndex.HasValue) return;
                    // When all slots are occupied, the worst slot is cleared so a free slot
                    // exists; otherwise only the amount still needed is trimmed from it.
                    if (References.All(a => a != null))
                    {
                        References[worstIndex.Value] = null;
                    }
                    else
                    {
                        References[worstIndex.Value].Amount -= Math.Min(References[worstIndex.Value].Amount, remainingToInstall);
                        if (References[worstIndex.Value].Amount == 0) References[worstIndex.Value] = null;
                    }
                }
                else remainingToInstall -= installedAmount;
                previousInstalledAmount = installedAmount;
            }
        }
    }

    /// <summary>
    /// Returns null unless every slot is filled or volume is full; a null exceptTemplateId excludes
    /// nothing, because it is unequal to every int.
    /// </summary>
    public int? WorstIndexIfNoSpace(int? exceptTemplateId)
    {
        if ((References.All(a => a != null) || VolumeUsed == Capacity))
        {
            float currentLeastAwesomeness = float.MaxValue;
            int? worstIndex = null;
            for (var i = 0; i < References.Length; i++)
            {
                // With spare volume, the blocker is the slot count, so the first kept-zero slot of
                // another template is returned at once, as freeing it costs no stock.
                if (VolumeUsed < Capacity && References[i] != null)
                {
                    if (References[i].ItemTemplateID != exceptTemplateId && References[i].IsKeepedZero)
                    {
                        return i;
                    }
                }

                if (References[i] != null && !References[i].IsKeepedZero)
                {
                    // The strict less-than keeps the lowest index among equal Awesomeness values.
                    if (References[i].ItemTemplateID != exceptTemplateId && References[i].BagForUse.BaseItem.Awesomeness < currentLeastAwesomeness)
                    {
                        currentLeastAwesomeness = References[i].BagForUse.BaseItem.Awesomeness;
                        worstIndex = i;
                    }
                }
            }

            return worstIndex;
        }
        return null;
    }

    /// <summary>
    /// Same choice as WorstIndexIfNoSpace without the template exclusion; at least one occupied,
    /// non-kept-zero slot must exist, or Value throws.
    /// </summary>
    int FreeSomeSpaceWorstIndex(bool isAllSlotsFilled)
    {
        float currentLeastAwesomeness = float.MaxValue;
        int? worstIndex = null;
        for (var i = 0; i < References.Length; i++)
        {
            if (VolumeUsed < Capacity && isAllSlotsFilled && References[i] != null)
            {
                if (References[i].IsKeepedZero)
                {
                    return i;
                }
            }

            if (References[i] != null && !References[i].IsKeepedZero)
            {
                if (References[i].BagForUse.BaseItem.Awesomeness < currentLeastAwesomeness)
                {
                    currentLeastAwesomeness = References[i].BagForUse.BaseItem.Awesomeness;
                    worstIndex = i;
                }
            }
        }

        return worstIndex.Value;
    }

    public void FreeSomeSpace(int resultingFreeAmount)
    {
        // Asking for more free volume than Capacity can never be met.
        if (resultingFreeAmount > Capacity)
            throw new InvalidOperationException("WTF");

        if (Capacity - VolumeUsed >= resultingFreeAmount)
            return;

        // All slots full: one slot is cleared first so a new template can get a place.
        if (References.All(a => a != null))
        {
            int worstIndex = FreeSomeSpaceWorstIndex(true);
            References[worstIndex] = null;
        }

        // Trims the worst slots until enough is free; with Capacity 10, used 9 and a request of 4,
        // it needs 3: a worst slot of 2 is emptied, then 1 is taken from the next worst.
        while (Capacity - VolumeUsed < resultingFreeAmount)
        {
            int worstIndex = FreeSomeSpaceWorstIndex(false);
            References[worstIndex].Amount -= 
                Math.Min(References[worstIndex].Amount, resultingFreeAmount - (Capacity - VolumeUsed));
            if (References[worstIndex].Amount == 0)
            {
                References[worstIndex] = null;
            }
        }
    }

    internal void TryAutoSet(int itemId)
    {
        // Returns silently when the item isn't owned; unlike ForceAutoSet it never evicts.
        var item = PlayerContext.S.Inventory.Items.FirstOrDefault(a => a.TemplateID == itemId);
        if (item == null)
            return;

        if (IsAcceptedItem(item) && ItemUtility.CanUseItemStatus(item, FittingModeControler.FittingModes.NONE))
        {
            InstallMaxAmountOfItem(itemId, int.MaxValue);
        }
    }

    /// <summary>
    /// Returns how much was added. For an existing slot with stock 8, 3 installed, and used 7 of
    /// 10, it adds min(5, 3) = 3.
    /// </summary>
    private int InstallMaxAmountOfItem(int itemId, int maxAmount = int.MaxValue, int? preferredIndex = null)
    {
        var bags = PlayerContext.S.Inventory.Bags.Where(a => a.BaseItem.TemplateID == itemId);
        var item = bags.First().BaseItem;
        int totalAmount = bags.Sum(a => a.Amount);
        int actuallyInstalled = 0;
        var reference = References.SingleOrDefault(a => a != null && a.ItemTemplateID == itemId);
        if (reference != null)
        {
            actuallyInstalled = Math.Min(maxAmount, Math.Min(totalAmount - reference.Amount, Capacity - VolumeUsed));
            reference.Amount += actuallyInstalled;
        }
        else
        {
            var index = -1;
            // preferredIndex must be 0 to 3; if that slot is occupied, the first free slot is used
            // instead.
            if (preferredIndex.HasValue && References[preferredIndex.Value] == null)
            {
                index = preferredIndex.Value;
            }
            else
            {
                for (var i = 0; i < NumSlots; i++)
                {
                    if (References[i] == null)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index != -1)
            {
                actuallyInstalled = Math.Min(maxAmount, Math.Min(totalAmount, Capacity - VolumeUsed));
                // A slot is created only for a positive amount, so a full belt returns 0 without
                // leaving an empty reference.
                if (actuallyInstalled > 0)
                {
                    References[index] = new InventoryBagReference { Amount = actuallyInstalled, ItemTemplateID = itemId };
                }
            }
        }
	    return actuallyInstalled;
    }

    public void FixReferences()
    {
        for (var i = 0; i < NumSlots; i++)
        {
            if (References[i] == null) continue;

            var totalAmount = PlayerContext.S.Inventory.Bags.Where(a => a.BaseItem.TemplateID == References[i].ItemTemplateID).Sum(a => a.Amount);
            // Clamps each slot to current stock; a slot reaching 0 is cleared even when
            // IsKeepedZero is set.
            if (References[i].Amount > totalAmount) References[i].Amount = totalAmount;
            if (References[i].Amount == 0)
            {
                References[i] = null;
            }
        }
    }

    /// <summary>
    /// Null until SaveConfig runs, and LoadConfig indexes it directly, so SaveConfig must come
    /// first.
    /// </summary>
    InventoryBagReference[] savedRefs;

    public void SaveConfig()
    {
        savedRefs = new InventoryBagReference[NumSlots];
        for (var i = 0; i < NumSlots; i++)
        {
            if (References[i] == null) continue;
            // Only template and amount are copied; the kept-zero flag is not part of the snapshot.
            savedRefs[i] = new InventoryBagReference { ItemTemplateID = References[i].ItemTemplateID, Amount = References[i].Amount };
        }
    }

    public void LoadConfig()
    {
        for (var i = 0; i < NumSlots; i++)
        {
            if (References[i] == null || savedRefs[i] == null)
            {
                // When either side is empty, the slot becomes null or a new reference filled from
                // the snapshot; otherwise the existing object is updated in place and keeps its
                // flag.
                References[i] = savedRefs[i] == null ? null : new InventoryBagReference();
                if (References[i] != null) References[i].LoadSavedRef(savedRefs[i]);
                continue;
            }
            References[i].LoadSavedRef(savedRefs[i]);
        }

        FixReferences();

        for (var i = 0; i < NumSlots; i++)
        {
            if (References[i] != null && References[i].Amount > 0)
            {
                // FixReferences has already cleared zero slots, so each slot left loses its
                // kept-zero flag.
                References[i].IsKeepedZero = false;
            }
        }

        CapToCapacity();
    }

    public void CapToCapacity()
    {
        if (VolumeUsed > Capacity)
        {
            // When over capacity, the least awesome, non-kept-zero slots are trimmed first.
            var itemsSortedByUsefulness = References.Where(a=> a != null && !a.IsKeepedZero).OrderBy(a => a.BagForUse.BaseItem.Awesomeness);
            
            foreach (var item in itemsSortedByUsefulness)
            {
                var diff = VolumeUsed - Capacity;
                int rem;
                // Dividing by 1 gives the quotient diff and the remainder 0, so toRemove is
                // min(amount, diff); with Capacity 10 and used 13, a worst slot of 2 is emptied,
                // then 1 comes from the next.
                var div = Math.DivRem(diff, 1, out rem);

                int toRemove = Math.Min(item.Amount, rem == 0 ? div : div + 1);

                item.Amount -= toRemove;

                if (VolumeUsed <= Capacity)
                    break;
            }
            // Clears any slots that trimming brought to 0.
            FixReferences();
        }
    }

    public InventoryBagReference GetReference(int itemId)
    {
        for (var i = 0; i < NumSlots; i++)
        {
            if (References[i] != null && References[i].ItemTemplateID == itemId)
            {
                // First slot with this template, or null if none has it.
                return References[i];
            }
        }
        return null;
    }

    #region JSON
    [JsonObject(MemberSerialization.OptIn)]
    public class InventoryBagReference
    {
        [JsonProperty]
        public int ItemTemplateID;

        /// <summary>
        /// The private fields are serialized under fixed names, so the Amount setter's side effect
        /// is skipped when loading.
        /// </summary>
        [JsonProperty("Amount")]
        int amount;

        [JsonProperty("IsKeepedZero")]
        bool isKeepedZero;

        public int Amount
        {
            get
            {
                return amount;
            }
            set
            {
                // Going from 0 to a positive amount clears the kept-zero flag.
                if (amount == 0 && value > 0)
                {
                    // if amount installing when empty
                    IsKeepedZero = false;
                }
                amount = value;
            }
        }

        public bool IsKeepedZero
        {
            get
            {
                return isKeepedZero;
            }
            set
            {
                isKeepedZero = value;
                // Logs every assignment, including redundant ones.
                Log.Print("IsKeepedZero: " + value);
            }
        }


        public IItemBag BagForUse
        {
            // Of all bags of this template, the one with the largest UID.
            get { return PlayerContext.S.Inventory.Bags.Where(a => a.BaseItem.TemplateID == ItemTemplateID).MaxBy(a => a.UID); }
        }

        public void LoadSavedRef(InventoryBagReference savedRef)
        {
            this.ItemTemplateID = savedRef.ItemTemplateID;
            // Writes the field directly, so the Amount setter's flag reset does not fire.
            this.amount = savedRef.amount;
        }
    }
    #endregion
}
