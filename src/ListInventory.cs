/*
 * Holds an inventory as a list of item bags that share a slot limit. Incoming items first top up
 * the newest stack of the same template (highest UID), then split into full stacks and one partial
 * stack while a slot is free. Anything that still does not fit is only logged as destroyed. The
 * capacity queries follow the same rule of topping up only the newest stack. Bags is the only
 * Json.NET-serialized member, and FastSave and FastLoad read and write the same object layout by
 * hand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class ListInventory: IInventory, IFastSaveLoad
{
    public ListInventory()
    {
        Bags = new List<IItemBag>();
    }

    [JsonProperty]
    public List<IItemBag> Bags { get; private set; }

    public IEnumerable<Item> Items
    {
        get { return Bags.Select(a => a.BaseItem); }
    }

    public int MaxBagsCount { get; set; }

    public int CurrentBagsCount
    {
        get
        {
            // Items flagged DoesntTakeASlot are not counted. When this is the player's main
            // inventory, ship slot items also count against the same MaxBagsCount.
            int res=Bags.Count(a => !a.BaseItem.DoesntTakeASlot);
            if(PlayerContext.S != null && this == PlayerContext.S.Inventory)
                res+=PlayerContext.S.ShipSlots.Items.Count(a => !a.DoesntTakeASlot);
            return res;
        }
    }

    public bool HasFreeSlots
    {
        get { return CurrentBagsCount < MaxBagsCount; }
    }
    
    public CommonContext Context { get; set; }
    
    private void AddToItemIDAndAmountList(List<ItemIDAndAmount> list, int id, int amount)
    {
        // A zero amount throws, so the list never gets empty rows. A repeated id adds to its
        // existing row instead of appending a second one.
        if (amount == 0)
            throw new InvalidOperationException();

        var row = list.FirstOrDefault(a => a.ID == id);
        if (row == null)
            list.Add(new ItemIDAndAmount(id, amount));
        else row.Amount += amount;
    }

    public void AddUniqueItem(IItemBag bag)
    {
        Bags.Add(bag);
    }
    
    public List<ItemIDAndAmount> AddItem(IItemBag bag, bool ignoreMaxCount = false)
    {
        return AddItems(bag.SingleItemAsEnumerable(), ignoreMaxCount);
    }
    
    public List<ItemIDAndAmount> AddItems(IEnumerable<IItemBag> bags, bool ignoreMaxCount = false)
    {
        List<ItemIDAndAmount> addedItems = new List<ItemIDAndAmount>();
        List<ItemIDAndAmount> refusedItems = new List<ItemIDAndAmount>();
        foreach (var item in bags)
        {
            var bag = item;

            if (bag is IUniqueItemBag)
                throw new NotImplementedException("There can't be unique bags in inventory for now");
            
            // Artefacts whose item context is a player are reported when they arrive. There is an
            // extra metric when their first price is in Reals.
            if (bag.BaseItem.Group == ItemGroup.Artefacts 
                && bag.BaseItem.Context is PlayerContext)
            {
                if (bag.BaseItem.Price[0].Currency == Currency.Reals)
                {
                    SocialStats.S.ReportDataGeneralMetric("artefact", bag.BaseItem.TemplateID, 1, PlayerContext.S.Level, bag.BaseItem.Price[0].Value, String.Empty, String.Empty);
                }
                SocialStats.S.ReportFindArtifact(bag.BaseItem.TemplateID, bag.BaseItem.Name);
            }

            // Only the highest-UID stack of this template is topped up; older partial stacks stay
            // as they are. Example: StackSize 10, newest stack holds 7, incoming 5 gives
            // bagsAmount = min(5, 3) = 3, so the stack reaches 10 and 2 remain.
            IItemStack bagToInsert = (IItemStack)Bags
                .Where(a => a.BaseItem.TemplateID == bag.BaseItem.TemplateID)
                .MaxBy(a => a.UID);

            // A full newest stack gives StackSize - Amount = 0, so nothing merges and the
            // remainder goes to new stacks.
            int bagsAmount = bagToInsert == null
                                 ? 0
                                 : Math.Min(bag.Amount, bag.BaseItem.StackSize - bagToInsert.Amount);

            if (bagsAmount > 0)
            {
                bagToInsert.Grow(bagsAmount);
                bag.Remove(bagsAmount);
                AddToItemIDAndAmountList(addedItems, bag.BaseItem.TemplateID, bagsAmount);
            }

            if (bag.Amount > 0)
            {
                // Each added stack raises CurrentBagsCount, so the limit is rechecked on every
                // split. ignoreMaxCount or a no-slot item bypasses the limit entirely.
                while (bag.Amount >= bag.BaseItem.StackSize && (CurrentBagsCount < MaxBagsCount || ignoreMaxCount || bag.BaseItem.DoesntTakeASlot))
                {
                    var toInsert = ((IItemStack)bag).Split(bag.BaseItem.StackSize);
                    Bags.Add((IItemBag)toInsert);
                    toInsert.Inventory = this;
                    AddToItemIDAndAmountList(addedItems, bag.BaseItem.TemplateID, bag.BaseItem.StackSize);
                }

                if (bag.Amount > 0)
                {
                    // The amount is recorded before Repackage is called. Whatever bag.Amount still
                    // holds afterwards is reported as refused below.
                    if (CurrentBagsCount < MaxBagsCount || ignoreMaxCount || bag.BaseItem.DoesntTakeASlot)
                    {
                        AddToItemIDAndAmountList(addedItems, bag.BaseItem.TemplateID, bag.Amount);
                        var repackaged = (IItemBag)((IItemStack)bag).Repackage();
                        Bags.Add(repackaged);
                        repackaged.Inventory = this;
                    }
                }

                // The leftover is not stored anywhere; it only appears in refusedItems and the
                // log.
                if (bag.Amount > 0)
                {
                    AddToItemIDAndAmountList(refusedItems, bag.BaseItem.TemplateID, bag.Amount);
                }
            }
        }

        // Logging happens only for player-owned inventories; NPC inventories add silently.
        if (Context is PlayerContext)
        {
            if (addedItems.Count > 0)
                Log.Info(Log.Subsystems.Items, 
                         "Items added to " + this + ": " +
                         String.Join(", ", addedItems.Select(a => a.ToString()).ToArray()));

            if (refusedItems.Count > 0)
                Log.Info(Log.Subsystems.Items, 
                         "No free space in " + this + ", items destroyed: " +
                         String.Join(", ", refusedItems.Select(a => a.ToString()).ToArray()));
        }

        
        // Adding MWD fuel refreshes the speed-up button, but only once the free-space controller
        // exists.
        if (addedItems.Any(a => a.ID == ItemUtility.MWDFuelID)
            && FreeSpaceModeController.IsInitialized)
        {
            FreeSpaceModeController.Instance.UpdateSpeedupButton();
        }

        return addedItems;
    }
    
    public bool CanAddItem(Item item, int amount)
    {
        return FreeSpaceForItem(item) >= amount;
    }
    
    public int FreeSpaceForItem(Item item)
    {
        // No-slot items never run out of room.
        if (item.DoesntTakeASlot)
            return int.MaxValue;
        
        // Example: MaxBagsCount 20, CurrentBagsCount 18, StackSize 10, newest same stack holds 7
        // gives 2*10 + 3 = 23.
        var freeBags = Math.Max(MaxBagsCount - CurrentBagsCount, 0);
        var freeSlotsInBags = freeBags*item.StackSize;

        var freeSlotsInSameBags
                = Bags
                .Where(a => a.BaseItem.TemplateID == item.TemplateID)
                .MaxBy(a => a.UID);
                
        if (freeSlotsInSameBags != null)
            freeSlotsInBags += item.StackSize - freeSlotsInSameBags.Amount;

        return freeSlotsInBags;
    }

    public int BagsCountAfterAddingItem(Item item, int amount)
    {
        if (item.DoesntTakeASlot)
            return CurrentBagsCount;

        var freeSlotsInSameBags
                = Bags
                .Where(a => a.BaseItem.TemplateID == item.TemplateID)
                .MaxBy(a => a.UID);

        int bagsCount = CurrentBagsCount;

        // Example: newest stack 7, StackSize 10, amount 15 leaves 15 - 3 = 12. That adds (12-1)/10
        // + 1 = 2 bags, which is ceiling division.
        if (freeSlotsInSameBags != null)
            amount -= item.StackSize - freeSlotsInSameBags.Amount;

        if (amount > 0)
            bagsCount += (amount-1)/item.StackSize + 1;

        return bagsCount;
    }

    public int BagsCountAfterRemovingItem(Item item, int amount)
    {
        if (item.DoesntTakeASlot)
                return CurrentBagsCount;

        var bagsWithTheSameItem
                = Bags
                .Where(a => a.BaseItem.TemplateID == item.TemplateID)
                .MaxBy(a => a.UID);

        int bagsCount = CurrentBagsCount;

        // The newest stack absorbs all but one unit before any bag is freed. Example: newest stack
        // holds 4, remove 10, StackSize 10 gives amount = 10 - 3 = 7, so bagsCount drops by 6/10 +
        // 1 = 1. Removing 3 gives 0, so the count is unchanged.
        amount -= bagsWithTheSameItem.Amount - 1;

        if (amount > 0)
            bagsCount -= (amount-1)/item.StackSize + 1;

        return bagsCount;
    }

    public void ClearItems()
    {
        Bags.Clear();
    }

    public void CleanEmptyBags()
    {
        for (int i = 0; i < Bags.Count; i++)
        {
            if (Bags[i].Amount == 0)
            {
                Bags.RemoveAt(i);
                // Stepping i back after RemoveAt keeps the element that shifted into position i
                // from being skipped.
                i--;
            }
        }
    }

    public IEnumerable<ItemStack<T>> GetStacksOfType<T>() where T : Item
    {
        // Null and empty bags are skipped. OfType then keeps only stacks of exactly ItemStack<T>.
        return Bags.Where(a => a != null && a.Amount > 0).OfType<ItemStack<T>>();
    }

    public IEnumerable<IItemStack> GetStacksOfType(ItemGroup itemGroup)
    {
        return Bags.Where(a => a != null && a.Amount > 0 && a.BaseItem.Group == itemGroup).Cast<IItemStack>();
    }
    
    public IEnumerable<IItemStack> GetStacksOfType(ItemType itemType)
    {
        return Bags.Where(a => a != null && a.Amount > 0 && a.BaseItem.Type == itemType).Cast<IItemStack>();
    }

    /// <summary>
    /// Json.NET fills Bags without the back-references. This hook points every loaded bag's
    /// Inventory at this instance.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        foreach (var bag in Bags)
        {
            bag.Inventory = this;
        }
    }

    public override string ToString()
    {
        // Used in the AddItems log lines. A player context yields LowerHold for the player's own
        // inventory and Storage otherwise.
        if (Context is PlayerContext)
        {
            if (this == PlayerContext.S.Inventory)
            {
                return "[LowerHold]";
            }
            return "[Storage]";
        }
        else
        {
            return "[NPCInventory]";
        }
    }

    public void FastLoad(JsonReader reader, JsonSerializer serializer)
    {
        var itemBagJsonConverter = new ItemBagJsonConverter();
        // The two reads step over StartObject and the "Bags" property name, leaving the reader on
        // StartArray. This relies on the exact layout FastSave writes.
        reader.Read(); reader.Read();
        while (true)
        {
            // Each read lands on the next bag's first token or on EndArray. The converter consumes
            // the rest of that bag.
            reader.Read();
            if (reader.TokenType == JsonToken.EndArray)
                break;
            // Loaded bags are appended to whatever Bags already holds.
            Bags.Add((IItemBag)itemBagJsonConverter.ReadJson(reader, typeof(IItemBag), null, serializer));
        }
        // Consumes the EndObject that FastSave writes after the array.
        reader.Read();
    }

    public void FastSave(JsonWriter writer, JsonSerializer serializer)
    {
        var itemBagJsonConverter = new ItemBagJsonConverter();

        // The layout {"Bags":[...]} must match the fixed token skips in FastLoad. Adding
        // properties before Bags would break loading.
        writer.WriteStartObject();
        writer.WritePropertyName("Bags");
        {
            writer.WriteStartArray();
            for (int i = 0; i < Bags.Count; i++)
                itemBagJsonConverter.WriteJson(writer, Bags[i], serializer);
            writer.WriteEndArray();
        }
        writer.WriteEndObject();
    }
}
